/*
 * Each time the page appears, it calls the status bar helper with false for both the status bar
 * and navigation settings.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Zalraria.Helpers;

namespace Zalraria.Views.Onboarding
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TrainingEventsView : ContentPage
	{
		public TrainingEventsView()
		{
			InitializeComponent();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// The status bar call is queued on the main thread, so the navigation call below may
			// run before it.
			Device.BeginInvokeOnMainThread(() =>
			{
				StatusBarHelper.Instance.MakeTranslucentStatusBar(false);
			});

			StatusBarHelper.Instance.MakeTraslucentNavigation(false);
		}
	}
}
