/*
 * Splash page that runs an auto-advancing carousel over a background video. The constructor counts
 * the carousel items, and OnAppearing starts a four-second timer that steps the position through
 * them. The shared Visible flag, set false in OnDisappearing, stops that timer. The video resumes
 * and pauses with the page only when IsDevice is true. Selecting a position clears the view
 * model's Scrolling flag and, if GoToMapTapped is set, runs GoToMapCommand after a short delay.
 */
using System;
using System.Threading.Tasks;
using CarouselView.FormsPlugin.Abstractions;
using Zalraria.Helpers;
using Zalraria.Services.DeviceInfo;
using Zalraria.ViewModels;
using Zalraria.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SplashScreenView : ContentPage
    {
        public SplashScreenView()
        {
            InitializeComponent();

            // Counts by enumerating, so CarouselCount reflects ItemsSource only as it is at
            // construction.
            foreach (var item in carousel.ItemsSource)
            {
                CarouselCount++;
            }


        }
        int CarouselCount = 0;
        int CarouselCurrentPosition = 0;
        bool Visible = true;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Device.BeginInvokeOnMainThread(() =>
            {
                StatusBarHelper.Instance.MakeTranslucentStatusBar(true);
            });
            StatusBarHelper.Instance.MakeTraslucentNavigation(false);

            var deviceInfo = Locator.Instance.Resolve<IDeviceInfoService>();
            if (deviceInfo.IsDevice)
                video.ResumeVideo();

            Visible = true;
            var viewModel = Locator.Instance.Resolve<SplashScreenViewModel>();

            Device.StartTimer(TimeSpan.FromSeconds(4), () =>
            {
                // Wraps to the first item after the last; with 3 items the positions go 0, 1, 2,
                // 0. With no items the position stays 0.
                CarouselCurrentPosition = CarouselCurrentPosition >= CarouselCount - 1 ? 0 : ++CarouselCurrentPosition;
                carousel.Position = CarouselCurrentPosition;
                viewModel.Scrolling = true;
                // Returning false ends the timer, so it stops at the first tick after
                // OnDisappearing.
                return true && Visible;
            });

            viewModel.IsBusy = false;
            PageHelper.SetSafeInsets(this, SafeLayout, PageHelper.SpacingType.Margin);
        }

        void Handle_Scrolled(object sender, CarouselView.FormsPlugin.Abstractions.ScrolledEventArgs e)
        {
            Console.WriteLine("Carousel scrolled");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            var deviceInfo = Locator.Instance.Resolve<IDeviceInfoService>();
            if (deviceInfo.IsDevice)
                video.PauseVideo();

            Visible = false;
        }

        async void Handle_PositionSelected(object sender, PositionSelectedEventArgs e)
        {
            var viewModel = Locator.Instance.Resolve<SplashScreenViewModel>();
            viewModel.Scrolling = false;

            // When GoToMapTapped is set, a half-second pause comes before the map command runs.
            if (viewModel.GoToMapTapped)
            {
                await Task.Delay(TimeSpan.FromMilliseconds(500));
                viewModel.GoToMapCommand.Execute(null);
            }
        }
    }
}
