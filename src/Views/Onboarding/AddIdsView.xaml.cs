/*
 * Onboarding page that removes the navigation bar back button, swallows hardware back presses, and
 * on each appearance passes false to the shared StatusBarHelper's status bar and navigation
 * methods.
 */
using Zalraria.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddIdsView : ContentPage
    {
        public AddIdsView()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The status bar call is queued to the main thread, so it may run after the navigation
            // call below.
            Device.BeginInvokeOnMainThread(() =>
            {
                StatusBarHelper.Instance.MakeTranslucentStatusBar(false);
            });

            StatusBarHelper.Instance.MakeTraslucentNavigation(false);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so it does not leave this page.
            return true;
        }
    }
}
