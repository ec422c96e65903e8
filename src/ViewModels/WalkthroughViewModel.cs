/*
 * Closes the walkthrough modal. If popping throws, it logs the exception and falls back to opening
 * the main map, but only when geolocation is enabled. Otherwise an alert is shown and no
 * navigation happens.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Zalraria.Services.GoogleMaps;
using Zalraria.Services.Location;
using Zalraria.ViewModels.Base;
using Zalraria.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Zalraria.ViewModels
{
    public class WalkthroughViewModel: BaseViewModel
    {
        private bool _isClosing;

        public WalkthroughViewModel()
        {
        }

        public ICommand CloseCommand =>
            new Command(async () =>
            {
                // The flag is true while closing, so the can-execute delegate below reports false
                // during that time.
                _isClosing = true;
                await CloseAsync();
                _isClosing = false;
            },
            () =>
            {
                return !_isClosing;
            });


        private async Task CloseAsync()
        {
            try
            {
                await NavigationService.PopModalAsync();
            }
            catch(System.Exception exc)
            {
                System.Console.WriteLine(exc);
                await ExecuteGoToMapAsync();
            }
        }
        
        public virtual async Task ExecuteGoToMapAsync()
        {
            // Returns early while IsBusy is set.
            if (IsBusy)
            {
                return;
            }

            // With geolocation off, the user sees the alert and stays on the walkthrough.
            var isGeolocationEnabled = await Locator.Instance.Resolve<ILocationService>().IsGeolocationEnabledAsync();

            if (!isGeolocationEnabled)
            {
                await DialogService.ShowAlertAsync("Requerimos los permisos de Ubicación para mostrarte el mapa de scooters.", "¡Ups!", "Continuar");
                return;
            }
            await NavigationService.NavigateToAsync<MainViewModel>(new object());
        }
    }
}
