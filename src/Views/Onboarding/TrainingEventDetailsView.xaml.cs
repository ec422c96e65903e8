/*
 * Page whose appearance asks the shared status bar helper to turn off translucency for the status
 * bar and navigation, and which swallows the hardware back button.
 */
using Zalraria.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views.Onboarding
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TrainingEventDetailsView : ContentPage
	{
		public TrainingEventDetailsView()
		{
			InitializeComponent ();
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Only the status bar call is queued to the main thread, so the navigation call below
            // can run before it.
            Device.BeginInvokeOnMainThread(() =>
            {
                StatusBarHelper.Instance.MakeTranslucentStatusBar(false);

            });
            StatusBarHelper.Instance.MakeTraslucentNavigation(false);

        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the page is not popped.
            return true;
        }
    }
}
