/*
 * Onboarding page that, each time it appears, awaits its binding context's appearing handler, then
 * makes the status bar and navigation non-translucent and shows the navigation bar.
 */
using System;
using Zalraria.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrainingVideoHubView : ContentPage
    {
        public TrainingVideoHubView()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Skipped when the binding context lacks the interface; otherwise the styling below
            // waits until the handler finishes.
            if (BindingContext is ViewModels.Base.IHandleViewAppearing handleAppearing)
                await handleAppearing.OnViewAppearingAsync(this);

            Device.BeginInvokeOnMainThread(() =>
            {
                StatusBarHelper.Instance.MakeTranslucentStatusBar(false);
            });
            StatusBarHelper.Instance.MakeTraslucentNavigation(false);
            NavigationPage.SetHasNavigationBar(this, true);
        }
    }
}
