/*
 * Handles the cash-reference payment option of signup. The user enters an amount in one popup, a
 * payment reference is requested from the signup service, and the reference details are shown in a
 * second popup. Both popups bind to this view model, so StrAmount, Amount, OxxoReference and
 * ExpirationDateReference are shared state between them. The signup step is marked complete only
 * when the details popup is closed. The popup and signup services are resolved in InitializeAsync,
 * so the commands rely on it having run first.
 */
using Zalraria.Models.Signup;
using Zalraria.Services.Facebook;
using Zalraria.Services.Models;
using Zalraria.Services.Popup;
using Zalraria.Services.Profile;
using Zalraria.Services.Request.Exceptions;
using Zalraria.Services.Signup;
using Zalraria.Services.Spreedly;
using Zalraria.ViewModels.Base;
using Zalraria.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Zalraria.ViewModels.Signup
{
    public class SignupOxxoPayViewModel : SignupBaseViewModel
    {
        private const string TitleModel = "Oxxo Pay";

        private IPopupService _popupService;
        private ISignupService _signupService;

        private double _amount;
        private string _oxxoReference;
        private DateTime _expirationDateReference;
        private bool _isDataComplete;
        /// <summary>
        /// Starts at "0", matching an Amount of zero.
        /// </summary>
        private string _strAmount = "0";

        #region [ Init ]
        public SignupOxxoPayViewModel()
            : base()
        { }

        #endregion

        #region [ Properties ]

        /// <summary>
        /// Commas are stripped before parsing, so "1,250.5" gives an Amount of 1250.5 and is stored
        /// back as "1250.5". Text that does not parse resets both values to zero. The stored text
        /// is the re-formatted number, not what was typed.
        /// </summary>
        public string StrAmount
        {
            get { return _strAmount; }

            set
            {
                var strAmount = 0.0;

                if (double.TryParse(value.Replace(",", ""), out strAmount))
                {
                    Amount = strAmount;
                    SetProperty(ref _strAmount, strAmount.ToString());
                }
                else
                {
                    Amount = 0.0;
                    SetProperty(ref _strAmount, "0");
                }
            }
        }

        // Monto que solicita la persona a agregar via OxxoPay
        public double Amount
        {
            get => _amount;
            set
            {
                SetProperty(ref _amount, value);
                // Any positive amount enables completion; zero or a negative amount disables it.
                IsDataComplete = _amount > 0.0;
            }
        }

        // Referencia generada al solicitar guardar el OxxoPay
        public string OxxoReference
        {
            get => _oxxoReference;
            set => SetProperty(ref _oxxoReference, value);
        }

        // Fecha para pagar en tienda la OxxoPay
        public DateTime ExpirationDateReference
        {
            get => _expirationDateReference;
            set => SetProperty(ref _expirationDateReference, value);
        }

        public bool IsDataComplete
        {
            get => _isDataComplete;
            set => SetProperty(ref _isDataComplete, value);
        }


        #endregion

        #region [ Commands ]

        /// <summary>
        /// Both commands share the IsRunning guard, so taps on either are ignored while one is
        /// running.
        /// </summary>
        public ICommand IncreaseBalanceCommand
        {
            get
            {
                return new Command(async () =>
                {
                    if (TaskNotifier.IsRunning)
                    {
                        return;
                    }

                    StatusText = string.Empty;

                    TaskNotifier.IsRunning = true;
                    await ExecuteIncreaseBalanceAsync();
                    TaskNotifier.IsRunning = false;
                });
            }
        }

        public ICommand CreateReferenceOxxoPayCommand
        {
            get
            {
                return new Command(async () =>
                {
                    if (TaskNotifier.IsRunning)
                    {
                        return;
                    }

                    StatusText = string.Empty;

                    TaskNotifier.IsRunning = true;
                    await ExecuteCreateReferenceOxxoPayAsync();
                    TaskNotifier.IsRunning = false;

                });
            }
        }

        #endregion

        #region [ Overrides ]
        /// <summary>
        /// The fields stay null until this runs, because the constructor resolves nothing.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            // Init Services
            _popupService = Locator.Instance.Resolve<IPopupService>();
            _signupService = Locator.Instance.Resolve<ISignupService>();
            await base.InitializeAsync(navigationData);
        }
        #endregion

        #region [ Methods ]
        // Click on btn MostrarReferencia
        private async Task ExecuteIncreaseBalanceAsync()
        {
            try
            {
                // Clean amount
                StrAmount = "0";
                // StrAmount was reset first, so the popup opens with a zero amount and
                // IsDataComplete false. The popup is bound to this instance, so the typed amount
                // lands in StrAmount.
                var popupContent = new OxxoPayAddFundsView
                {
                    BindingContext = this
                };

                await _popupService.DisplayViewPopup(
                    new PopupView
                    {
                        View = popupContent,
                        HasButtonClose = true
                    });
            }
            catch (Exception ex)
            {
                // Popup failures only go to the console; no alert or report is produced.
                Console.WriteLine(ex);
            }

        }

        // Click on btn CrearReferncia
        private async Task ExecuteCreateReferenceOxxoPayAsync()
        {
            SignupData paymentMethodInfoRequest = null;
            try
            {
                StatusText = "Generando referencia...";

                // Validations
                var canExecute = await CanExecuteRide();

                if (!canExecute)
                {
                    return;
                }

                // The request carries only the method type and the current Amount.
                paymentMethodInfoRequest = new SignupData
                {
                    PaymentMethod = new PaymentMethod
                    {
                        Type = "oxxopay",
                        OxxoPay = new OxxoPayData
                        {
                            Amount = Amount
                        }
                    }
                };

                FirebaseAnalyticsService.TrackAddPaymentInfo("oxxo_pay");

                var result = await _signupService.SavePaymentMethod(paymentMethodInfoRequest);

                // Error while saving the payment data information.
                if (!result.Success)
                {
                    // On a failed save the entry popup stays open and no details popup follows,
                    // because the method returns before the second try.
                    await DialogService.ShowAlertAsync(result.ErrorMessage, TitleModel, "OK");
                    return;
                }

                // Pass the value fromt the result to the variable to show the reference.
                OxxoReference = result.SignupData.PaymentMethod.OxxoPay.Reference;
                ExpirationDateReference = result.SignupData.PaymentMethod.OxxoPay.ExpirationDate;
                // The entry popup is closed only after the reference and expiration are stored, so
                // the details popup opened next can bind to them.
                await _popupService.ClosePopup();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);

                // The serialized request is still null if the failure came before it was built.
                _ = Task.Run(async () =>
                {
                    LoggerService.Trace("SignupOxxoPay", new Services.Logger.LoggerData
                    {
                        Level = "info",
                        Type = "manual",
                        CustomData = new List<string>() { JsonConvert.SerializeObject(paymentMethodInfoRequest)
                }
                    });
                    await LoggerService.SendReport(ex, "SignupOxxoPayVieModel", "OxxoPay");
                });

                await DialogService.ShowAlertAsync("No pudimos completar esa petición.", TitleModel, "OK");
                // Returning here keeps the details popup from opening after a failure.
                return;
            }

            try
            {
                // This stage is reached only after a successful save, and a failure here is
                // reported without undoing the saved reference. Closing the details popup runs
                // MarkStepAsCompleted, which is what advances signup.
                var popupContent = new OxxoPayReferenceDetailsView
                {
                    BindingContext = this
                };

                // Show  the refrence to the OxxoPayment
                await _popupService.DisplayViewPopup(
                    new PopupView
                    {
                        View = popupContent,
                        HasButtonClose = true,
                        ActionOnClose = new Command(async () =>
                        {
                            // Callback
                            await MarkStepAsCompleted();
                        })
                    });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                await LoggerService.SendReport(ex, "SignupOxxoPayVieModel", "Abriendo OxxoPayReferenceDetailsView");

            }
        }


        // It check if the minimum constrains are already covered to mark this step as completed
        private async Task MarkStepAsCompleted()
        {
            // Se marca como completado
            await CheckSignupCompleteness("forma_pago");

            // Se elimina el último elemento de la pila de navegación
            await NavigationService.RemoveLastFromBackStackAsync();
        }
        #endregion
    }
}
