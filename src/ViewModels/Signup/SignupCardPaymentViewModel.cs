/*
 * Collects a card number, an MM/YY due date and a verification code for the payment step of
 * signup, checks them locally, then registers the card in two stages. First comes a metadata
 * lookup on the first six digits. The card is then sent to _spreedlyService for tokenization. The
 * returned token and card details, not the raw number, are saved through the signup service. On
 * success, the step is completed through the base class's CheckSignupCompleteness. IsDataComplete
 * is recomputed from the property setters and only checks lengths, while the save path repeats a
 * fuller validation.
 */
using Zalraria.Models.Signup;
using Zalraria.Services.Profile;
using Zalraria.Services.Request.Exceptions;
using Zalraria.Services.Signup;
using Zalraria.Services.Spreedly;
using Zalraria.ViewModels.Base;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Zalraria.ViewModels.Signup
{
    public class SignupCardPaymentViewModel : SignupBaseViewModel
    {
        private const string TitleModel = "Tarjeta de pago";

        private ISpreedlyService _spreedlyService { get; set; }
        private ISignupService _signupService { get; set; }

        private string _cardNumber;
        /// <summary>
        /// Raw MM/YY text as typed; CardExpDateMonth and CardExpDateYear are split out of it only
        /// when saving.
        /// </summary>
        private string _cardDueDate;
        private string _cardExpDateMonth;
        private string _cardExpDateYear;
        private string _cardVerificationCode;
        private bool _isDataComplete;

        #region [ Init ]
        public SignupCardPaymentViewModel()
            : base()
        {
            _spreedlyService = Locator.Instance.Resolve<ISpreedlyService>();
            _profileService = Locator.Instance.Resolve<IProfileService>();
            _signupService = Locator.Instance.Resolve<ISignupService>();
        }

        #endregion

        #region [ Properties ]

        public string CardNumber
        {
            get => _cardNumber;
            set
            {
                SetProperty(ref _cardNumber, value);
                // The three typed fields re-evaluate the completeness flag on change; the month
                // and year setters below do not, as they are filled from CardDueDate during the
                // save.
                DataIsComplete();
            }
        }

        // Single field joint
        public string CardDueDate {
            get => _cardDueDate;
            set
            {
                SetProperty(ref _cardDueDate, value);
                DataIsComplete();
            }
        }

        public string CardExpDateMonth
        {
            get => _cardExpDateMonth;
            set => SetProperty(ref _cardExpDateMonth, value);
        }
        public string CardExpDateYear
        {
            get => _cardExpDateYear;
            set => SetProperty(ref _cardExpDateYear, value);
        }
        public string CardVerificationCode
        {
            get => _cardVerificationCode;
            set
            {
                SetProperty(ref _cardVerificationCode, value);
                DataIsComplete();
            }
        }

        public bool IsDataComplete
        {
            get => _isDataComplete;
            set => SetProperty(ref _isDataComplete, value);
        }

        #endregion

        #region [ Commands ]

        /// <summary>
        /// A new Command is built on each get. IsRunning rejects taps while a save is in progress
        /// and is cleared afterward; ExecuteSavePaymentCardAsync catches its own exceptions, so the
        /// reset is reached.
        /// </summary>
        public ICommand SavePaymentCardCommand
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
                    await ExecuteSavePaymentCardAsync();
                    TaskNotifier.IsRunning = false;
                });
            }
        }

        #endregion

        #region [ Overrides ]

        /// <summary>
        /// Clears every field on each initialization; the setters run DataIsComplete, which leaves
        /// IsDataComplete false.
        /// </summary>
        public override Task InitializeAsync(object navigationData)
        {
            CardNumber = string.Empty;
            CardDueDate = string.Empty;
            CardExpDateMonth = string.Empty;
            CardExpDateYear = string.Empty;
            CardVerificationCode = string.Empty;

            return base.InitializeAsync(navigationData);
        }

        #endregion

        #region [ Methods ]

        /// <summary>
        /// Pure length check with no look at content: true only for a 16-character number, a
        /// 5-character due date and a code of 3 or more characters. For example, "07/29" has length
        /// 5 and passes, while "7/29" has length 4 and fails.
        /// </summary>
        private void DataIsComplete()
        {
            if (!string.IsNullOrWhiteSpace(CardNumber) &&
                !string.IsNullOrWhiteSpace(CardDueDate) &&
                !string.IsNullOrWhiteSpace(CardVerificationCode))
            {
                IsDataComplete =
                    CardNumber.Length == 16 &&
                    CardDueDate.Length == 5 &&
                    CardVerificationCode.Length > 2;
            }
            else
            {
                IsDataComplete = false;
            }
        }
        /// <summary>
        /// Each failed stage shows an alert and returns, so later stages run only when earlier ones
        /// pass. paymentMethodInfoRequest is declared outside the try so the general catch can log
        /// it.
        /// </summary>
        private async Task ExecuteSavePaymentCardAsync()
        {
            SignupData paymentMethodInfoRequest = null;;
            try
            {
                StatusText = "Procesando...";

                // Validations

                string strMsgError = String.Empty;

                // Extract strings
                var separator = '/';
                // Anything other than exactly one '/', such as "0729" or "07/2/9", gives a part
                // count other than 2 and is rejected.
                var split = CardDueDate.Split(separator);
                // Check dueDate
                if (split.Length != 2)
                {
                    strMsgError = "Ingresa la vigencia en formato MM/YY.";
                    await DialogService.ShowAlertAsync(strMsgError, TitleModel, "OK");
                    return;
                }
                
                // Set Month and Year Expiration
                CardExpDateMonth = split[0];
                CardExpDateYear = split[1];

                // The two-digit year is widened by prefixing "20", so "29" becomes "2029". This
                // four-digit form is used both in the expiry comparison and in the tokenization
                // request.
                var ExpDateYear = "20" + CardExpDateYear;

                // Month: 1- 12
                if (String.IsNullOrEmpty(CardNumber) || CardNumber.Length < 16)
                    strMsgError = "Número de tarjeta inválido.";
                else if(String.IsNullOrEmpty(CardExpDateMonth) || CardExpDateMonth.Length < 2)
                    strMsgError = "Mes de vencimiento requiere 2 dígitos.";
                else if(Convert.ToInt16(CardExpDateMonth) < 1 || Convert.ToInt16(CardExpDateMonth) > 12)
                    strMsgError = "Mes de vencimiento debe ser entre 01 y 12.";
                else if(String.IsNullOrEmpty(CardExpDateYear) || CardExpDateYear.Length < 2)
                    strMsgError = "Año de vencimiento requiere 2 dígitos.";
                else if(Convert.ToInt32(ExpDateYear) < DateTime.Now.Year ||
                    (Convert.ToInt32(ExpDateYear) == DateTime.Now.Year && Convert.ToInt32(CardExpDateMonth) <= DateTime.Now.Month))
                    strMsgError = "La fecha de vencimiento debe ser mayor al mes actual.";
                else if(String.IsNullOrEmpty(CardVerificationCode) || CardVerificationCode.Length < 3)
                    strMsgError = "Ingresa el código de verificación de tu tarjeta.";

                
                // The chain above keeps only the first failure, checked in order: number length,
                // month digits, month range, year digits, expiry, code length. During the current
                // year's fifth month, 05/YY of that year is rejected and 06/YY accepted.
                // Non-numeric month or year text makes Convert throw, which lands in the general
                // catch.
                if(!String.IsNullOrEmpty(strMsgError))
                {
                    await DialogService.ShowAlertAsync(strMsgError, TitleModel, "OK");
                    return;
                }

                //Validations
                var canExecute = await CanExecuteRide();

                // When CanExecuteRide returns false, the save stops with no alert.
                if (!canExecute)
                {
                    return;
                }

                // The length check above guarantees at least 16 characters, so the six-digit
                // prefix is always available. The returned type and brand are stored with the
                // saved method.
                StatusText = "Validando tarjeta...";
                // Take the first 6 digits from the card to identify if the credit card is valid
                var cardInfo = await _profileService.GetCardMetadata(_cardNumber.Substring(0, 6));

                // The credit card information is invalid
                if (!cardInfo.valid)
                {
                    await DialogService.ShowAlertAsync("Número de tarjeta inválido.", TitleModel, "OK");
                    return;
                }

                // The tokenization request carries the raw number, the two-digit month, the
                // four-digit year and the user's name from UserEssentialInfo.
                var cardRequest = new SpreedlyPaymentMethodRequest {
                    payment_method = new SpreedlyPaymentMethodRequest.PaymentMethod{
                        credit_card = new SpreedlyPaymentMethodRequest.CreditCard  {
                            number = CardNumber,
                            month = CardExpDateMonth,
                            year = ExpDateYear,
                            verification_value = CardVerificationCode,
                            first_name = UserEssentialInfo.PersonalData.FirstName,
                            last_name = UserEssentialInfo.PersonalData.LastName
                        }
                    }
                };

                // When it could be tokenized and validateds in Spreedly
                var result = await _spreedlyService.AddPaymentMethodAsync(cardRequest);

                if (result?.transaction?.succeeded == true)
                {
                    StatusText = "Guardando tarjeta...";
                    // Tracking happens before the save is attempted, so it is recorded even when
                    // SavePaymentMethod fails.
                    FirebaseAnalyticsService.TrackAddPaymentInfo(result.transaction.payment_method.payment_method_type);

                    var paymentMethod = result.transaction.payment_method;

                    // Only the token, fingerprint, expiry and last four digits from the
                    // tokenization result, plus type and brand from the metadata lookup, go to the
                    // signup service; the full number and code are not included.
                    paymentMethodInfoRequest = new SignupData
                    {
                        PaymentMethod = new PaymentMethod
                        {
                            Type = "creditcard",
                            CreditCard = new CreditCardData
                            {
                                Token = paymentMethod.token,
                                DeviceFingerprint = paymentMethod.fingerprint,
                                Type = cardInfo.cardType,
                                Brand = cardInfo.cardBrand,
                                ExpirationMonth = paymentMethod.month,
                                ExpirationYear = paymentMethod.year,
                                LastFourDigits = paymentMethod.last_four_digits
                            }
                        }
                    };

                    var serviceResult = await _signupService.SavePaymentMethod(paymentMethodInfoRequest);

                    // I don't know what happened
                    if (!serviceResult.Success)
                    {
                        // A failed save shows the server's message and leaves the step incomplete.
                        await DialogService.ShowAlertAsync(serviceResult.ErrorMessage, TitleModel, "OK");
                        return;
                    }

                    DialogService.ShowToast("Todo bien con tu tarjeta :)", 2500);

                    // Se espera 1.5" para ver en parte del usuario que la forma de pago ha sido guardada
                    await Task.Delay(TimeSpan.FromMilliseconds(1500));

                    // Se marca como completado
                    await CheckSignupCompleteness("forma_pago");

                    // Se elimina el último elemento de la pila de navegación
                    await NavigationService.RemoveLastFromBackStackAsync();

                    return;
                }

                // If this happens, something went wrong
                Console.WriteLine(result.transaction.state);
                // Reached when succeeded is false or null. If result or transaction itself is
                // null, reading state throws and the general catch shows its alert instead.
                await DialogService.ShowAlertAsync($"Error en transacción: {result.transaction.state}", TitleModel, "OK");
            }
            catch (SpreedlyException httpEx)
            {
                await DialogService.ShowAlertAsync("El número de tarjeta no pudo ser validado, verifica que sea correcto.", "Validar tarjeta", "OK");

                // The report runs on a background task that is not awaited.
                _ = Task.Run(async () => await LoggerService.SendReport(httpEx, "SignupCardPaymentViewModel", "SpreedlyException", "Numero Tarjeta no pudo ser validado"));
            }
            catch (ServiceAuthenticationException invalid)
            {
                // This rejection is shown to the user without sending a report.
                await DialogService.ShowAlertAsync("La tarjeta fue rechazada. Por favor revisa los datos ingresados o intenta con otra.", TitleModel, "OK");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                if (paymentMethodInfoRequest?.PaymentMethod?.CreditCard != null)
                {
                    // The token is cleared before the request is serialized into the trace, so the
                    // logged data carries no card token.
                    paymentMethodInfoRequest.PaymentMethod.CreditCard.Token = null;
                }
                // Trace and report run on a background task, so the alert below is not held up.
                _ = Task.Run(async () =>
                {
                    LoggerService.Trace("SignupCardPayment", new Services.Logger.LoggerData
                    {
                        Level = "info",
                        Type = "manual",
                        CustomData = new List<string>() { JsonConvert.SerializeObject(paymentMethodInfoRequest) }
                    });
                    await LoggerService.SendReport(ex, "SignupCardPaymentViewModel", "CardPayment");
                });
                await DialogService.ShowAlertAsync("No pudimos completar esa petición.", TitleModel, "OK");
            }
            finally
            {
                // Runs on every exit, including the early validation returns, so the status text
                // is always cleared.
                StatusText = string.Empty;
            }
        }
        #endregion

    }
}
