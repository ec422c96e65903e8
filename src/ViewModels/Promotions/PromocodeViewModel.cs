/*
 * Lets the user redeem a promotional code. The code may be prefilled from a value saved in app
 * settings. The redeem command checks that the code is not empty, sends it to the profile service,
 * confirms success and navigates back. Failures are sorted by exception type, shown in an alert
 * and reported through the logger. Once a request gets past the CanExecute check, the stored
 * received code is cleared, so the constructor will not prefill it again.
 */
using Zalraria.Services.Profile;
using Zalraria.Services.Request.Exceptions;
using Zalraria.ViewModels.Base;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Zalraria.ViewModels.Promotions
{
    public class PromocodeViewModel : BaseViewModel
    {
        #region Constructor
        /// <summary>
        /// Promocode is prefilled only when the settings value is non-empty. The backing field is
        /// set directly, so no property change is raised during construction.
        /// </summary>
        public PromocodeViewModel(IProfileService profileService)
        {
            _profileService = profileService;

            //-- set the promocode property if a promo code was received
            if (!string.IsNullOrEmpty(AppSettings.PromoCodeReceived))
            {
                _promocode = AppSettings.PromoCodeReceived;
            }
        }
        #endregion

        #region Private members
        string _promocode;
        readonly IProfileService _profileService;
        ICommand _redeemPromocodeCommand;
        ICommand goToMapCommand;
        #endregion

        #region Public members
        public string Promocode
        {
            get => _promocode;
            set => SetProperty(ref _promocode, value);
        }

        /// <summary>
        /// Created on first access and then cached, so every binding gets the same command
        /// instance.
        /// </summary>
        public ICommand RedeemPromocodeCommand => _redeemPromocodeCommand ??
            (
            _redeemPromocodeCommand = new Command(async () => await ExecuteRedeemPromocodeCommand())
            );
        #endregion

        #region Private methods
        /// <summary>
        /// If CanExecute reports false, the method returns before the try/finally. IsBusy and the
        /// stored received code are then left untouched.
        /// </summary>
        async Task ExecuteRedeemPromocodeCommand()
        {
            object error = null;

            //--Can request
            var result = await CanExecute();
            if (!result)
            {
                return;
            }

            try
            {
                // Records which catch ran: 0 means none, 1 an HTTP error, 2 an internal server
                // error and 3 anything else. The switch below awaits the alert and the report for
                // that case after the inner try has finished.
                var exceptionCase = 0;
                try
                {
                    IsBusy = true;

                    //--Validated Promocode
                    if (string.IsNullOrEmpty(Promocode))
                    {
                        // An empty code shows an alert and returns. The outer finally still runs,
                        // so the stored received code is cleared even here.
                        await DialogService.ShowAlertAsync("Debes introducir un código para continuar.",
                            "¡Ups!", "OK");

                        IsBusy = false;
                        return;
                    }

                    await _profileService.RedeemPromocode(Promocode);

                    await DialogService.ShowAlertAsync("¡Listo! Ya tienes tu ecocash disponible.",
                        "¡Éxito!", "OK");

                    await NavigationService.NavigateBackAsync();
                }
                catch (HttpRequestException ex)
                {
                    error = ex;
                    exceptionCase = 1;
                }
                catch (InternalServerException ex)
                {
                    error = ex;
                    exceptionCase = 2;
                }
                catch (Exception ex)
                {
                    error = ex;
                    exceptionCase = 3;
                }

                // Cases 1 and 2 show the exception's own message, while case 3 shows a generic
                // text. Case 0 covers both a successful redemption and a rejected empty code, and
                // does nothing.
                switch (exceptionCase)
                {
                    case 1:
                        var httpEx = (HttpRequestException)error;

                        await DialogService.ShowAlertAsync(httpEx.Message,
                            "¡Ups!", "OK");

                        await LoggerService.SendReport(httpEx);
                        break;
                    case 2:
                        var serverEx = (InternalServerException)error;

                        await DialogService.ShowAlertAsync(serverEx.Message,
                            "¡Ups!", "OK");

                        await LoggerService.SendReport(serverEx);
                        break;
                    case 3:
                        var ex = (Exception)error;

                        await DialogService.ShowAlertAsync("No pudimos completar esa petición.",
                            "¡Ups!", "OK");

                        await LoggerService.SendReport(ex);
                        break;
                    default:
                        break; // do nothing
                }
            }
            finally
            {
                IsBusy = false;
                // An empty string is what the constructor treats as no received code.
                AppSettings.PromoCodeReceived = "";
            }
        }

        public ICommand GoToMapCommand => goToMapCommand ??
            (goToMapCommand = new Command(async () => await ExecuteGoToMapCommand()));

        /// <summary>
        /// Does nothing while IsBusy is true, which holds for the whole time a redemption is
        /// running.
        /// </summary>
        public async Task ExecuteGoToMapCommand()
        {
            if (IsBusy)
                return;

            await NavigationService.NavigateToAsync<MainViewModel>();
        }
        #endregion
    }
}
