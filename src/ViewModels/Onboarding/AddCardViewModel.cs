/*
 * Runs the payment step of onboarding. The user types card number, expiry and verification code
 * into bound properties, which are checked locally and then checked again by looking up the first
 * six digits through ProfileService. The card is then tokenized through the Spreedly service, and
 * the returned card details are copied into the shared signup account. The card is registered with
 * ProfileService before the flow moves to the next onboarding step. Two alternatives exist:
 * opening the Oxxo Pay page in a modal web view, or skipping the step. Each path uses IsBusy to
 * block a second run while one is in progress.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Zalraria.Helpers;
using Zalraria.Models;
using Zalraria.Models.Onboarding;
using Zalraria.Services;
using Zalraria.Services.Models;
using Zalraria.Services.Request.Exceptions;
using Zalraria.Services.Spreedly;
using Zalraria.ViewModels.Base;
using Xamarin.Forms;

namespace Zalraria.ViewModels.Onboarding
{
    public class AddCardViewModel : OnboardingBaseViewModel
    {
        private string _cardNumber;
        private string _cardExpDateMonth;
        private string _cardExpDateYear;
        private string _cardVerificationCode;
        private string _statusMessage;
        private string _membershipDetailOne;
        private string _membershipDetailTwo;

        /// <summary>
        /// Injected in the constructor and used only to turn the typed card data into a stored
        /// payment method.
        /// </summary>
        private ISpreedlyService _spreedlyService { get; set; }
        /// <summary>
        /// Signup account loaded once in the constructor; on a successful card add its payment
        /// fields are filled in and it is written back.
        /// </summary>
        private SignupAccount _newUser { get; set; }
        /// <summary>
        /// Resolved lazily from the "forma_pago" tag on the first successful card add and reused on
        /// later attempts.
        /// </summary>
        private OnboardingStep _currentStep { get; set; }

        public AddCardViewModel(ISpreedlyService spreedlyService)
        {
            _spreedlyService = spreedlyService;
            // Called here without an argument to read the account; the later calls pass _newUser
            // back after it has been changed.
            _newUser = OnboardingHelper.GetOrUpdateSignupAccount();
            // Both texts depend on AppSettings.ShouldRemoveProMembershipReferences: when it is
            // true, the copy leaves out any mention of the Pro plan.
            MembershipDetailOne = AppSettings.ShouldRemoveProMembershipReferences ? "Tu primer viaje de 20 minutos va por nuestra cuenta&#xA;" : "Tu primera mensualidad del Plan Pro es GRATIS&#xA;    (cancela cuando quieras)&#xA;";
            MembershipDetailTwo = AppSettings.ShouldRemoveProMembershipReferences ? "Sólo pagas tus viajes, cancela cuando quieras&#xA;" : "Paga tus viajes desde sólo $1 el minuto&#xA;";
        }

        public string CardNumber
        {
            get { return _cardNumber; }
            set { SetProperty(ref _cardNumber, value); }
        }
        public string CardExpDateMonth
        {
            get { return _cardExpDateMonth; }
            set { SetProperty(ref _cardExpDateMonth, value); }
        }
        public string CardExpDateYear
        {
            get { return _cardExpDateYear; }
            set { SetProperty(ref _cardExpDateYear, value); }
        }
        public string CardVerificationCode
        {
            get { return _cardVerificationCode; }
            set { SetProperty(ref _cardVerificationCode, value); }
        }
        public string StatusMessage
        {
            get { return _statusMessage; }
            set { SetProperty(ref _statusMessage, value); }
        }
        public string MembershipDetailOne
        {
            get { return _membershipDetailOne; }
            set { SetProperty(ref _membershipDetailOne, value); }
        }
        public string MembershipDetailTwo
        {
            get { return _membershipDetailTwo; }
            set { SetProperty(ref _membershipDetailTwo, value); }
        }

        public override Task InitializeAsync(object navigationData)
        {
            // Marks "forma_pago" as the current step in the shared progress bar.
            Locator.Instance.Resolve<SignupProgressBarViewModel>().InitializeAsync("forma_pago");

            // The four card fields are cleared on every initialization, so data typed on an
            // earlier visit is not shown again.
            CardNumber = string.Empty;
            CardExpDateMonth = string.Empty;
            CardExpDateYear = string.Empty;
            CardVerificationCode = string.Empty;

            return base.InitializeAsync(navigationData);
        }

        #region -- Public Commands -- 
        // CARD ONBOARDING
        private ICommand _addCardCommand;
        /// <summary>
        /// Created on first access and cached, so the view always binds to the same command
        /// instance.
        /// </summary>
        public ICommand AddCardCommand =>
        _addCardCommand ?? (_addCardCommand = new Command(async () => await ExecuteAddCardCommand()));

        // OXXO PAY ONBOARDING
        private ICommand _goToOxxoPayWebViewCommand;
        public ICommand GoToOxxoPayWebViewCommand =>
        _goToOxxoPayWebViewCommand ?? (_goToOxxoPayWebViewCommand = new Command(async () => await ExecuteGoToOxxoPayWebViewAsync()));

        private ICommand _skipaddCardCommand;
        public ICommand SkipAddCardCommand =>
            _skipaddCardCommand ?? (_skipaddCardCommand = new Command(async () => await ExecuteSkipAddCardCommand()));
        #endregion

        #region -- Private helpers --
        /// <summary>
        /// Validates the input, looks up card metadata, tokenizes the card, saves it to the account
        /// and backend, then navigates. Any failure ends in an alert, and the finally block resets
        /// the busy state.
        /// </summary>
        private async Task ExecuteAddCardCommand()
        {
            // Returns without any side effect when the base-class CanExecute check reports false.
            if (!await CanExecute()) return;
            
            try
            {
                IsBusy = true;
                StatusMessage = "Validando datos...";

                var alertTitle = string.Empty;
                var alertMessage = string.Empty;

                // Checks run in order and only the first failure is reported. The number needs at
                // least six characters because exactly six are sent for the metadata lookup below;
                // for example, "4111" stops here with the invalid-number alert.
                if (string.IsNullOrEmpty(_cardNumber) || _cardNumber.Length < 6)
                {
                    alertTitle = "Dato inválido";
                    alertMessage = "El número de tarjeta es inválido.";
                }
                else if (string.IsNullOrEmpty(_cardExpDateMonth) || _cardExpDateMonth.Length < 2)
                {
                    alertTitle = "Ups... Te faltan datos";
                    alertMessage = "El mes de vencimiento requiere 2 dígitos.";
                }
                else if (string.IsNullOrEmpty(_cardExpDateYear) || _cardExpDateYear.Length < 2)
                {
                    alertTitle = "Ups... Te faltan datos";
                    alertMessage = "El año de vencimiento requiere 2 dígitos.";
                }
                else if (string.IsNullOrEmpty(_cardVerificationCode))
                {
                    alertTitle = "Ups... te faltan datos";
                    alertMessage = "Por favor ingresa el código de verificación de tu tarjeta.";
                }

                // Every branch above sets both title and message, so this is true exactly when one
                // of the checks failed.
                if (!string.IsNullOrEmpty(alertTitle) && !string.IsNullOrEmpty(alertMessage))
                {
                    await DialogService.ShowAlertAsync(alertMessage, alertTitle, "OK");
                    return;
                }

                // First, validate card number
                NeutrinoApiResponse cardInfo = await ProfileService.GetCardMetadata(_cardNumber.Substring(0, 6));

                // Stops before any Spreedly call when the metadata service marks the prefix as not
                // valid.
                if(!cardInfo.valid)
                {
                    await DialogService.ShowAlertAsync("El número de tarjeta que ingresaste no es válido.", alertTitle, "OK");
                    return;
                }
                // The year is typed as two digits and prefixed with "20", so "27" is sent as
                // "2027". The month is sent as typed, and the cardholder name comes from the
                // signup account.
                var credCardRequest = new SpreedlyPaymentMethodRequest()
                {
                    payment_method = new SpreedlyPaymentMethodRequest.PaymentMethod()
                    {
                        credit_card = new SpreedlyPaymentMethodRequest.CreditCard()
                        {
                            number = _cardNumber,
                            month = _cardExpDateMonth,
                            year = "20" + _cardExpDateYear,
                            verification_value = _cardVerificationCode,
                            first_name = _newUser.Name,
                            last_name = _newUser.LastName
                        }
                    }
                };

                // Then, create a card
                SpreedlyTransactionResponse spreedlyResponse = await _spreedlyService.AddPaymentMethodAsync(credCardRequest);

                // The null-conditional chain treats a missing response or missing transaction the
                // same as a failed one.
                if (spreedlyResponse?.transaction?.succeeded == true)
                {
                    StatusMessage = "Guardando tarjeta...";

                    // The method type, brand and last four digits are stored locally and persisted
                    // before the backend call, so the account reflects the card even if that call
                    // throws.
                    _newUser.PaymentMethodType = spreedlyResponse.transaction.payment_method.payment_method_type;
                    _newUser.CardType = spreedlyResponse.transaction.payment_method.card_type;
                    _newUser.LastFourDigits = spreedlyResponse.transaction.payment_method.last_four_digits;
                    OnboardingHelper.GetOrUpdateSignupAccount(_newUser);

                    if (_currentStep == null)
                        _currentStep = OnboardingHelper.GetOnboardingStepFromTag("forma_pago");

                    FirebaseAnalyticsService.TrackAddPaymentInfo(spreedlyResponse.transaction.payment_method.payment_method_type);

                    // The backend receives the tokenized payment method, the metadata from the
                    // six-digit lookup and the onboarding step.
                    await ProfileService.AddCreditCardAsync(spreedlyResponse.transaction.payment_method, cardInfo, _currentStep);

                    DialogService.ShowToast("Todo bien con tu tarjeta :)", 2500);
                    await CheckSignupCompleteness("forma_pago");
                    // The 1.5 s pause keeps the page on screen while the 2.5 s toast is showing,
                    // before navigation replaces it.
                    await Task.Delay(TimeSpan.FromMilliseconds(1500));
                    // Passes an empty tag, whereas the skip path passes "forma_pago".
                    await OnboardingHelper.NavigateToNextOnboardingStepAsync("");
                }
                else
                {
                    Console.WriteLine(spreedlyResponse.transaction.state);
                    await DialogService.ShowAlertAsync($"Error en transacción: {spreedlyResponse.transaction.state}", "¡Ups!", "OK");
                }
            }
            catch(HttpRequestException httpEx)
            {
                // Network errors show their message, with a leading newline, and are reported to
                // the logger.
                await DialogService.ShowAlertAsync($"{System.Environment.NewLine}{httpEx.Message}", "Error al validar tarjeta", "OK");
                await LoggerService.SendReport(httpEx);
            }
            catch(ServiceAuthenticationException)
            {
                // An authentication exception from the request layer is presented as a declined
                // card and is not reported.
                await DialogService.ShowAlertAsync("La tarjeta fue rechazada. Por favor revisa los datos ingresados o intenta con otra.", "¡Ups!", "OK");
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex);
                await DialogService.ShowAlertAsync("No pudimos completar esa petición.", "¡Ups!", "OK");
                await LoggerService.SendReport(ex);
            }
            finally
            {
                // Runs on every exit, including the early returns after validation, so the status
                // text and busy flag are always cleared.
                StatusMessage = string.Empty;
                IsBusy = false;
            }
        }            

        /// <summary>
        /// Opens the Oxxo Pay balance page in a modal web view. Without a connection it shows a
        /// generic alert instead.
        /// </summary>
        private async Task ExecuteGoToOxxoPayWebViewAsync()
        {
            if (IsBusy) return;

            var hasConnection = await CanExecute();

            if (hasConnection)
            {
                var viewParams = new WebViewParams()
                {
                    Title = "Método de pago: Oxxo Pay",
                    Url = "https://account.example/mi-saldo/",
                    ActionsVisible = false
                };
                
                // IsBusy is set only around the modal navigation; the payment-info event is
                // tracked after the navigation call returns.
                IsBusy = true;

                await NavigationService.NavigateToModalAsync<SyraRioViewModel>(viewParams);

                IsBusy = false;

                FirebaseAnalyticsService.TrackAddPaymentInfo("oxxo_pay");
            }
            else
            {
                await DialogService.ShowAlertAsync("No pudimos completar esa petición.", "¡Ups!", "OK");
            }
        }

        /// <summary>
        /// Leaves the payment step without adding a card. It records the skip, writes the unchanged
        /// account back, and navigates with the "forma_pago" tag.
        /// </summary>
        private async Task ExecuteSkipAddCardCommand()
        {
            if (IsBusy) return;

            try
            {
                IsBusy = true;

                FirebaseAnalyticsService.TrackSignUpSkip("forma_pago");
                OnboardingHelper.GetOrUpdateSignupAccount(_newUser);
                
                await OnboardingHelper.NavigateToNextOnboardingStepAsync("forma_pago");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                await DialogService.ShowAlertAsync("No pudimos completar esa petición.", "¡Ups!", "OK");
                await LoggerService.SendReport(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion
    }
}
