/*
 * Onboarding page that removes every way back: no back arrow, a swallowed back button, and on each
 * appearance the helper turns off translucent status bar and navigation.
 */
using Zalraria.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrainingInfoView : ContentPage
    {
        public TrainingInfoView()
        {
            InitializeComponent();

            NavigationPage.SetHasBackButton(this, false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Only the status bar change is queued to the main thread.
            Device.BeginInvokeOnMainThread(() => StatusBarHelper.Instance.MakeTranslucentStatusBar(false));
            StatusBarHelper.Instance.MakeTraslucentNavigation(false);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the page is not popped.
            return true;
        }
    }
}
