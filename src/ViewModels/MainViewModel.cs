/*
 * Start-up coordinator for the root page. InitializeAsync treats a null navigation argument as a
 * cold start. It resets the cached settings flags, initialises analytics, asks for permissions,
 * and requires both location access (on Android) and an access token. It then fetches global and
 * user settings when needed and starts a background download of the popup master file. After that,
 * it initialises the menu and navigates to the map in parallel. Failures are routed by exception
 * type: authentication problems clear local settings and return to the home screen, while other
 * errors still open the map.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Zalraria.Services.Location;
using Zalraria.Services.Logger;
using Zalraria.Services.Profile;
using Zalraria.Services.Authentication;
using Zalraria.Services.Request.Exceptions;
using Zalraria.Helpers.Signup;
using Zalraria.Helpers;
using Zalraria.Models;
using Zalraria.Services.ScooterController;
using Zalraria.Services.Popup;
using Zalraria.ViewModels.Base;

namespace Zalraria.ViewModels
{
    /// <summary>
    /// Holds the menu view model so the root page can bind to it, and passes its navigation data
    /// through to it.
    /// </summary>
    public class MainViewModel : BaseViewModel
    {
        private MenuViewModel _menuViewModel;
        private ILocationService _locationService;
        private IProfileService _profileService;
        private IAuthenticationService _authenticationService;
        private MasterPopupController _masterPopupController;

        /// <summary>
        /// Dependencies arrive by injection, while the inherited services come from Locator in the
        /// base constructor.
        /// </summary>
        public MainViewModel(
            MenuViewModel menuViewModel,
            ILocationService locationService,
            IProfileService profileService,
            IAuthenticationService authenticationService,
            MasterPopupController masterPopupController
            )
        {
            _menuViewModel = menuViewModel;
            _locationService = locationService;
            _profileService = profileService;
            _authenticationService = authenticationService;
            _masterPopupController = masterPopupController;

        }
        /// <summary>
        /// The setter only notifies; it does not re-run the menu's initialisation.
        /// </summary>
        public MenuViewModel MenuViewModel
        {
            get { return _menuViewModel; }
            set { SetProperty(ref _menuViewModel, value); }
        }
        public override async Task InitializeAsync(object navigationData)
        {
            // Any non-null navigationData counts as a warm entry and skips the permission,
            // location and token checks below.
            bool isColdStart = (navigationData == null);
            LoggerService.TraceAndDebug($">>>>>>>> Start InitializeAsync MainViewModel {DateTime.Now.ToString("HH:mm:ss.fff")}");
            try
            {
                // Starts as true so a warm entry with settings already configured still counts as
                // online for the steps that follow.
                bool internetActivated = true;
                if (isColdStart)
                {
                    // Resetting both flags forces the settings block below to run on every cold
                    // start.
                    AppSettings.AppGlobalSettingsConfigured = false;
                    AppSettings.UserSettingsConfigured = false;

                    LoggerService.TraceAndDebug($">>>>>>>> Start FirebaseAnalyticsService MainViewModel {DateTime.Now.ToString("HH:mm:ss.fff")}");
                    FirebaseAnalyticsService.Initialize();
                    LoggerService.TraceAndDebug($">>>>>>>> End FirebaseAnalyticsService MainViewModel {DateTime.Now.ToString("HH:mm:ss.fff")}");

                    LoggerService.TraceAndDebug($">>>>>>>> Start AskForAllRequiredPermissions MainViewModel {DateTime.Now.ToString("HH:mm:ss.fff")}");
                    await PermissionsHelper.AskForAllRequiredPermissionsAtOnce();
                    LoggerService.TraceAndDebug($">>>>>>>> End AskForAllRequiredPermissions MainViewModel {DateTime.Now.ToString("HH:mm:ss.fff")}");


                    // When location is off, a toast is always shown, but only Android treats it as
                    // fatal. The thrown ServiceAuthenticationException is caught below, which
                    // clears AppSettings and navigates home.
                    bool geolocationEnabled = await _locationService.IsGeolocationEnabledAsync();
                    if (!geolocationEnabled)
                    {
                        DialogService.ShowToast($"Requerimos los permisos de Ubicación para mostrarte el mapa de scooters.", 2500);
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            throw new ServiceAuthenticationException();
                        }
                    }
                    // A cold start with no stored token uses the same exit path: settings are
                    // cleared and the home screen is shown.
                    if (string.IsNullOrEmpty(AppSettings.AccessToken))
                    {
                        LoggerService.TraceAndDebug($">>>>>>>> No hay Token MainViewModel {DateTime.Now.ToString("HH:mm:ss.fff")}");
                        throw new ServiceAuthenticationException();
                    }
                    SignupHelper.GetSettingsEssentialInformation();
                }
                if (Device.RuntimePlatform == Device.iOS)
                {
                    //Esto es por el bug que tarda 4 segundos la primera vez en conectar el BLE el ignitionService :/
                    Task.Run(() =>
                    {
                        // The Task.Run is not awaited, so this resolution runs on a pool thread
                        // while start-up continues; the resolved instance is not used afterwards.
                        IgnitionServiceBLE basurita = Locator.Instance.Resolve<IgnitionServiceBLE>();
                    }).ConfigureAwait(false);



                }
                // Stays null when the settings block is skipped or the network check fails.
                AppGlobalSettings appSettings = null;
                if (isColdStart || !AppSettings.AppGlobalSettingsConfigured)
                {
                    LoggerService.TraceAndDebug($">>>>>>>> Checar AppGlobalSettings MainViewModel {DateTime.Now.ToString("HH:mm:ss.fff")}");

                    // If global settings are already marked configured, the && short-circuits, so
                    // the reachability check is skipped and internetActivated becomes false.
                    // Otherwise the result is whatever CanExecuteRide reports after its probe.
                    internetActivated = AppSettings.AppGlobalSettingsConfigured == false && await CanExecuteRide();

                    if (internetActivated)
                    {
                        LoggerService.TraceAndDebug($">>>>>>>> Start GetAppSettings MainViewModel {DateTime.Now.ToString("HH:mm:ss.fff")}", new LoggerData() { Level = "info", Type = "manual" });
                        // The members read below are dereferenced without a null check, so a null
                        // result ends up in the general catch and the map is still shown.
                        appSettings = await _authenticationService.GetAppSettings();
                        LoggerService.TraceAndDebug($">>>>>>>> End GetAppSettings MainViewModel {DateTime.Now.ToString("HH:mm:ss.fff")}", new LoggerData() { Level = "info", Type = "manual" });


                        // An inactive server session ends a signed-in start-up through the
                        // auth-failure path, clearing local settings; a guest has no session.
                        if (!appSettings.ActiveSession && !string.IsNullOrEmpty(AppSettings.AccessToken))
                        {
                            LoggerService.TraceAndDebug($">>>>>>>> Token Invalido MainViewModel {DateTime.Now.ToString("HH:mm:ss.fff")}");
                            throw new ServiceAuthenticationException();
                        }

                        // User settings are only fetched for a signed-in user whose settings are
                        // not yet configured; guests skip this step.
                        if (!AppSettings.UserSettingsConfigured && !string.IsNullOrEmpty(AppSettings.AccessToken))
                        {
                            LoggerService.TraceAndDebug($"++++++++ Start GetUserSettings MainViewModel {DateTime.Now.ToString("HH:mm:ss.fff")}");
                            await _profileService.GetUserSettings();
                            LoggerService.TraceAndDebug($"++++++++ End GetUserSettings MainViewModel {DateTime.Now.ToString("HH:mm:ss.fff")}");
                        }
                        // The prompt appears only when the server reports a non-empty latest
                        // version and ProfileHelper says the installed one is not the most recent.
                        if (!string.IsNullOrEmpty(appSettings.LatestAppVersion) && !Zalraria.Helpers.ProfileHelper.HasMostRecentAppVersion(appSettings.LatestAppVersion))
                        {
                            bool actualizar = await DialogService.ShowConfirmAsync($"Tienes una versión pasada de tu app. Actualízala para tener mejor experiencia.", "Versión de app", "OK", "Cancelar");
                            // The store is opened only after the user confirms, and the toast only
                            // appears if opening reports success.
                            if (actualizar && await BrowserHelper.OpenAppStore(false))
                                DialogService.ShowToast("Redireccionando a Play Store...", 2500);
                        }
                    }
                    LoggerService.TraceAndDebug($">>>>>>>> Start Task for MasteJson MainViewModel {DateTime.Now.ToString("HH:mm:ss.fff")}", new LoggerData() { Level = "info", Type = "manual" });

                    // Fire-and-forget: the download is not awaited, and its exceptions are caught
                    // and reported inside the task, so they never reach the catch blocks of
                    // InitializeAsync.
                    Task.Run(async () =>
                    {
                        try
                        {
                            // Captures internetActivated as it stands when the task runs, so an
                            // offline start skips the download entirely.
                            if (internetActivated)
                            {
                                await _masterPopupController.GetMasterFileJsonWEB();
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex);
                            await LoggerService.SendReport(ex, new[] { "GetMasterFileJsonWEB" });
                        }
                    }).ConfigureAwait(false);

                    LoggerService.TraceAndDebug($">>>>>>>> End Task for MasteJson MainViewModel {DateTime.Now.ToString("HH:mm:ss.fff")}", new LoggerData() { Level = "info", Type = "manual" });
                }
                LoggerService.TraceAndDebug($">>>>>>>> Start menuViewModel.InitializeAsync and NavigationTo<MainMapViewModel> MainViewModel {DateTime.Now.ToString("HH:mm:ss.fff")}", new LoggerData() { Level = "info", Type = "manual" });
                // Menu initialisation and navigation to the map run concurrently; if either fails,
                // the resulting exception is handled by the catches below.
                await Task.WhenAll(
                    _menuViewModel.InitializeAsync(navigationData),
                    NavigationService.NavigateToAsync<MainMapViewModel>());
                LoggerService.TraceAndDebug($">>>>>>>> End menuViewModel.InitializeAsync and NavigationTo<MainMapViewModel> MainViewModel {DateTime.Now.ToString("HH:mm:ss.fff")}", new LoggerData() { Level = "info", Type = "manual" });

                LoggerService.TraceAndDebug($">>>>>>>> Start base.InitializeAsync MainViewModel {DateTime.Now.ToString("HH:mm:ss.fff")}", new LoggerData() { Level = "info", Type = "manual" });
                // Base implementation completes immediately, so this only keeps the call chain
                // uniform.
                await base.InitializeAsync(null);
                LoggerService.TraceAndDebug($">>>>>>>> End base.InitializeAsync MainViewModel {DateTime.Now.ToString("HH:mm:ss.fff")}", new LoggerData() { Level = "info", Type = "manual" });
            }
            catch (HttpRequestException ex)
            {
                // Network failures show the exception message, are reported, and still fall back
                // to the map.
                Console.WriteLine(ex);
                await DialogService.ShowAlertAsync(ex.Message, "¡Ups!", "OK");
                await LoggerService.SendReport(ex, new[] { "MainView" });
                await NavigationService.NavigateToAsync<MainMapViewModel>();
            }
            catch (ServiceAuthenticationException)
            {
                // Every authentication exit path (no location on Android, no token, inactive
                // session) ends here: stored settings are cleared before the home screen is
                // opened.
                AppSettings.Clear();
                LoggerService.TraceAndDebug($">>>>>>>> Ocurrió ServiceAuthenticationException MainViewModel {DateTime.Now.ToString("HH:mm:ss.fff")}");
                await NavigationService.NavigateToAsync(typeof(HomeViewModel));
            }
            catch (Exception ex)
            {
                // Unexpected errors are reported without any dialog and the map is opened anyway.
                Console.WriteLine(ex);
                await LoggerService.SendReport(ex, new[] { "MainView" });
                await NavigationService.NavigateToAsync<MainMapViewModel>();
            }

            // Runs after every catch as well as after success, since none of the handlers
            // rethrows.
            LoggerService.TraceAndDebug($">>>>>>>> Finish InitializeAsync MainViewModel {DateTime.Now.ToString("HH:mm:ss.fff")}", new LoggerData() { Level = "info", Type = "manual" });
        }
    }
}
