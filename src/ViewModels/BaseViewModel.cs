/*
 * Shared base for the app's view models: it pulls its service dependencies from the service
 * locator, raises property-change notifications for data binding, and offers connectivity gates, a
 * pending-payment prompt and an access-token refresh. Every bindable property goes through
 * SetProperty, which only notifies when the value actually differs. CanExecute and CanExecuteRide
 * both delegate to CheckIfNetworkIsReachable, which writes IsConnected, so a connectivity check
 * also updates any bound UI. Derived view models override InitializeAsync and call the protected
 * helpers from their commands.
 */
using Zalraria.Services.Authentication;
using Zalraria.Services.Connectivity;
using Zalraria.Services.Dialog;
using Zalraria.Services.Firebase;
using Zalraria.Services.Logger;
using Zalraria.Services.Models;
using Zalraria.Services.Navigation;
using Zalraria.Services.Notification;
using Zalraria.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Zalraria.ViewModels
{
    /// <summary>
    /// Implements INotifyPropertyChanged so that bindings observe the busy, connectivity, status
    /// and title flags declared here and in subclasses.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Resolved once in the constructor, so Locator must have these services registered before
        /// any view model is constructed.
        /// </summary>
        protected readonly IDialogService DialogService;
        protected readonly ILoggerService LoggerService;
        protected readonly INavigationService NavigationService;
        protected readonly IConnectivityService ConnectivityService;
        protected readonly IFirebaseAnalyticsService FirebaseAnalyticsService;
        protected readonly INotificationService NotificationService;
        /// <summary>
        /// Private, so only GetTokenRefreshCommand uses it; subclasses that need authentication
        /// resolve or inject their own instance.
        /// </summary>
        private IAuthenticationService AuthenticationService;
        /// <summary>
        /// Resolved through Locator on every access rather than cached in a field.
        /// </summary>
        protected FloatingMessageBarViewModel FloatingMessageBar => Locator.Instance.Resolve<FloatingMessageBarViewModel>();
        public ViewModelTaskNotifier TaskNotifier { get { return Locator.Instance.Resolve<ViewModelTaskNotifier>(); } }
        private string _statusText;
        public string StatusText
        {
            get { return _statusText; }
            set { SetProperty(ref _statusText, value); }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        private bool _inActivity;
        public bool InActivity
        {
            get { return _inActivity; }
            set { SetProperty(ref _inActivity, value); }
        }

        private bool _isConnected;
        public bool IsConnected
        {
            get { return _isConnected; }
            set { SetProperty(ref _isConnected, value); }
        }

        private bool _isCheckingWebAccess;
        public bool IsCheckingWebAccess
        {
            get { return _isCheckingWebAccess; }
            set { SetProperty(ref _isCheckingWebAccess, value); }
        }

        private string _title = string.Empty;
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }
        public BaseViewModel()
        {
            DialogService = Locator.Instance.Resolve<IDialogService>();
            LoggerService = Locator.Instance.Resolve<ILoggerService>();
            NavigationService = Locator.Instance.Resolve<INavigationService>();
            ConnectivityService = Locator.Instance.Resolve<IConnectivityService>();
            FirebaseAnalyticsService = Locator.Instance.Resolve<IFirebaseAnalyticsService>();
            NotificationService = Locator.Instance.Resolve<INotificationService>();
            AuthenticationService = Locator.Instance.Resolve<IAuthenticationService>();

            // Seeds IsConnected from the service's last known state so bindings start with a value
            // before any reachability check has run.
            IsConnected = ConnectivityService.IsConnected;
        }

        /// <summary>
        /// Returns false and raises nothing when the new value equals the stored one under
        /// EqualityComparer&lt;T&gt;.Default. For example, setting IsBusy to true twice notifies
        /// only the first time.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName]string propertyName = "", Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;

            // onChanged runs after the field is updated but before PropertyChanged fires, so it
            // sees the new value.
            onChanged?.Invoke();

            OnPropertyChanged(propertyName);
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Copying the delegate to a local means a handler unsubscribing on another thread
            // between the null check and the call cannot cause a null invocation.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Default does nothing and completes immediately; the bool result is discarded because the
        /// return type is plain Task.
        /// </summary>
        public virtual Task InitializeAsync(object navigationData)
        {
            return Task.FromResult(false);
        }

        protected async Task<bool> CanExecute()
        {
            // A busy view model is refused without touching the network, so no toast or log entry
            // is produced in that case.
            if (IsBusy) return false;

            // IsCheckingWebAccess stays true only while the reachability probe is awaited, letting
            // the UI show progress during it.
            IsCheckingWebAccess = true;
            await CheckIfNetworkIsReachable();
            IsCheckingWebAccess = false;

            // The toast is shown before the result is returned, so callers only need to act on the
            // bool.
            if (!IsConnected) DialogService.ShowToast("Comprueba tu conexión a Internet.", 2500);

            LoggerService.Trace($"CanExecute: IsBusy={IsBusy}, IsConnected={IsConnected}", new LoggerData() { Level = "info", Type = "manual" });
            return IsConnected;
        }

        /// <summary>
        /// Same as CanExecute without the IsBusy gate, the IsCheckingWebAccess flag or the trace
        /// entry.
        /// </summary>
        protected async Task<bool> CanExecuteRide()
        {
            await CheckIfNetworkIsReachable();

            if (!IsConnected) DialogService.ShowToast("Comprueba tu conexión a Internet.", 2500);

            return IsConnected;
        }

        protected async Task<bool> CheckIfNetworkIsReachable()
        {
            var stopWatch = Stopwatch.StartNew();
            // Assigning through the property raises PropertyChanged for IsConnected. The stopwatch
            // only times the probe for console output.
            IsConnected = await ConnectivityService.IsHostReachable();
            stopWatch.Stop();
            Console.WriteLine($"Tiempo en hacer ping (ms): {stopWatch.ElapsedMilliseconds}");
            return IsConnected;
        }

        /// <summary>
        /// A null property name tells binding listeners that every property may have changed, so
        /// all bound values are re-read.
        /// </summary>
        public void ForceBindablePropsRefresh()
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        public async Task ShowPendingPaymentInfoAsync(string paymentMessage)
        {
            try
            {
                // Offers two actions plus a cancel button. Only the two literal option strings are
                // matched below; any other response, including cancel, falls through without doing
                // anything.
                var rsp = await DialogService.SelectActionAsync(paymentMessage, "Cobro pendiente", "Cancelar",  new List<string> { "Aprobar", "Más info" } );

                if (rsp.Equals("Más info"))
                {
                    var webViewParams = new Models.WebViewParams()
                    {
                        Title = "",
                        Url = "https://help-center.example/article/560-cobro-pendiente",
                        ActionsVisible = false
                    }; 
                    await NavigationService.NavigateToAsync<ExternalWebViewModel>(webViewParams);
                }
                else if (rsp.Equals("Aprobar"))
                {
                    // The profile service is resolved here on demand rather than held as a field,
                    // and the success toast only appears if the approval call does not throw.
                    var paymentService = Locator.Instance.Resolve<Zalraria.Services.Profile.IProfileService>();
                    await paymentService.ApprovePendingPayment();
                    DialogService.ShowToast("¡Genial! El cobro se realizó con éxito.", 2500);
                }
            }
            catch (HttpRequestException httpEx)
            {
                // HTTP failures show the exception's own message; any other exception gets the
                // generic alert below. Both cases are sent to the logger under the same tag.
                await DialogService.ShowAlertAsync(httpEx.Message, "Cobro pendiente", "OK");
                await LoggerService.SendReport(httpEx, new[] { "ShowPendingPayment" });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                await DialogService.ShowAlertAsync("No pudimos completar esa petición.", "¡Ups!", "OK");
                await LoggerService.SendReport(ex, new[] { "ShowPendingPayment" });
            }
        }

        /// <summary>
        /// Stores the new token only on a non-null successful response. An unsuccessful response or
        /// any exception leaves AppSettings.AccessToken as it was, and nothing is reported to the
        /// caller.
        /// </summary>
        public async Task GetTokenRefreshCommand()
        {
            try
            {
                AccountResponse response = null;
                response = await AuthenticationService.TokenRefreshAsync();
                if (response != null && response.Success)
                {
                    AppSettings.AccessToken = response.AccessToken;
                }
            }
            catch (Exception)
            {
            }
        }

    }


}
