/*
 * Backs the first screen, with entry points to account creation, login and the scooter map. Login
 * and map both require geolocation to be enabled; otherwise they show an alert and stay on the
 * screen. A map tap made while the view is scrolling is only recorded in GoToMapTapped and does
 * not navigate.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Zalraria.Services.Location;
using Xamarin.Forms;

namespace Zalraria.ViewModels
{
    public class SplashScreenViewModel : BaseViewModel
    {
        private ILocationService _locationService;

        public SplashScreenViewModel(ILocationService locationService)
        {
            _locationService = locationService;
        }

        private bool _goToMapTapped;
        public bool GoToMapTapped
        {
            get => _goToMapTapped;
            set => SetProperty(ref _goToMapTapped, value);
        }

        private bool _scrolling;
        public bool Scrolling
        {
            get => _scrolling;
            set => SetProperty(ref _scrolling, value);
        }

        private ICommand goToCreateAccountCommand;
        public ICommand GoToCreateAccountCommand => goToCreateAccountCommand ?? (goToCreateAccountCommand = new Command(async () => await ExecuteGoToCreateAccountCommand()));

        private async Task ExecuteGoToCreateAccountCommand()
        {
            // Unlike the login path, this one checks neither IsBusy nor the location service
            // before navigating.
            IsBusy = true;

            await NavigationService.NavigateToAsync<Onboarding.CreateAccountViewModel>();

            IsBusy = false;
        }

        private ICommand goToLoginCommand;
        public ICommand GoToLoginCommand => goToLoginCommand ?? (goToLoginCommand = new Command(async () => await ExecuteGoToLoginCommand()));

        private async Task ExecuteGoToLoginCommand()
        {
            // If geolocation is off, the alert is shown and the method returns before IsBusy is
            // set, so nothing stays blocked afterwards.
            var didYouAllowUsToUseLocationSoWeCanSeeMarkersOnMap = await _locationService.IsGeolocationEnabledAsync();

            if (!didYouAllowUsToUseLocationSoWeCanSeeMarkersOnMap)
            {
                await DialogService.ShowAlertAsync("Requerimos los permisos de Ubicación para mostrarte el mapa de scooters.", "¡Ups!", "Continuar");
                return;
            }

            IsBusy = true;

            await NavigationService.NavigateToAsync<LoginViewModel>();

            IsBusy = false;
        }

        private ICommand goToMapCommand;
        public ICommand GoToMapCommand => goToMapCommand ?? (goToMapCommand = new Command(async () => await ExecuteGoToMapCommand()));

        private async Task ExecuteGoToMapCommand()
        {
            // While Scrolling is true, the tap only sets GoToMapTapped and returns. No location
            // check or navigation happens on this call.
            if (Scrolling)
            {
                GoToMapTapped = true;

                System.Console.WriteLine("Delayed GoToMapCommand");

                return;
            }

            var didYouAllowUsToUseLocationSoWeCanSeeMarkersOnMap = await _locationService.IsGeolocationEnabledAsync();

            if (!didYouAllowUsToUseLocationSoWeCanSeeMarkersOnMap)
            {
                await DialogService.ShowAlertAsync("Requerimos los permisos de Ubicación para mostrarte el mapa de scooters.", "¡Ups!", "Continuar");
                return;
            }

            // No IsBusy flag is set around this navigation, unlike the login path. A new plain
            // object is passed as navigation data.
            await NavigationService.NavigateToAsync<MainViewModel>(new object());
        }
    }
}
