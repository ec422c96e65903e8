/*
 * Collects a card number, expiry and verification code from bound fields and checks them locally.
 * It then looks up card metadata from the first six digits and submits the card through
 * _spreedlyService. If that transaction succeeds, it stores the returned payment method in the
 * profile through ProfileService. AddCardCommand runs this whole sequence inside one try block,
 * with IsBusy and StatusMessage set during the work and reset in finally. CloseModalCommand pops
 * the modal but is ignored while IsBusy is set, so the page stays open during a submission.
 */
using Zalraria.Models;
using Zalraria.Services.Request.Exceptions;
using Zalraria.Services.Spreedly;
using Zalraria.ViewModels.Base;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Zalraria.ViewModels.Menu
{
    public class AddPaymentViewModel : MenuOptionsBaseViewModel
    {
        #region Fields

        /// <summary>
        /// Backing fields for the entered card data, held as raw strings; length checks happen only
        /// when AddCardCommand runs, not in the setters.
        /// </summary>
        string _cardNumber;
        string _cardExpDateMonth;
        string _cardExpDateYear;
        string _cardVerificationCode;
        string _statusMessage;
        #endregion

        #region Properties

        /// <summary>
        /// Supplied by the constructor and used only to submit the payment method request.
        /// </summary>
        ISpreedlyService _spreedlyService { get; set; }

        public string CardNumber
        {
            get => _cardNumber;
            set => SetProperty(ref _cardNumber, value);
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
            set => SetProperty(ref _cardVerificationCode, value);
        }

        public string StatusMessage
        {
            get => _statusMessage;
            set => SetProperty(ref _statusMessage, value);
        }
        #endregion

        #region Init
        public AddPaymentViewModel(ISpreedlyService spreedlyService)
        {
            _spreedlyService = spreedlyService;
        }
        #endregion
        /// <summary>
        /// Created on first read and cached in _addCardCommand, so every binding shares one Command
        /// instance.
        /// </summary>
        public ICommand AddCardCommand => _addCardCommand ?? (_addCardCommand = new Command(async () => await ExecuteAddCardCommand()));
        ICommand _addCardCommand;

        async Task ExecuteAddCardCommand()
        {

            // CanExecute is checked before the try block, so a false result leaves IsBusy and
            // StatusMessage untouched.
            bool canExecute = await CanExecute();
            if (!canExecute) return;

            try
            {
                IsBusy = true;

                StatusMessage = "Validando datos...";

                string alertTitle = string.Empty, alertMsg = string.Empty;
                // The checks form an else-if chain, so only the first failing field produces a
                // message; the six-character minimum here is what keeps Substring(0, 6) below
                // within range.
                if (string.IsNullOrEmpty(CardNumber) || CardNumber.Length < 6)
                {
                    alertTitle = "Dato inválido";
                    alertMsg = "El número de tarjeta es inválido.";
                }
                else if (string.IsNullOrEmpty(CardExpDateMonth) || CardExpDateMonth.Length < 2)
                {
                    alertTitle = "Ups... Te faltan datos";
                    alertMsg = "El mes de vencimiento requiere 2 dígitos.";
                }
                else if (string.IsNullOrEmpty(CardExpDateYear) || _cardExpDateYear.Length < 2)
                {
                    alertTitle = "Ups... Te faltan datos";
                    alertMsg = "El año de vencimiento requiere 2 dígitos.";
                }
                else if (string.IsNullOrEmpty(CardVerificationCode))
                {
                    alertTitle = "Ups... te faltan datos";
                    alertMsg = "Por favor ingresa el código de verificación de tu tarjeta.";
                }

                // Every branch above sets both strings together, so a non-empty pair means a check
                // failed; returning here still runs the finally block, which clears StatusMessage
                // and IsBusy.
                if (!string.IsNullOrEmpty(alertTitle) && !string.IsNullOrEmpty(alertMsg))
                {
                    await DialogService.ShowAlertAsync(alertMsg, alertTitle, "OK");
                    return;
                }

                // Only the first six digits go to the metadata lookup; the result is passed on to
                // AddProfileCreditCard after a successful transaction.
                var cardInfo = await ProfileService.GetCardMetadata(_cardNumber.Substring(0, 6));

                if (!cardInfo.valid)
                {
                    await DialogService.ShowAlertAsync("El número de tarjeta que ingresaste no es válido.", alertTitle, "OK");
                    return;
                }

                // The year is sent with "20" prefixed to the entered value, so a year field of
                // "XY" becomes "20XY"; the cardholder name comes from AppSettings, not from this
                // form.
                var request = new SpreedlyPaymentMethodRequest
                {
                    payment_method = new SpreedlyPaymentMethodRequest.PaymentMethod
                    {
                        credit_card = new SpreedlyPaymentMethodRequest.CreditCard
                        {
                            number = CardNumber,
                            month = CardExpDateMonth,
                            year = $"20{CardExpDateYear}",
                            verification_value = CardVerificationCode,
                            first_name = AppSettings.FirstName,
                            last_name = AppSettings.LastName
                        }
                    }
                };

                var spreedlyResponse = await _spreedlyService.AddPaymentMethodAsync(request);

                var transaction = spreedlyResponse;
                // The null-conditional chain treats a null response or a null transaction as a
                // failure instead of throwing.
                if (transaction?.transaction?.succeeded ?? false)
                {
                    StatusMessage = "Guardando tarjeta...";

                    await ProfileService.AddProfileCreditCard(transaction.transaction.payment_method, cardInfo);
                    await Task.Delay(TimeSpan.FromMilliseconds(1500));
                    DialogService.ShowToast("Tarjeta guardada :)");
                    await NavigationService.NavigateBackAsync();
                }
                else
                {
                    Console.WriteLine(transaction.transaction.state);
                    await DialogService.ShowAlertAsync($"Error en transacción: {transaction.transaction.state}", "¡Ups!", "OK");
                }

            }
            catch (HttpRequestException httpEx)
            {
                // Network failures show the exception message on its own line under a
                // card-validation title.
                await DialogService.ShowAlertAsync($"{Environment.NewLine}{httpEx.Message}", "Error al validar tarjeta", "OK");
            }
            catch (ServiceAuthenticationException authEx)
            {
                // A ServiceAuthenticationException raised anywhere in the try block is reported to
                // the user as a declined card.
                await DialogService.ShowAlertAsync("La tarjeta fue rechazada. Por favor revisa los datos ingresados o intenta con otra.", "¡Ups!", "OK");
            }
            catch (Exception e)
            {
                Console.WriteLine("Spreedly error: {0}", e);
                await DialogService.ShowAlertAsync("No pudimos completar esa petición.", "¡Ups!", "OK");
            }
            finally
            {
                // Runs on every exit from the try block, including the validation returns, so the
                // busy flag and status text are cleared each time.
                StatusMessage = string.Empty;
                IsBusy = false;
            }
        }

        public ICommand CloseModalCommand => closeModalCommand ?? (closeModalCommand = new Command(async () => await ExecuteCloseModalCommand()));
        ICommand closeModalCommand;

        async Task ExecuteCloseModalCommand()
        {
            // Keeps the modal open while a card submission holds IsBusy.
            if (IsBusy) return;

            await NavigationService.PopModalAsync();
        }
    }
}
