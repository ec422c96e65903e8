/*
 * Training video page: while shown it hides the navigation bar and passes false to both status bar
 * helper calls, restores the bar on leaving, and runs its view model's next-video command when
 * playback ends.
 */
using System;
using System.Threading.Tasks;
using Zalraria.Helpers;
using Xamarin.Forms;
using System.Runtime.CompilerServices;

namespace Zalraria.Views.Onboarding
{
    public partial class TrainingVideoPlayerView : ContentPage
    {
        public TrainingVideoPlayerView()
        {
            InitializeComponent ();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Device.BeginInvokeOnMainThread(() => {
                StatusBarHelper.Instance.MakeTranslucentStatusBar(false);
            });

            StatusBarHelper.Instance.MakeTraslucentNavigation(false);
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnDisappearing()
        {
            // Undoes the hiding done in OnAppearing.
            NavigationPage.SetHasNavigationBar(this, true);
            base.OnDisappearing();
        }

        private void Handle_MediaEnded(object sender, EventArgs e)
        {
            // The as cast gives null if the binding context is another type, so this handler
            // expects a TrainingVideoPlayerViewModel.
            Device.BeginInvokeOnMainThread(()=> (BindingContext as ViewModels.Onboarding.TrainingVideoPlayerViewModel).GoToNextVideoCommand.Execute(null));
        }
    }
}
