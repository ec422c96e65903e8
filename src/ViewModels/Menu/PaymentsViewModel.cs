/*
 * Shows the user's payment methods and PayPal status, reloading them from ProfileService each time
 * the view appears. From here the user can mark a card as default, delete a non-default card, or
 * open the add-card page. Membership, PayPal registration and balance pages open as modal web
 * views through SyraRioViewModel, each with its own WebViewParams. IsBusy is the shared guard:
 * most handlers return early while it is set, and server calls and modal navigations set it while
 * they run. Title doubles as a progress label ("Actualizando...", "Cargando...") and is restored
 * to the plan-dependent title in finally.
 */
using Zalraria.Models;
using Zalraria.Services;
using Zalraria.Services.Logger;
using Zalraria.Services.Request.Exceptions;
using Zalraria.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Zalraria.ViewModels.Menu
{
    public class PaymentsViewModel : MenuOptionsBaseViewModel, IHandleViewAppearing
    {
        #region Fields

        /// <summary>
        /// Replaced as a whole by GetUserPaymentMethods instead of being updated in place;
        /// selection and deletion then edit its items.
        /// </summary>
        ObservableCollection<PaymentMethod> paymentMethodCollection;
        User _user;
        bool _PayPalEnabled;
        string _payPalAccount;
        string _btnMyBalance;
        #endregion


        #region Properties

        public ObservableCollection<PaymentMethod> PaymentMethodCollection
        {
            get => paymentMethodCollection;
            set => SetProperty(ref paymentMethodCollection, value);
        }

        /// <summary>
        /// The user.
        /// </summary>
        /// <value>The user.</value>
        public User User
        {
            get => _user;
            set => SetProperty(ref _user, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user has a PayPal 
        /// account forr payment method.
        /// 
        /// </summary>
        /// <value><c>true</c> if this instance is pay pal for payment methodl; otherwise, <c>false</c>.</value>
        public bool PayPalEnabled
        {
            get => _PayPalEnabled;
            set => SetProperty(ref _PayPalEnabled, value);
        }

        /// <summary>
        /// Gets or sets the account paypal.
        /// </summary>
        /// <value>The account paypal.</value>
        public string AccountPaypal
        {
            get => _payPalAccount;
            set => SetProperty(ref _payPalAccount, value);
        }

        /// <summary>
        /// Gets or sets the balance button text.
        /// </summary>
        /// <value>The balance button text.</value>
        public string BtnMyBalance
        {
            get => _btnMyBalance;
            set => SetProperty(ref _btnMyBalance, value);
        }
        #endregion

        #region Commands

        /// <summary>
        /// Gets the command that opens the membership page.
        /// </summary>
        /// <value>The membership command.</value>
        public ICommand GoToMyMembershipCommand => _GgoToMyMembershipCommand ?? (_GgoToMyMembershipCommand = new Command(async () => await ExecuteGoToMyMembershipAsync()));
        ICommand _GgoToMyMembershipCommand;

        /// <summary>
        /// Gets the command that opens the PayPal registration page.
        /// </summary>
        /// <value>The PayPal registration command.</value>
        public ICommand GoToPayPalExternalSiteCommand => _GoToPayPalExternalSiteCommand ?? (_GoToPayPalExternalSiteCommand = new Command(async () => await ExecuteGoToPayPalExternalSiteCommand()));
        ICommand _GoToPayPalExternalSiteCommand;

        public ICommand ShowMyBalanceCommand => _showMyBalanceCommand ?? (_showMyBalanceCommand = new Command(async () => await ExecuteShowMyBalanceCommand()));
        ICommand _showMyBalanceCommand;

        #endregion

        public PaymentsViewModel()
        {
            // The title wording depends on AppSettings.ShouldRemoveProMembershipReferences; each
            // finally block below repeats the same expression to restore it after a progress
            // title.
            Title = AppSettings.ShouldRemoveProMembershipReferences ? "Pagos y plan" : "Pagos y planes";
            BtnMyBalance = "Mi Saldo Zalraria";
        }

        public ICommand AddCardCommand => addCardCommand ?? (addCardCommand = new Command(async () => await ExecuteAddCardCommand()));
        ICommand addCardCommand;

        /// <summary>
        /// Pushes the add-card page without a busy check; a new card reaches this list only through
        /// a later GetUserPaymentMethods call, such as the one in OnViewAppearingAsync.
        /// </summary>
        async Task ExecuteAddCardCommand()
        {
            await NavigationService.NavigateToAsync<AddPaymentViewModel>();
        }

        /// <summary>
        /// Unlike the other commands, this property builds a new Command on every read instead of
        /// caching one.
        /// </summary>
        public ICommand MenuItemSelectedCommand => new Command<PaymentMethod>(OnSelectMenuItem);

        /// <summary>
        /// Does nothing while busy, when there is only one method (nothing to switch to), or when
        /// the tapped card is already the default; otherwise it asks for confirmation before
        /// changing the default on the server.
        /// </summary>
        async void OnSelectMenuItem(PaymentMethod item)
        {
            if (IsBusy) return;

            if (paymentMethodCollection.Count() <= 1) return;

            if (item.IsDefault)
                return;

            bool ans = await DialogService.ShowConfirmAsync($"¿Quieres convertir la tarjeta {item.Properties.LastFourDigits} en predeterminada?", "Tarjeta predeterminada", "Sí", "Cancelar");
            if (ans)
            {
                try
                {
                    IsBusy = true;
                    Title = "Actualizando...";
                    await ProfileService.ChangeDefaultCard(item.Properties.Id);

                    // After the server call succeeds, the local list is patched instead of
                    // reloaded: the old default loses its flag and the entry with the tapped
                    // Properties.Id gains it, matched by Id rather than by reference.
                    var currentDefault = PaymentMethodCollection.FirstOrDefault(arg => arg.IsDefault);
                    if (currentDefault != null)
                    {
                        var indexCurrentDefault = PaymentMethodCollection.IndexOf(currentDefault);
                        currentDefault.IsDefault = false;
                        // Writing the same object back to its index makes the ObservableCollection
                        // raise a Replace change, so bound views redraw the cell with the new
                        // flag.
                        PaymentMethodCollection[indexCurrentDefault] = currentDefault;
                    }

                    currentDefault = PaymentMethodCollection.FirstOrDefault(arg => item.Properties.Id == arg.Properties.Id);
                    if (currentDefault != null)
                    {
                        var indexCurrentDefault = PaymentMethodCollection.IndexOf(currentDefault);
                        currentDefault.IsDefault = true;
                        PaymentMethodCollection[indexCurrentDefault] = currentDefault;
                    }

                    DialogService.ShowToast($"La tarjeta {item.Properties.LastFourDigits} ahora es tu método de pago predeterminado.");
                }
                catch (Exception e)
                {
                    await LoggerService.SendReport(e);
                    await DialogService.ShowAlertAsync("WabbaDabbaLubLub", "¡Ups!", "OK");
                }
                finally
                {
                    // Restores the normal title and balance button text whether the change
                    // succeeded or failed.
                    Title = AppSettings.ShouldRemoveProMembershipReferences ? "Pagos y plan" : "Pagos y planes";
                    BtnMyBalance = "Mi Saldo Zalraria";
                    IsBusy = false;
                }
            }

        }

        public ICommand DeleteCardCommand => deleteCardCommand ?? (deleteCardCommand = new Command<object>(async (object item) => await ExecuteDeleteCardCommand(item)));
        ICommand deleteCardCommand;

        /// <summary>
        /// Three rules apply before the confirmation prompt: nothing happens while busy, a list of
        /// one method is refused with an alert so at least one remains, and the default card can't
        /// be deleted until another is made default.
        /// </summary>
        async Task ExecuteDeleteCardCommand(object param)
        {
            if (IsBusy) return;


            if (paymentMethodCollection.Count() <= 1)
            {
                await DialogService.ShowAlertAsync("Es necesario que tengas al menos un método de pago registrado.", "Borrar", "OK");
                return;
            }

            // The parameter is cast with as, so a parameter of any other type becomes null.
            var item = param as PaymentMethod;

            if (item.IsDefault)
            {
                await DialogService.ShowAlertAsync("Selecciona otra tarjeta como predeterminada antes de borrar la actual.", "Borrar", "OK");
                return;
            }

            bool ans = await DialogService.ShowConfirmAsync($"¿Estás seguro de borrar la tarjeta {item.Properties.LastFourDigits}?", "Borrar", "Sí", "Cancelar");
            if (ans)
            {
                try
                {
                    IsBusy = true;
                    Title = "Actualizando...";
                    await ProfileService.DeleteCreditCard(item.Properties.Id);

                    // A default item would lead to a full reload from the server; a non-default
                    // one is removed locally by matching its Properties.Id.
                    if (item.IsDefault)
                    {
                        await GetUserPaymentMethods();
                    }
                    else
                    {
                        var currentDefault = PaymentMethodCollection.FirstOrDefault(arg => arg.Properties.Id == item.Properties.Id);
                        PaymentMethodCollection.Remove(currentDefault);
                    }

                    DialogService.ShowToast("Método de pago actualizado.");
                }
                catch (Exception e)
                {
                    await LoggerService.SendReport(e);
                    await DialogService.ShowAlertAsync("WabbaDabbaLubLub", "¡Ups!", "OK");
                }
                finally
                {
                    Title = AppSettings.ShouldRemoveProMembershipReferences ? "Pagos y plan" : "Pagos y planes";
                    IsBusy = false;
                }

            }

        }

        #region Event Handlers

        /// <summary>
        /// Redirects to external site.
        /// used for paypal sign in and membership details.
        /// </summary>
        /// <returns>The to external site.</returns>
        async Task ExecuteGoToMyMembershipAsync()
        {
            // Each web-view handler checks IsBusy, then CanExecute; a false CanExecute result
            // shows the generic alert instead of navigating.
            if (IsBusy) return;

            bool IsReachable = await CanExecute();
            if (IsReachable)
            {
                var WebViewParams = new WebViewParams
                {
                    Title = "Mi Membresía",
                    Url = FixedUrls.MyMembership,
                    ActionsVisible = false,
                };
                // IsBusy is held only while NavigateToModalAsync is awaited, so repeated taps
                // during the push are ignored.
                IsBusy = true;
                await NavigationService.NavigateToModalAsync<SyraRioViewModel>(WebViewParams);
                IsBusy = false;
            }
            else
            {
                await DialogService.ShowAlertAsync("No pudimos completar esa petición.", "¡Ups!", "OK");
            }
        }

        async Task ExecuteGoToPayPalExternalSiteCommand()
        {
            if (IsBusy) return;

            bool IsReachable = await CanExecute();
            if (IsReachable)
            {
                // Unlike the membership and balance pages, this web view opens with ActionsVisible
                // set to true.
                IsBusy = true;
                var WebViewParams = new WebViewParams
                {
                    Title = "Registra tu cuenta PayPal",
                    Url = "https://portal.example/paypal_registrar_cuenta",
                    ActionsVisible = true
                };
                await NavigationService.NavigateToModalAsync<SyraRioViewModel>(WebViewParams);
                IsBusy = false;
            }
            else
            {
                await DialogService.ShowAlertAsync("No pudimos completar esa petición.", "¡Ups!", "OK");
            }
        }


        /// <summary>
        /// Follows the same pattern as the membership handler, pointing at the balance page.
        /// </summary>
        async Task ExecuteShowMyBalanceCommand()
        {
            if (IsBusy) return;

            bool IsReachable = await CanExecute();
            if (IsReachable)
            {
                var WebViewParams = new WebViewParams
                {
                    Title = "Mi saldo Zalraria",
                    Url = "https://portal.example/mi-saldo/",
                    ActionsVisible = false
                };
                IsBusy = true;
                await NavigationService.NavigateToModalAsync<SyraRioViewModel>(WebViewParams);
                IsBusy = false;
            }
            else
            {
                await DialogService.ShowAlertAsync("No pudimos completar esa petición.", "¡Ups!", "OK");
            }
        }

        #endregion
        /// <summary>
        /// Runs on every appearance; the onboarding redirect is checked before the busy guard, so a
        /// redirect can happen while another operation is in progress.
        /// </summary>
        public async Task OnViewAppearingAsync(VisualElement view)
        {
            bool ShouldRedirect = await RedirectToOnboarding();
            if (ShouldRedirect) return;


            if (IsBusy) return;

            try
            {
                IsBusy = true;
                Title = "Cargando...";
                LoggerService.Trace("Loading user's payment info", new LoggerData { Level = "debug", Type = "navigation" });
                await GetUserPaymentMethods();
            }
            catch (HttpRequestException httpEx)
            {
                await LoggerService.SendReport(httpEx, new[] { "api-zalraria" });
                // Uses the same message substitution as the other views: the generic transport
                // text becomes a Spanish fallback, and other messages pass through.
                await DialogService.ShowAlertAsync(httpEx.Message.ToLower() == "an error occurred while sending the request" ? "No pudimos completar esa petición." : httpEx.Message, "¡Ups!", "OK");
            }
            catch (Exception e)
            {
                await LoggerService.SendReport(e);
                await DialogService.ShowAlertAsync("No pudimos completar esa petición.", "¡Ups!", "OK");
            }
            finally
            {
                Title = AppSettings.ShouldRemoveProMembershipReferences ? "Pagos y plan" : "Pagos y planes";
                IsBusy = false;
            }
        }

        /// <summary>
        /// Fetches the profile via GetPaymentMethods and copies the PayPal flag, the PayPal account
        /// and the payment methods into bindable properties. Assigning a fresh collection notifies
        /// bindings through SetProperty. Exceptions propagate to the caller, which handles errors
        /// and IsBusy.
        /// </summary>
        async Task GetUserPaymentMethods()
        {
            User = await ProfileService.GetPaymentMethods();
            PayPalEnabled = User.Profile.PaypalEnabled;
            AccountPaypal = User.Profile.AccountPaypal;
            var methods = new ObservableCollection<PaymentMethod>(User.Profile.PaymentMethods);
            PaymentMethodCollection = methods;
        }
    }
}
