/*
 * Drives the main map screen of a scooter app. It loads the user's status, the stations and the
 * service-area polygon, finds nearby scooters around a map center, and switches between the bottom
 * views for a selected scooter, station, booking, ride or arrival. InitializeAsync and the refresh
 * command fetch the status, then call UpdateStationsAndPolygonsAsync to merge cached and API
 * stations, then call UpdateStatus to search, resume a booking or resume a ride.
 * TaskNotifier.IsRunning is a shared busy flag that most commands check and set, so refresh,
 * camera-idle searches, bookings and pin taps don't overlap. The CustomMap_ pin helpers ignore
 * calls made off the main thread, so callers wrap them in MainThread.BeginInvokeOnMainThread,
 * while camera moves and routes go out as MessagingCenter messages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Essentials;
using Zalraria.Extensions;
using Zalraria.Helpers;
using Zalraria.Helpers.Signup;
using Zalraria.Models;
using Zalraria.Models.Mapbox;
using Zalraria.Models.Signup;
using Zalraria.Services;
using Zalraria.Services.Authentication;
using Zalraria.Services.Ride;
using Zalraria.Services.Request.Exceptions;
using Zalraria.Services.GoogleMaps;
using Zalraria.Services.Location;
using Zalraria.Services.Logger;
using Zalraria.Services.Ecometrics;
using Zalraria.Services.Popup;
using Zalraria.Services.Firebase;
using Zalraria.Services.Models;
using Zalraria.Services.Notification;
using Zalraria.Services.Profile;
using Zalraria.ViewModels.Base;
using Zalraria.Services.Mapbox;
using Zalraria.Services.MapFeatures;
using Akavache;
using System.Threading;

namespace Zalraria.ViewModels
{
    /// <summary>
    /// Implements the appearing and disappearing hooks so that location and connectivity listening
    /// runs only while the map view is on screen. Booking and ride screens are handed to
    /// BookingViewModel and RideViewModel, resolved through Locator, which receive _globalStatus.
    /// </summary>
    public class MainMapViewModel : BaseViewModel, IHandleViewAppearing, IHandleViewDisappearing
    {
        /// <summary>
        /// Service references are set once in the constructor and never reassigned afterwards.
        /// </summary>
        ILocationService _locationService;
        IMapboxService _mapboxService;
        IGoogleMapsService _googleMapsService;
        IMapFeaturesService _mapFeaturesService;
        IProfileService _profileService;
        IRideService _rideService;
        IEcometricsService _ecometricsService;
        IPopupService _popupService;
        IFirebaseService _firebaseService;
        IEventPushNotificationService _eventPushNotificationService;
        IRewardsService _rewardsService;

        // Location where the user is located, or simulated location for free scooters searching
        ILocation _mapCenterToExplore;

        // Toggle to enable existing scooters search near the central location
        bool _nearestScootersSearchEnabled;

        // Single feature for our integrated views, from pins (available scooters)
        // or fixed stations (available scooters to reserve/book)
        MapFeature _scooterRecommended;
        /// <summary>
        /// Feature whose info window is currently open. UpdateMapForMapFeature moves the camera
        /// only while this is null, and map taps dispose the selection only while it is set.
        /// Cleared by disposal and by booking or ride start.
        /// </summary>
        MapFeature _currentFeatureSelected;

        // Remains true on GetScootersCommand (stations)
        bool _preventSelectedMapFeatureDisposal;

        /// <summary>
        /// Current status snapshot, changed only through AssignGlobalStatus so that Status,
        /// AppSettings.Sex and PreviousStatus stay in step. Many members read it without a null
        /// check, which is why InitializeAsync assigns a Guest status before anything else.
        /// </summary>
        UserStatus _globalStatus { get; set; }

        /// <summary>
        /// Stations and polygons, cached in Akavache under "stations_list". Station entries are
        /// updated in place when fresh counts arrive, and the list is then written back to the
        /// cache.
        /// </summary>
        public IEnumerable<MapFeature> MapFeatures { get; private set; }
        /// <summary>
        /// Result of the last nearest-features query around _mapCenterToExplore.
        /// ShowOnMapAllScootersFound takes the distance of its last element as the zoom radius, and
        /// GetMapFeature searches it when a scooter pin is tapped.
        /// </summary>
        public IList<MapFeature> NearestMapFeatures { get; private set; }

        // Parking docks near scooter booked or on ride
        IEnumerable<Feature> _parkingDocks { get; set; }

        /// <summary>
        /// Only stores the injected services; no loading happens until InitializeAsync runs.
        /// </summary>
        public MainMapViewModel(
            ILocationService locationService,
            IMapboxService mapboxService,
            IGoogleMapsService googleMapsService,
            IMapFeaturesService mapFeaturesService,
            IRideService rideService,
            IProfileService profileService,
            IEcometricsService ecometricsService,
            IPopupService popupService,
            IFirebaseService firebaseService,
            IEventPushNotificationService eventPushNotificationService,
            IRewardsService rewardsService)
        {
            _locationService = locationService;
            _mapboxService = mapboxService;
            _googleMapsService = googleMapsService;
            _mapFeaturesService = mapFeaturesService;
            _profileService = profileService;
            _rideService = rideService;
            _ecometricsService = ecometricsService;
            _popupService = popupService;
            _firebaseService = firebaseService;
            _eventPushNotificationService = eventPushNotificationService;
            _rewardsService = rewardsService;
        }

        AvailableStatus _status;
        /// <summary>
        /// Bindable copy of _globalStatus.status; AssignGlobalStatus writes it whenever the status
        /// changes.
        /// </summary>
        public AvailableStatus Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }

        string _scooterType = string.Empty;

        public string ScooterType
        {
            get { return _scooterType; }
            set { SetProperty(ref _scooterType, value); }
        }

        /// <summary>
        /// Re-entry guard for SendTechnicalFeedbackAsync, so only one report is in flight at a
        /// time.
        /// </summary>
        public bool IsBusySendingTechnicalFeedback
        {
            get { return _isBusySendingTechnicalFeedback; }
            set { SetProperty(ref _isBusySendingTechnicalFeedback, value); }
        }

        /// <summary>
        /// Set by ManageTechnicalFeedbackVisibility from the signed-in email on each
        /// InitializeAsync.
        /// </summary>
        public bool TechnicalFeedbackEnabled
        {
            get { return _technicalFeedbackEnabled; }
            set { SetProperty(ref _technicalFeedbackEnabled, value); }
        }

        bool _isBusySendingTechnicalFeedback;
        bool _technicalFeedbackEnabled;

        public string LoggerServiceText
        {
            get { return _loggerServiceText; }
            set { SetProperty(ref _loggerServiceText, value); }
        }

        string _loggerServiceText;

        /// <summary>
        /// Besides raising its own change, the setter copies the value into InActivity, so the
        /// explore popup marks the screen as active while it opens.
        /// </summary>
        public bool IsBusyExplore
        {
            get { return _isBusyExplore; }
            set
            {
                SetProperty(ref _isBusyExplore, value);
                InActivity = value;
            }
        }

        bool _isBusyExplore;
        bool _scooterBarSelected;
        public bool ScooterBarSelected
        {
            get { return _scooterBarSelected; }
            set { SetProperty(ref _scooterBarSelected, value); }
        }

        /// <summary>
        /// True while the booked, ride or at-destination view is shown. In that state
        /// FindMapFeaturesAroundMapCenterAsync returns early and pin taps only open info windows.
        /// Each view setter that turns a view on rewrites this flag, and UpdateCurrentRideView with
        /// None clears it.
        /// </summary>
        public bool _currentMapViewIsFixed = false;

        bool _showScooterSelectedView;
        /// <summary>
        /// The Show*View properties act as a group: turning one on turns the others off. The side
        /// effects run only when SetProperty reports a real change to true, so setting false, or
        /// setting true twice, changes only the field.
        /// </summary>
        public bool ShowScooterSelectedView
        {
            get { return _showScooterSelectedView; }
            set
            {
                if (SetProperty(ref _showScooterSelectedView, value) && value)
                {
                    _currentMapViewIsFixed = false;

                    ShowStationSelectedView = false;
                    ShowScooterBookedView = false;
                    ShowScooterOnRideView = false;
                    ShowScooterAtDestinationView = false;

                    ScooterBarSelected = false;
                    ShowSyraRioChatView = false;
                }
            }
        }

        bool _showScooterParkedView;
        public bool ShowScooterParkedView
        {
            get { return _showScooterParkedView; }
            set
            {
                SetProperty(ref _showScooterParkedView, value);
                // This forwards to ShowScooterSelectedView even when the value is unchanged, so
                // the parked view always shows or hides together with the scooter-selected view.
                ShowScooterSelectedView = value;
            }
        }

        bool _showStationSelectedView;
        public bool ShowStationSelectedView
        {
            get { return _showStationSelectedView; }
            set
            {
                if (SetProperty(ref _showStationSelectedView, value) && value)
                {
                    _currentMapViewIsFixed = false;

                    ShowScooterSelectedView = false;
                    // Clearing the parked view also runs its setter, which sets
                    // ShowScooterSelectedView false again through the forward above.
                    ShowScooterParkedView = false;
                    ShowScooterBookedView = false;
                    ShowScooterOnRideView = false;
                    ShowScooterAtDestinationView = false;

                    ScooterBarSelected = false;
                    ShowSyraRioChatView = false;
                }
            }
        }

        bool _showScooterBookedView;
        public bool ShowScooterBookedView
        {
            get { return _showScooterBookedView; }
            set
            {
                if (SetProperty(ref _showScooterBookedView, value) && value)
                {
                    // Booked, ride and at-destination views lock the map on the current scooter,
                    // so panning and pin taps don't replace the selection.
                    _currentMapViewIsFixed = true;

                    ShowScooterSelectedView = false;
                    ShowStationSelectedView = false;
                    ShowScooterOnRideView = false;
                    ShowScooterAtDestinationView = false;

                    ScooterBarSelected = false;
                    ShowSyraRioChatView = false;
                }
            }
        }

        bool _showScooterOnRideView;
        public bool ShowScooterOnRideView
        {
            get { return _showScooterOnRideView; }
            set
            {
                if (SetProperty(ref _showScooterOnRideView, value) && value)
                {
                    _currentMapViewIsFixed = true;

                    ShowScooterSelectedView = false;
                    ShowStationSelectedView = false;
                    ShowScooterBookedView = false;
                    ShowScooterAtDestinationView = false;

                    ScooterBarSelected = false;
                    ShowSyraRioChatView = false;
                }
            }
        }

        bool _showScooterAtDestinationView;
        public bool ShowScooterAtDestinationView
        {
            get { return _showScooterAtDestinationView; }
            set
            {
                // Turning this on clears the selected, station and booked views but leaves
                // ShowScooterOnRideView as it is.
                if (SetProperty(ref _showScooterAtDestinationView, value) && value)
                {
                    _currentMapViewIsFixed = true;

                    ShowScooterSelectedView = false;
                    ShowStationSelectedView = false;
                    ShowScooterBookedView = false;

                    ScooterBarSelected = false;
                    ShowSyraRioChatView = false;
                }
            }
        }

        bool _showSyraRioChatView;
        public bool ShowSyraRioChatView
        {
            get { return _showSyraRioChatView; }
            set { SetProperty(ref _showSyraRioChatView, value); }
        }

        /// <summary>
        /// Pins bound to the map. Code here finds pins by Label and casts each pin's Tag to
        /// MapFeatureType to tell stations from scooters.
        /// </summary>
        public ObservableCollection<Pin> Pins { get; set; }

        Pin _pinSelected;
        public Pin PinSelected
        {
            get { return _pinSelected; }
            set { SetProperty(ref _pinSelected, value); }
        }

        ObservableCollection<MapFeature> _ParkedScooters;
        /// <summary>
        /// Scooters docked at FromStation. GetScootersForStationAsync compares the first item's
        /// ParentFeatureId with FromStation's Id to skip a reload, and only refresh disposal sets
        /// it to null.
        /// </summary>
        public ObservableCollection<MapFeature> ParkedScooters
        {
            get { return _ParkedScooters; }
            set { SetProperty(ref _ParkedScooters, value); }
        }

        MapFeature _fromStation;
        /// <summary>
        /// Station whose view is open, or the parent station of a tapped parked scooter.
        /// StartRideAsync uses it after a booked ride starts to redraw that station's pin.
        /// </summary>
        public MapFeature FromStation
        {
            get { return _fromStation; }
            set { SetProperty(ref _fromStation, value); }
        }

        MapFeature _scooterSelected;
        /// <summary>
        /// Scooter being viewed, booked or ridden. Booking, ride start, distance text, parking
        /// docks and pin lookup during a booking or ride all read it.
        /// </summary>
        public MapFeature ScooterSelected
        {
            get { return _scooterSelected; }
            set { SetProperty(ref _scooterSelected, value); }
        }

        string _addressForMapFeatureSelected;
        public string AddressForMapFeatureSelected
        {
            get { return _addressForMapFeatureSelected; }
            set { SetProperty(ref _addressForMapFeatureSelected, value); }
        }

        string _distanceToMapFeature;
        public string DistanceToMapFeature
        {
            get { return _distanceToMapFeature; }
            set { SetProperty(ref _distanceToMapFeature, value); }
        }

        bool _scooterRecommendedSelected;
        /// <summary>
        /// True when the current selection is the recommended scooter itself or, for stations, the
        /// recommended scooter's parent station.
        /// </summary>
        public bool ScooterRecommendedSelected
        {
            get { return _scooterRecommendedSelected; }
            set { SetProperty(ref _scooterRecommendedSelected, value); }
        }

        /// <summary>
        /// Backing fields for commands that are created on first access and then reused. The other
        /// commands below build a new instance on every get.
        /// </summary>
        protected ICommand _RefreshCommand;
        protected ICommand _showExplorePopupCommand;
        protected ICommand _findMyScooterCommand;
        protected ICommand _BookScooterCommand;
        protected ICommand _CameraIdledCommand;
        ICommand _statusBarCommand;

        /// <summary>
        /// Backing field for ButtonHowToUseVisibility, which InitializeAsync hides first and shows
        /// again for new users.
        /// </summary>
        bool _buttonHowToUseVisibility;
        /// <summary>
        /// Guard against opening the walkthrough twice while navigation is still running.
        /// </summary>
        bool _isLoadingVideosList;


        #region Handle Messages
        /// <summary>
        /// Runs when the screen is navigated to, and again from OnViewAppearingAsync after a
        /// notification opened another view. navigationData may carry a UserStatus from another
        /// screen. If it does, that status is used as is; if not, this is a cold start and the
        /// status is fetched from the API. The busy flags are held for the whole load and released
        /// in finally, and authentication and HTTP failures are handled separately from other
        /// errors.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            ButtonHowToUseVisibility = false;

            ManageTechnicalFeedbackVisibility();

            LoggerService.TraceAndDebug($"++++++++ Start Initialize MainMapViewModel {DateTime.Now.ToString("HH:mm:ss.fff")}");
            // A Guest status is assigned before anything else, because AssignGlobalStatus and
            // later code dereference _globalStatus.
            AssignGlobalStatus(new UserStatus { status = AvailableStatus.Guest });
            StatusBarVisibility = false;
            DotLocationEnabled = true;
            // Clears any selection that is still on screen from an earlier visit before the status
            // can change.
            await DisposeSelectedMapFeatureAsync();

            var userStatusData = navigationData as UserStatus;

            if (userStatusData == null)
            {
                // On a cold start, a ride left open in the previous session leaves stale ride
                // notifications, which are cleared here.
                var hasPreviousStatus = Enum.TryParse(AppSettings.PreviousStatus, out AvailableStatus previousStatus);

                if (hasPreviousStatus && previousStatus == AvailableStatus.Riding)
                {
                    NotificationService.ClearNotifications();
                }
            }
            else
            {
                AssignGlobalStatus(userStatusData);
                // Forgets the explored center so the next search starts from the device location.
                _mapCenterToExplore = null;
            }

            var notificationData = NotificationService.GetNotificationData();

            if (notificationData != null)
            {
                // A linked-view notification opens its own screen and ends initialization here.
                // ViewFromNotification makes OnViewAppearingAsync run InitializeAsync again when
                // the map reappears.
                if (notificationData.Type == NotificationData.NotificationType.NotificationLinkedView)
                {
                    var linkedNotification = new LinkedNotification();
                    linkedNotification.CallActionType(notificationData);

                    AppSettings.ViewFromNotification = true;
                    return;
                }

                // Other notification types are stored back so the authenticated branch below can
                // read them again and act on them.
                NotificationService.SaveNotificationData(notificationData);
            }

            // Being signed in is judged only by a non-empty access token.
            var isAuthenticated = !string.IsNullOrEmpty(AppSettings.AccessToken);
            List<EventPushNotificationModel> pending = null;

            try
            {
                Title = "Actualizando...";

                InActivity = true;
                IsBusy = true;
                TaskNotifier.IsRunning = true;

                if (isAuthenticated)
                {
                    // The status is fetched only on a cold start; a status passed in
                    // navigationData is trusted as is. User settings are loaded once, until
                    // AppSettings marks them as configured.
                    if (userStatusData == null)
                    {
                        if (!AppSettings.UserSettingsConfigured)
                        {
                            LoggerService.TraceAndDebug($"++++++++ Start GetUserSettings MainMapViewModel {DateTime.Now.ToString("HH:mm:ss.fff")}");
                            await _profileService.GetUserSettings();
                            LoggerService.TraceAndDebug($"++++++++ End GetUserSettings MainMapViewModel {DateTime.Now.ToString("HH:mm:ss.fff")}");
                        }

                        LoggerService.TraceAndDebug($"++++++++ Start GetStatus MainMapViewModel {DateTime.Now.ToString("HH:mm:ss.fff")}");
                        var userStatus = await _profileService.GetStatus();
                        LoggerService.TraceAndDebug($"++++++++ End GetStatus MainMapViewModel {DateTime.Now.ToString("HH:mm:ss.fff")}");

                        AssignGlobalStatus(userStatus);
                        // Stored for every fetched status, so the next cold start can tell whether
                        // a ride was left open.
                        AppSettings.PreviousStatus = _globalStatus.status.ToString();
                    }

                    // Fire-and-forget: token registration retries on its own and must not delay
                    // the map.
                    _ = Task.Run(() => SendFirebaseRegistrationToken()).ConfigureAwait(false);
                }

                if (isAuthenticated)
                {
                    if (userStatusData == null)
                    {
                        // Device info and the AppStart location event are sent in the background.
                        // A failure there is logged and does not affect initialization.
                        _ = Task.Run(async () =>
                        {
                            await SendUpdateDeviceInfo();

                            try
                            {
                                var mapLocation = await _locationService.GetCurrentLocation();

                                var services = new List<EcometricsEvent>
                                {
                                    new EcometricsEvent { Name = EcometricsEventName.AppStart, Location = mapLocation }
                                };

                                await _ecometricsService.TrackLocationEvents(services);
                            }
                            catch (Exception ex)
                            {
                                System.Console.WriteLine(ex);
                                await LoggerService.SendReport(ex, "TrackLocationEvents");
                            }
                        }).ConfigureAwait(false);
                    }

                    notificationData = NotificationService.GetNotificationData();

                    if (notificationData != null)
                    {
                        var linkedNotification = new LinkedNotification();
                        linkedNotification.CallActionType(notificationData);
                    }
                    else if (AppSettings.ShouldTrackPushNotificationsFeature)
                    {
                        // Push-notification events queued earlier under "event_list"; a cache miss
                        // yields an empty list. The queue is emptied only after SendEvents
                        // succeeds, so failed events are kept for the next start.
                        pending = await BlobCache.LocalMachine.GetObject<List<EventPushNotificationModel>>("event_list").Catch(Observable.Return(new List<EventPushNotificationModel>()));

                        if (pending != null && pending.Any())
                        {
                            try
                            {
                                await _eventPushNotificationService.SendEvents(pending);
                                await BlobCache.LocalMachine.InsertObject("event_list", new List<EventPushNotificationModel>());
                            }
                            catch (Exception ex)
                            {
                                await LoggerService.SendReport(ex, "TrackNotificationsEvents");
                            }
                        }
                    }

                    // The app tour is shown once, only to users who have finished signup; the
                    // Command callback marks it as completed.
                    if (!AppSettings.FirstTourCompleted && SignupHelper.IsSignupFinished())
                    {
                        await _popupService.DisplayTourApp(null, new Command(SaveTourCompleted));
                    }
                }

                // && binds tighter than ||, so the button shows for signed-out users and for users
                // with a RideCount from 0 to 2. For example, 2 rides shows it, 3 hides it, and -1
                // with a token hides it.
                if (!isAuthenticated || _globalStatus.RideCount > -1 && _globalStatus.RideCount < 3)
                {
                    ButtonHowToUseVisibility = true;
                }

                LoggerService.TraceAndDebug($"++++++++ Start UpdateStationsAndPolygonsAsync MainMapViewModel {DateTime.Now.ToString("HH:mm:ss.fff")}");
                // Stations are drawn before the status is handled, so a resumed booking or ride
                // finds FromStation candidates in MapFeatures.
                await UpdateStationsAndPolygonsAsync(refresh: true);
                LoggerService.TraceAndDebug($"++++++++ End UpdateStationsAndPolygonsAsync MainMapViewModel {DateTime.Now.ToString("HH:mm:ss.fff")}");

                LoggerService.TraceAndDebug($"++++++++ Start UpdateStatus MainMapViewModel {DateTime.Now.ToString("HH:mm:ss.fff")}");
                // A cold start goes through FindMyScooterAsync, which also selects the recommended
                // scooter. A status passed from another screen only searches and shows the area.
                await UpdateStatus(coldStart: userStatusData == null);
                LoggerService.TraceAndDebug($"++++++++ End UpdateStatus MainMapViewModel {DateTime.Now.ToString("HH:mm:ss.fff")}");

                LoggerService.TraceAndDebug($"++++++++ Finish Initialize MainMapViewModel {DateTime.Now.ToString("HH:mm:ss.fff")}");
            }
            catch (ServiceAuthenticationException authEx)
            {
                System.Console.WriteLine(authEx);
                await DisposeSelectedMapFeatureAsync();
                AppSettings.Clear();

                await NavigationService.NavigateToAsync<HomeViewModel>();
            }
            catch (HttpRequestException httpEx)
            {
                System.Console.WriteLine(httpEx);

                await LoggerService.SendReport(httpEx, "api-zalraria");

                // Timeout error messages do not provide the suficient info about the issue,
                // so we just change the message for a better user experience.
                var httpExMsg = httpEx.Message.ToLower() == "an error occurred while sending the request"
                    ? "No pudimos completar esa petición."
                    : httpEx.Message;

                await DialogService.ShowAlertAsync(httpExMsg, "¡Ups!", "OK");
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
                DialogService.ShowToast("Da tap en \"Actualizar\" para cargar toda la info del mapa.", 2500);

                await LoggerService.SendReport(ex, "MMVM.Initialize");
                Title = string.Empty;
            }
            finally
            {
                InActivity = false;
                IsBusy = false;
                TaskNotifier.IsRunning = false;
            }
        }

        public void AssignGlobalStatus(AvailableStatus status, string message = null, object data = null)
        {
            // The profile and ride count are carried over from the current status, so _globalStatus
            // must already be set. data is stored only as a Booking or a Ride; other types are ignored.
            var userStatus = new UserStatus { status = status, Message = message, UserProfile = _globalStatus.UserProfile, RideCount = _globalStatus.RideCount };

            if (data != null)
            {
                if (data is Booking)
                {
                    userStatus.Booking = data as Booking;
                }
                if (data is Ride)
                {
                    userStatus.Ride = data as Ride;
                }
            }

            AssignGlobalStatus(userStatus);
        }

        /// <summary>
        /// Single point where the status changes. It mirrors the status into Status, defaults
        /// AppSettings.Sex to "M" when the profile or its Sex is null, and saves Booking and Riding
        /// as PreviousStatus. Other statuses do not overwrite PreviousStatus here.
        /// </summary>
        public void AssignGlobalStatus(UserStatus userStatus)
        {
            _globalStatus = userStatus;
            Status = _globalStatus.status;
            AppSettings.Sex = _globalStatus.UserProfile?.Sex == null ? "M" : _globalStatus.UserProfile.Sex;

            if (_globalStatus.status == AvailableStatus.Booking || _globalStatus.status == AvailableStatus.Riding)
            {
                AppSettings.PreviousStatus = _globalStatus.status.ToString();
            }
        }

        /// <summary>
        /// Returns the same instance that is held internally, so a caller that changes it also
        /// changes this view model's state.
        /// </summary>
        public UserStatus GetUserStatus()
        {
            return _globalStatus;
        }

        /// <summary>
        /// Enables the feedback button when the signed-in email is found with String.Contains
        /// inside the comma-separated list. An empty or missing email disables it.
        /// </summary>
        void ManageTechnicalFeedbackVisibility()
        {
            var emailsZalraria = "tester+app@company.example,tester+ios@company.example,tester@company.example,qa.user@mail.example,support@company.example,ops@company.example";
            TechnicalFeedbackEnabled = !string.IsNullOrEmpty(AppSettings.Email) && emailsZalraria.Contains(AppSettings.Email);
        }

        /// <summary>
        /// Location listening starts only when geolocation is available; otherwise the call does
        /// nothing.
        /// </summary>
        async Task OnStartLocationUpdates()
        {
            var isEnabled = await _locationService.IsGeolocationAvailableAsync();

            if (!isEnabled)
            {
                return;
            }

            await _locationService.StartListeningForLocationUpdates();
        }

        async Task OnStopLocationUpdates()
        {
            var isEnabled = await _locationService.IsGeolocationAvailableAsync();

            if (!isEnabled)
            {
                return;
            }

            // Clears any callback assigned to ActionOnStartListening before listening stops.
            _locationService.ActionOnStartListening = null;
            await _locationService.StopListeningForLocationUpdates();
        }

        /// <summary>
        /// The callback keeps IsConnected current and shows the red status bar while offline. When
        /// the connection comes back, the bar hides but keeps its text.
        /// </summary>
        async Task OnStartConnectivityUpdates()
        {
            await ConnectivityService.StartConnectivityUpdates(isConnected =>
            {
                IsConnected = isConnected;
                UpdateStatusBar($"Sin conexión a Internet.", "error", !IsConnected);
            });
        }

        async Task OnStopConnectivityUpdates()
        {
            await ConnectivityService.StopConnectivityUpdates();
        }

        /// <summary>
        /// Dispatches on the current status. Ready and Guest search for features: a cold start also
        /// picks the recommended scooter, while other calls only redraw the area. Booking and
        /// Riding resume the existing booking or ride. Suspended does nothing. Errors are reported
        /// and not rethrown, so callers continue after a failure.
        /// </summary>
        public async Task UpdateStatus(bool coldStart = false)
        {
            UpdateStatusBarBasedOnSignupProgress();

            try
            {
                switch (_globalStatus.status)
                {
                    case AvailableStatus.Ready:
                    case AvailableStatus.Guest:
                        {
                            LoggerService.Trace("Ready", new LoggerData { Level = "info", Type = "manual" });
                            Title = "Elige tu scooter";

                            if (coldStart)
                            {
                                await FindMyScooterAsync();
                            }
                            else
                            {
                                await FindMapFeaturesAroundMapCenterAsync();
                                ShowOnMapAllScootersFound();
                            }
                            break;
                        }
                    case AvailableStatus.Booking:
                        {
                            LoggerService.Trace("Booking", new LoggerData { Level = "info", Type = "manual" });
                            await BookScooterAsync(true);
                            break;
                        }
                    case AvailableStatus.Riding:
                        {
                            LoggerService.Trace("OnRide", new LoggerData { Level = "info", Type = "manual" });
                            await StartRideAsync(true);
                            break;
                        }
                    case AvailableStatus.Suspended:
                        break;
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
                await LoggerService.SendReport(ex, nameof(UpdateStatus));
            }
        }
        #endregion


        #region Technical Feedback
        public ICommand SendTechnicalFeedbackCommand
        {
            get
            {
                // A new Command is built on every get; the busy flag below guards against repeated
                // sends.
                return new Command(async () => await SendTechnicalFeedbackAsync());
            }
        }

        /// <summary>
        /// Sends a logger report built around a placeholder exception. The busy flag drops taps
        /// made while a report is in progress and is cleared in finally.
        /// </summary>
        async Task SendTechnicalFeedbackAsync()
        {
            if (IsBusySendingTechnicalFeedback)
            {
                return;
            }
            try
            {
                IsBusySendingTechnicalFeedback = true;

                await LoggerService.SendReport(new Exception("TechnicalFeedbackException"), null);
            }
            catch (Exception)
            {
                System.Console.WriteLine("Wait, what?");
            }
            finally
            {
                IsBusySendingTechnicalFeedback = false;
            }
        }
        #endregion


        #region Commands
        /// <summary> Command to Refreshing event. Reloads data, resets UI and redraws markers.</summary>
        public ICommand RefreshCommand => _RefreshCommand ?? (_RefreshCommand = new Command(async () => await ExecuteRefreshCommand()));

        /// <summary>
        /// Refreshes everything from the API: settings, status, stations and the status-specific
        /// view. It is ignored while the chat view is open or while another task holds
        /// TaskNotifier.IsRunning. The three busy flags are released in finally, even on the early
        /// return when CanExecuteRide fails.
        /// </summary>
        async Task ExecuteRefreshCommand()
        {
            if (ShowSyraRioChatView)
            {
                return;
            }

            if (TaskNotifier.IsRunning)
            {
                return;
            }

            TaskNotifier.IsRunning = true;
            IsBusy = true;
            InActivity = true;

            try
            {
                var canExecuteRide = await CanExecuteRide();

                if (!canExecuteRide)
                {
                    return;
                }

                LoggerService.Trace("Refresh status", new LoggerData { Level = "debug", Type = "navigation" });
                Title = "Actualizando...";

                // Keeps the status from before the refresh, because resources are released for the
                // old state, not the new one.
                var previousStatus = _globalStatus;

                // If the user is Guest and doesn't have an account, the model returns the same global status
                if (_globalStatus.status != AvailableStatus.Guest || !string.IsNullOrEmpty(AppSettings.AccessToken))
                {
                    LoggerService.TraceAndDebug($"++++++++ Start GetAppSettings RefreshCommand {DateTime.Now.ToString("HH:mm:ss.fff")}");
                    await Locator.Instance.Resolve<IAuthenticationService>().GetAppSettings();
                    LoggerService.TraceAndDebug($"++++++++ End GetAppSettings RefreshCommand {DateTime.Now.ToString("HH:mm:ss.fff")}");

                    LoggerService.TraceAndDebug($"++++++++ Start GetUserSettings RefreshCommand {DateTime.Now.ToString("HH:mm:ss.fff")}");
                    await _profileService.GetUserSettings();
                    LoggerService.TraceAndDebug($"++++++++ End GetUserSettings RefreshCommand {DateTime.Now.ToString("HH:mm:ss.fff")}");

                    LoggerService.TraceAndDebug($"++++++++ Start GetStatus RefreshCommand {DateTime.Now.ToString("HH:mm:ss.fff")}");
                    var userStatus = await _profileService.GetStatus();
                    LoggerService.TraceAndDebug($"++++++++ End GetStatus RefreshCommand {DateTime.Now.ToString("HH:mm:ss.fff")}");

                    AssignGlobalStatus(userStatus);
                }

                // A booking or ride that was on screen has its timers and resources released
                // before the map is rebuilt, and the new status then resumes them fresh.
                if (previousStatus.status == AvailableStatus.Booking)
                {
                    Locator.Instance.Resolve<BookingViewModel>().ResetBookingResources(restarting: true);
                }
                else if (previousStatus.status == AvailableStatus.Riding)
                {
                    Locator.Instance.Resolve<RideViewModel>().ReleaseRideTimer();
                }

                // Passing fromRefreshCommand also drops ParkedScooters, so the station list is
                // reloaded instead of reused.
                await DisposeSelectedMapFeatureAsync(fromRefreshCommand: true);

                var location = await _locationService.GetCurrentLocation(true);

                // A missing location only shows a warning; the refresh continues and the search
                // falls back to the stored or default center.
                if (location == null)
                {
                    DialogService.ShowToast("Revisa que tengas activados los Servicios de Ubicación.", 2500);
                }

                await UpdateStationsAndPolygonsAsync(refresh: true);
                await UpdateStatus();
            }
            catch (ServiceAuthenticationException authEx)
            {
                System.Console.WriteLine(authEx);
                await DisposeSelectedMapFeatureAsync();
                AppSettings.Clear();

                await NavigationService.NavigateToAsync<HomeViewModel>();
            }
            catch (HttpRequestException httpEx)
            {
                // The title still reads "Actualizando..." at this point, so it is put back before
                // the alert.
                Title = "Elige tu scooter";
                await LoggerService.SendReport(httpEx, "api-zalraria");
                await DialogService.ShowAlertAsync(httpEx.Message, "¡Ups!", "OK");
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
                Title = "Elige tu scooter";
                await DialogService.ShowAlertAsync("No pudimos completar esa petición.", "¡Ups!", "OK");

                await LoggerService.SendReport(ex, nameof(RefreshCommand));
            }
            finally
            {
                InActivity = false;
                IsBusy = false;
                TaskNotifier.IsRunning = false;
            }
        }

        public ICommand ShowExplorePopupCommand => _showExplorePopupCommand ?? (_showExplorePopupCommand = new Command(async () => await ExecuteShowExplorePopupAsync()));

        /// <summary>
        /// IsBusyExplore drops repeat taps while the explore popup is opening, and its setter
        /// mirrors the value into InActivity.
        /// </summary>
        async Task ExecuteShowExplorePopupAsync()
        {
            if (IsBusyExplore)
            {
                return;
            }

            try
            {
                IsBusyExplore = true;
                await _popupService.DisplayExplore();
                IsBusyExplore = false;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
                await LoggerService.SendReport(ex, "DisplayExplore");
            }
        }

        public ICommand FindMyScooterCommand => _findMyScooterCommand ?? (_findMyScooterCommand = new Command(async () => await ExecuteFindMyScooterAsync()));

        /// <summary>
        /// Public entry point with the busy guards. Exceptions from FindMyScooterAsync are
        /// swallowed, and the flags are released in finally.
        /// </summary>
        public async Task ExecuteFindMyScooterAsync()
        {
            if (TaskNotifier.IsRunning)
            {
                return;
            }

            LoggerService.Trace("Find my scooter", new LoggerData { Level = "debug", Type = "navigation" });
            TaskNotifier.IsRunning = true;
            IsBusy = true;

            try
            {
                await FindMyScooterAsync();
            }
            catch (Exception)
            {
            }
            finally
            {
                TaskNotifier.IsRunning = false;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Brings the camera back to what matters for the current status. Ready and Guest clear the
        /// selection, search around the device location and select the recommended scooter;
        /// BuildUIForMapFeatureSelectedAsync returns at once when none was found. Booking refreshes
        /// the booked scooter's info window and distance, then fits both the user and the scooter
        /// on screen. Riding hands off to RideViewModel.
        /// </summary>
        public async Task FindMyScooterAsync()
        {
            switch (_globalStatus.status)
            {
                case AvailableStatus.Ready:
                case AvailableStatus.Guest:

                    await DisposeSelectedMapFeatureAsync();

                    await FindMapFeaturesAroundMapCenterAsync(recommendedRequested: true);
                    await BuildUIForMapFeatureSelectedAsync(_scooterRecommended);
                    break;

                case AvailableStatus.Booking:
                    {
                        var location = await _locationService.GetCurrentLocation();

                        // Both helpers return early off the main thread, so they are queued on it
                        // here.
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            // Refresh map pin info
                            CustomMap_ShowPinInfoWindow(ScooterSelected);
                            UpdateDistanceToMapFeature(location, ScooterSelected);
                        });

                        // MoveToMidPoint needs both points; with no location or no selected
                        // scooter it does nothing.
                        CustomMap_MoveToMidPoint(location, ScooterSelected?.Geometry.Coordinates[0]);
                        break;
                    }
                case AvailableStatus.Riding:
                    {
                        await Locator.Instance.Resolve<RideViewModel>().UpdateMapOnRide();
                        break;
                    }
            }
        }

        /// <summary>
        /// Grows a square region around the user in steps of 50 (50, 100, … 950). In each step it
        /// returns the closest scooter whose region holds one with a Range of at least 7. Scooters
        /// already checked are removed, so each step only adds newcomers. For example, if step 50
        /// holds ranges 4 and 5, both are dropped; if step 100 holds one with range 9, that scooter
        /// is returned. Otherwise the nearest scooter overall is returned, so the input must not be
        /// empty.
        /// </summary>
        MapFeature GetScooterRecommended(ILocation userPosition, IList<MapFeature> nearestMapFeatures)
        {
            LoggerService.Trace("Get scooter recommended", new LoggerData { Level = "info", Type = "manual" });

            var kilometerExpectedRange = 7;
            var maxDistance = 1000;
            var distanceChunk = 50;

            var nearestRemainingScooters = new List<MapFeature>(nearestMapFeatures);
            var distanceChunkApplied = distanceChunk;

            while (distanceChunkApplied < maxDistance)
            {
                var scootersWithinRange = MapFeatureHelper.GetItemsWithinSquareRegion(nearestRemainingScooters, userPosition, distanceChunkApplied);

                if (scootersWithinRange.Any())
                {
                    // Range and Distance are read with .Value, so every candidate needs both set.
                    var hasScooterWithExpectedRange = scootersWithinRange.Max(x => x.Properties.Range.Value) >= kilometerExpectedRange;

                    if (hasScooterWithExpectedRange)
                    {
                        return scootersWithinRange.OrderBy(x => x.Properties.Distance.Value).First();
                    }
                }

                foreach (var scooter in scootersWithinRange)
                {
                    nearestRemainingScooters.Remove(scooter);
                }

                distanceChunkApplied += distanceChunk;
            }

            return nearestMapFeatures.OrderBy(x => x.Properties.Distance.Value).First();
        }

        /// <summary>
        /// Queries the nearest features around _mapCenterToExplore, draws their pins and, on
        /// request, marks the first result as recommended. onlyStations is passed straight to the
        /// service. It does nothing while a booked, ride or arrival view locks the map, and errors
        /// end in a toast rather than an exception.
        /// </summary>
        public async Task FindMapFeaturesAroundMapCenterAsync(bool recommendedRequested = false, bool onlyStations = false)
        {
            LoggerService.Trace($"Find nearest: recommended={recommendedRequested}", new LoggerData { Level = "debug", Type = "navigation" });

            // This line is useful to exit from updates while a ride is in progress
            // and the user taps "Refresh" intentionally or accidentally
            if (_currentMapViewIsFixed)
            {
                return;
            }

            InActivity = true;

            try
            {
                // CanExecuteRide is checked first. When it fails, the search ends without changing
                // the pins.
                var canExecuteRide = await CanExecuteRide();

                if (!canExecuteRide)
                {
                    return;
                }

                var isGeolocationAvailable = await _locationService.IsGeolocationAvailableAsync();

                // The warning shows only for explicit recommendation requests; ordinary searches
                // continue quietly on a fallback center.
                if (!isGeolocationAvailable && recommendedRequested)
                {
                    DialogService.ShowToast("Activa los Servicios de Ubicación para encontrar tu scooter más cercano.", 2500);
                }

                var location = await _locationService.GetCurrentLocation();

                if (location != null)
                {
                    // Change position only on push notifications recommendation btn taps
                    if (recommendedRequested || _mapCenterToExplore == null)
                    {
                        _mapCenterToExplore = location;
                    }
                }

                // Default map center when no location is available
                if (_mapCenterToExplore == null)
                {
                    // With no center at all, the helper's default center is used so a query can
                    // still be made.
                    _mapCenterToExplore = MapHelper.GetDefaultMapCenter();
                }

                NearestMapFeatures = await _mapFeaturesService.GetNearest(_mapCenterToExplore.Latitude, _mapCenterToExplore.Longitude, onlyStations);

                // An empty result leaves the existing pins and the previous recommendation in
                // place.
                if (NearestMapFeatures == null || NearestMapFeatures.Count == 0)
                {
                    DialogService.ShowToast("No encontramos scooters cercanos a tu ubicación.", 2500);
                    return;
                }

                MainThread.BeginInvokeOnMainThread(() => CustomMap_UpdatePins_NearestMapFeatures(NearestMapFeatures));

                // Any earlier recommendation is cleared before a new one is picked, so a plain
                // search drops the highlight.
                _scooterRecommended = null;
                ScooterRecommendedSelected = false;

                if (recommendedRequested)
                {
                    // The first item of the result becomes the recommendation. Only a
                    // free-floating scooter gets the special pin, because a station keeps its own
                    // pin and is highlighted through ScooterRecommendedSelected instead.
                    _scooterRecommended = NearestMapFeatures.FirstOrDefault();

                    if (_scooterRecommended != null && _scooterRecommended.Type == MapFeatureType.FreeFloat)
                    {
                        MainThread.BeginInvokeOnMainThread(() => CustomMap_UpdatePins_Single(_scooterRecommended, MapFeaturePinStyle.ScooterRecommended));
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
                await LoggerService.SendReport(ex, "FindScootersAroundMapCenter");
                DialogService.ShowToast("No pudimos cargar los scooters cercanos.", 2500);
            }
            finally
            {
                InActivity = false;
            }
        }

        // 1. Get stations and polygons
        // 2. Clean map and redraw updated stations
        async Task UpdateStationsAndPolygonsAsync(bool refresh = false)
        {
            // The cached list is read first. A miss or read error gives an empty list, which
            // forces a full download below.
            try
            {
                // Cached model (before calls to API)
                MapFeatures = await BlobCache.LocalMachine.GetObject<IEnumerable<MapFeature>>("stations_list").Catch(Observable.Return(new List<MapFeature>()));

                if (MapFeatures == null)
                {
                    MapFeatures = new List<MapFeature>();
                }
            }
            catch (Exception ex)
            {
                MapFeatures = new List<MapFeature>();
                await LoggerService.SendReport(ex, "GetStationsListAkavache");
            }

            try
            {
                IEnumerable<MapFeature> mapObjects = null;

                // With an empty cache the stations timestamp is blanked, so the API returns every
                // station. Otherwise both last-query times ask for changes only. The new timestamp
                // is local time taken after the call returns, in "yyyy-MM-dd HH:mm:ss" form.
                if (!MapFeatures.Any() || refresh)
                {
                    if (!MapFeatures.Any())
                    {
                        AppSettings.StationsDateLastQuery = "";
                    }

                    mapObjects = await _mapFeaturesService.GetStations(AppSettings.StationsDateLastQuery, AppSettings.PolygonsDateLastQuery);

                    var queryTime = DateTime.Now;
                    AppSettings.StationsDateLastQuery = queryTime.ToString("yyyy-MM-dd HH:mm:ss");
                }

                if (mapObjects != null && mapObjects.Any())
                {
                    // A response whose first item has geometry is treated as a full list and
                    // replaces MapFeatures. Otherwise the items are deltas, matched by
                    // Properties.Id.
                    if (mapObjects.First().Geometry != null)
                    {
                        MapFeatures = mapObjects;
                    }
                    else
                    {
                        foreach (var station in mapObjects)
                        {
                            // Unknown ids are appended whole. Known ones take Full, OccupiedDocks,
                            // Open and Geodata from the delta, with null flags becoming false and
                            // a null count becoming 0.
                            var cachedStation = MapFeatures.FirstOrDefault(x => x.Properties.Id == station.Properties.Id);

                            if (cachedStation == null)
                            {
                                MapFeatures = MapFeatures.Append(station).ToList();
                                continue;
                            }

                            cachedStation.Properties.Full = station.Properties.Full.HasValue ? station.Properties.Full.Value : false;
                            cachedStation.Properties.OccupiedDocks = station.Properties.OccupiedDocks.HasValue ? station.Properties.OccupiedDocks.Value : 0;
                            cachedStation.Properties.Open = station.Properties.Open.HasValue ? station.Properties.Open.Value : false;
                            cachedStation.Properties.Geodata = station.Properties.Geodata;
                        }
                    }
                }

                // The cast holds because MapFeatures is assigned List instances in this method or
                // read from the cache.
                MainThread.BeginInvokeOnMainThread(() => CustomMap_UpdatePins_Stations((IList<MapFeature>)MapFeatures));

                var polygonZE = GetServiceAreaPolygon();

                // A service area already present with enough points is drawn at once. Otherwise
                // polygons are loaded in the background from the cache or Mapbox, and the result
                // is drawn when it arrives.
                if (polygonZE != null)
                {
                    // Update UI map
                    MainThread.BeginInvokeOnMainThread(() => MessagingCenter.Send<IEnumerable<MapFeature>>(new List<MapFeature> { polygonZE }, "MapPolygonsLoaded"));
                }
                else
                {
                    // Update polygons from API or Mapbox and update cache
                    _ = Task.Run(async () =>
                    {
                        var polygons = await UpdateFreeFloatPolygonsAsync();
                        MainThread.BeginInvokeOnMainThread(() => MessagingCenter.Send(polygons, "MapPolygonsLoaded"));
                    });
                }
            }
            catch (Exception ex)
            {
                await LoggerService.SendReport(ex, "GetStations");
            }

            try
            {
                // The merged list is written back so the next start can use incremental updates.
                if (MapFeatures == null)
                {
                    DialogService.ShowToast("No pudimos cargar el mapa por completo.", 2500);
                }
                else
                {
                    // https://github.com/reactiveui/Akavache/issues/781
                    await BlobCache.LocalMachine.InsertObject("stations_list", MapFeatures);
                }

            }
            catch (Exception ex)
            {
                await LoggerService.SendReport(ex, "SaveStationsAkavache");
            }
        }

        /// <summary>
        /// Returns the first free-float polygon only when it has at least 3 coordinates, since
        /// fewer cannot enclose an area. Otherwise it returns null.
        /// </summary>
        public MapFeature GetServiceAreaPolygon()
        {
            var freeFloatPolygon = MapFeatures?.FirstOrDefault(x => x.Type == MapFeatureType.FreeFloatPolygon);

            if (freeFloatPolygon == null)
            {
                return null;
            }

            var linesCoordinates = freeFloatPolygon.Geometry.Coordinates;

            if (linesCoordinates.Any() && linesCoordinates.Count >= 3)
            {
                return freeFloatPolygon;
            }

            return null;
        }

        /// <summary>
        /// Resolves the geometry of the unified service-area polygon and its parking docks. The
        /// cached copy is used unless it is missing or older than the API's LastUpdated; otherwise
        /// the Mapbox dataset is downloaded. The returned list holds at most that one polygon.
        /// Errors are logged and return what was gathered so far.
        /// </summary>
        public async Task<IEnumerable<MapFeature>> UpdateFreeFloatPolygonsAsync()
        {
            var freeFloatPolygons = MapFeatures?.Where(x => x.Type == MapFeatureType.FreeFloatPolygon);

            // There is no polygons data yet, so the cached polygons are returned
            if (freeFloatPolygons == null || !freeFloatPolygons.Any())
            {
                // With no polygon entries in MapFeatures, whatever polygons were cached last time
                // are returned unchanged.
                return await BlobCache.LocalMachine.GetObject<IEnumerable<MapFeature>>("polygons").Catch(Observable.Return(new List<MapFeature>()));
            }

            var pendingToAdd = new List<MapFeature>();
            var parkingDocksCached = new List<ParkingDocks>();

            try
            {
                var polygonAPI = freeFloatPolygons.FirstOrDefault(x => x.Properties.Geodata.UnifiedPolygon);

                // There is no API polygon yet, so nothing to update (only scooter types markers rendering)
                if (polygonAPI == null || string.IsNullOrEmpty(polygonAPI.Properties.Geodata.DatasetPublicId))
                {
                    return pendingToAdd;
                }

                // Sets Akavache's global DateTimeKind before the reads, so cached timestamps are
                // read back as UTC.
                BlobCache.ForcedDateTimeKind = DateTimeKind.Utc;
                var cachedFreeFloatPolygons = await BlobCache.LocalMachine.GetObject<IEnumerable<MapFeature>>("polygons").Catch(Observable.Return(new List<MapFeature>()));

                // https://github.com/reactiveui/Akavache/issues/781
                var cachedParkingDocks = await BlobCache.LocalMachine.GetObject<IEnumerable<ParkingDocks>>("parkingDocks").Catch(Observable.Return(new List<ParkingDocks>()));

                bool useCacheChecked = false;

                if (cachedFreeFloatPolygons != null)
                {
                    var cachedPolygon = cachedFreeFloatPolygons.FirstOrDefault(x => x.UniqueId.Equals(polygonAPI.UniqueId));
                    var cachedParkingDock = cachedParkingDocks != null ? cachedParkingDocks.FirstOrDefault(x => x.Polygon.UniqueId.Equals(polygonAPI.UniqueId)) : null;

                    // The cache counts only when both the polygon and its parking docks are stored
                    // under the API polygon's UniqueId.
                    if (cachedFreeFloatPolygons.Any()
                        && cachedPolygon != null
                        && cachedParkingDock != null)
                    {
                        // Sometimes the backend/database updates this field with past dates
                        var isCacheOutdated = Convert.ToDateTime(cachedPolygon.Properties.Geodata.LastUpdated)
                            .CompareTo(polygonAPI.Properties.Geodata.LastUpdated) < 0;

                        if (!isCacheOutdated)
                        {
                            pendingToAdd.Add(cachedPolygon);
                            parkingDocksCached.Add(cachedParkingDock);
                        }

                        useCacheChecked = !isCacheOutdated;
                    }
                }

                if (!useCacheChecked)
                {
                    AppSettings.PolygonsDateLastQuery = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                    // PolygonsDateLastQuery is stamped before the download, so the next station
                    // query passes this time.
                    var mapboxFeaturesResponse = await _mapboxService.GetDatasetFeatures(polygonAPI.Properties.Geodata.DatasetPublicId);

                    if (mapboxFeaturesResponse != null)
                    {
                        var mapboxPolygon = mapboxFeaturesResponse.features?.FirstOrDefault();

                        // The first dataset feature's geometry becomes the polygon outline, and
                        // every feature of the response is stored as its docks. A response with no
                        // features still adds the polygon, without coordinates or docks.
                        if (mapboxPolygon != null)
                        {
                            polygonAPI.Geometry.Coordinates = mapboxPolygon.geometry.coordinates;
                            parkingDocksCached.Add(
                                new ParkingDocks
                                {
                                    Polygon = polygonAPI,
                                    Docks = mapboxFeaturesResponse.features
                                }
                            );
                        }

                        pendingToAdd.Add(polygonAPI);
                    }
                }

                // https://github.com/reactiveui/Akavache/issues/781
                await BlobCache.LocalMachine.InsertObject<IEnumerable<MapFeature>>("polygons", pendingToAdd);

                // https://github.com/reactiveui/Akavache/issues/781
                await BlobCache.LocalMachine.InsertObject<IEnumerable<ParkingDocks>>("parkingDocks", parkingDocksCached);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
                await LoggerService.SendReport(ex, "UpdateFreeFloatPolygons");
            }

            return pendingToAdd;
        }

        /// <summary>
        /// Runs in the background. It reads cached parking docks, removes the dock pins shown
        /// before, and adds the dock pins inside a perimeter around ScooterSelected. Only polygons
        /// whose region overlaps the perimeter are searched, and the pins are added on the main
        /// thread. Any error, including a missing ScooterSelected, is only printed.
        /// </summary>
        public void ShowParkingDocksNearby()
        {
            _ = Task.Run(async () =>
            {
                try
                {
                    // https://github.com/reactiveui/Akavache/issues/781
                    var cachedParkingDocks = await BlobCache.LocalMachine.GetObject<IEnumerable<ParkingDocks>>("parkingDocks").Catch(Observable.Return(new List<ParkingDocks>()));

                    if (cachedParkingDocks == null || cachedParkingDocks.Count() < 1)
                    {
                        return;
                    }

                    HideParkingDocksNearby();

                    var scooterCoordinates = ScooterSelected.Geometry.Coordinates[0];
                    var perimeter = MapFeatureHelper.CreatePerimeter(scooterCoordinates.Latitude, scooterCoordinates.Longitude);
                    var addedParkingDocks = new List<Feature>();

                    foreach (var item in cachedParkingDocks)
                    {
                        if (MapFeatureHelper.IsRegionWithinRegion(item.Polygon, perimeter))
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                foreach (var feature in item.Docks)
                                {
                                    if (perimeter.ContainsPoint(feature.geometry.coordinates[0].Latitude, feature.geometry.coordinates[0].Longitude))
                                    {
                                        Pin pin = feature.AsPin();

                                        if (pin == null)
                                        {
                                            continue;
                                        }

                                        addedParkingDocks.Add(feature);
                                        Pins.Add(pin);
                                    }
                                }

                                // Each matching polygon's block replaces _parkingDocks with the
                                // same shared list, so HideParkingDocksNearby later sees every
                                // dock added.
                                _parkingDocks = addedParkingDocks;
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex);
                }
            });
        }

        /// <summary>
        /// Removes the pins recorded in _parkingDocks through each feature's Pin. The first call
        /// with no list just creates an empty one, and the list itself is kept after removal.
        /// </summary>
        public void HideParkingDocksNearby()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (_parkingDocks == null)
                {
                    _parkingDocks = new List<Feature>();
                    return;
                }
                else if (_parkingDocks.Count() > 0)
                {
                    foreach (var item in _parkingDocks)
                    {
                        CustomMap_RemovePin(item.Pin);
                    }
                }
            });
        }

        /// <summary>
        /// Internal trigger whose parameter is getFromCache. CanExecute is false while
        /// TaskNotifier.IsRunning is set, and a new Command is built on every get.
        /// </summary>
        ICommand GetScootersForStationInternalCommand
        {
            get
            {
                return new Command<bool>(
                    async (getFromCache) => await ExecuteGetScootersForStationAsync(getFromCache, false),
                    (callerAnswer) => !TaskNotifier.IsRunning
                );
            }
        }

        /// <summary>
        /// Pull-to-refresh entry: always loads from the API and skips the closed, already-loaded
        /// and empty-station early exits.
        /// </summary>
        public ICommand GetScootersForStationCommand
        {
            get
            {
                return new Command(
                    async () => await ExecuteGetScootersForStationAsync(false, true),
                    () => !TaskNotifier.IsRunning
                );
            }
        }

        /// <summary>
        /// Holds the busy flags for the load. _preventSelectedMapFeatureDisposal stops swipes and
        /// map taps from clearing the station while its scooters are loading, and the flags are
        /// reset after the load.
        /// </summary>
        async Task ExecuteGetScootersForStationAsync(bool getFromCache = false, bool requestedPullToRefresh = false)
        {
            LoggerService.Trace("Get parked", new LoggerData { Level = "debug", Type = "navigation" });

            TaskNotifier.IsRunning = true;
            TaskNotifier.IsUpdatingScootersForStation = true;
            IsBusy = true;
            _preventSelectedMapFeatureDisposal = true;

            await GetScootersForStationAsync(getFromCache, requestedPullToRefresh);

            IsBusy = false;
            TaskNotifier.IsUpdatingScootersForStation = false;
            TaskNotifier.IsRunning = false;
            _preventSelectedMapFeatureDisposal = false;
        }

        /// <summary>
        /// Fills ParkedScooters for FromStation. Without pull-to-refresh it first checks three
        /// cases: a closed station shows a toast and empties the list, a list already loaded for
        /// this station is kept, and a station with 0 OccupiedDocks shows a toast. It then loads
        /// from the cache key "scooters_station_{id}" or from the API. Errors end in an alert.
        /// </summary>
        async Task GetScootersForStationAsync(bool getFromCache, bool requestedPullToRefresh)
        {
            if (!requestedPullToRefresh && FromStation.Properties.Open.HasValue && FromStation.Properties.Open.Value == false)
            {
                DialogService.ShowToast("Estación cerrada.", 2500);
                ParkedScooters = new ObservableCollection<MapFeature>();
                return;
            }
            else if (!requestedPullToRefresh && ParkedScooters?.Count > 0 && ParkedScooters[0].Properties.ParentFeatureId == FromStation.Properties.Id)
            {
                return;
            }
            else
            {
                ParkedScooters = new ObservableCollection<MapFeature>();

                if (!requestedPullToRefresh && FromStation?.Properties.OccupiedDocks == 0)
                {
                    DialogService.ShowToast("No hay scooters disponibles", 2500);
                    return;
                }
            }

            try
            {
                var canExecuteRide = await CanExecuteRide();

                if (!canExecuteRide)
                {
                    return;
                }

                IEnumerable<MapFeature> availablePins = new List<MapFeature>();

                if (getFromCache)
                {
                    // https://github.com/reactiveui/Akavache/issues/781
                    availablePins = await BlobCache.LocalMachine.GetObject<IEnumerable<MapFeature>>($"scooters_station_{FromStation.Properties.Id}").Catch(Observable.Return(new List<MapFeature>()));
                }
                else
                {
                    var allParked = await _mapFeaturesService.GetParked(FromStation.Properties.Id);
                    // The parked response may include the station itself, carrying fresh counts
                    // that are copied into the matching MapFeatures entry.
                    var station = allParked.FirstOrDefault(x => x.Type == MapFeatureType.ChargingStation || x.Type == MapFeatureType.VirtualStation);

                    if (station != null)
                    {
                        var polygon = MapFeatures.FirstOrDefault(x => x.Properties.Id == station.Properties.Id);
                        polygon.Properties.Full = station.Properties.Full.HasValue ? station.Properties.Full.Value : false;
                        polygon.Properties.OccupiedDocks = station.Properties.OccupiedDocks.HasValue ? station.Properties.OccupiedDocks.Value : 0;
                        polygon.Properties.Open = station.Properties.Open.HasValue ? station.Properties.Open.Value : false;

                        // Assigning null first makes SetProperty raise a change even when the same
                        // instance is assigned back.
                        FromStation = null;
                        FromStation = polygon;

                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            CustomMap_UpdatePins_Single(FromStation);
                            CustomMap_ShowPinInfoWindow(FromStation);
                        });

                        // A station found closed after the refresh stops here, with its redrawn
                        // pin shown and no scooters listed.
                        if (FromStation.Properties.Open.HasValue && FromStation.Properties.Open.Value == false)
                        {
                            DialogService.ShowToast("Estación cerrada.", 2500);
                            return;
                        }

                        availablePins = allParked.Where(x => x.Type == MapFeatureType.Parked).ToList();

                        // The updated counts are saved in the background, so the list is shown
                        // without waiting for the cache write.
                        _ = Task.Run(async () =>
                        {
                            try
                            {
                                // https://github.com/reactiveui/Akavache/issues/781
                                await BlobCache.LocalMachine.InsertObject("stations_list", MapFeatures);
                            }
                            catch (Exception ex)
                            {
                                System.Console.WriteLine(ex);
                                await LoggerService.SendReport(ex, "GetScootersForStationAsync");
                            }
                        });
                    }
                    else
                    {
                        availablePins = allParked;
                    }
                }

                if (availablePins.Any())
                {
                    ParkedScooters = new ObservableCollection<MapFeature>(availablePins);

                    // Only API results are cached, so a cache read never rewrites its own entry.
                    // An empty result removes the entry instead.
                    if (!getFromCache)
                    {
                        // https://github.com/reactiveui/Akavache/issues/781
                        await BlobCache.LocalMachine.InsertObject($"scooters_station_{FromStation.Properties.Id}", availablePins);
                    }
                }
                else
                {
                    DialogService.ShowToast("No hay scooters disponibles.", 2500);

                    // https://github.com/reactiveui/Akavache/issues/781
                    await BlobCache.LocalMachine.InvalidateObject<IEnumerable<MapFeature>>($"scooters_station_{FromStation.Properties.Id}");
                }
            }
            catch (HttpRequestException httpEx)
            {
                await LoggerService.SendReport(httpEx, "api-zalraria");
                await DialogService.ShowAlertAsync(httpEx.Message, "¡Ups!", "OK");
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
                await LoggerService.SendReport(ex, "GetScootersForStation");
                await DialogService.ShowAlertAsync("No pudimos completar esa petición.", "¡Ups!", "OK");
            }
        }

        public ICommand ToggleShowScooterParkedCommand
        {
            get
            {
                return new Command<MapFeature>(
                    async (MapFeature feature) => await ExecuteToggleShowScooterParkedAsync(feature)
                );
            }
        }

        /// <summary>
        /// Toggles between a parked scooter's detail and its station list. Going back reopens the
        /// station view, reloads the list from the cache and clears ScooterSelected. Going forward
        /// selects the tapped scooter. The address then shown is looked up for ScooterSelected
        /// after the toggle.
        /// </summary>
        async Task ExecuteToggleShowScooterParkedAsync(MapFeature feature)
        {
            if (ShowScooterParkedView)
            {
                UpdateCurrentRideView(RideViews.StationSelected);

                if (GetScootersForStationInternalCommand.CanExecute(true))
                {
                    GetScootersForStationInternalCommand.Execute(true);
                }

                ScooterSelected = null;
            }
            else
            {
                ScooterSelected = feature;
                UpdateCurrentRideView(RideViews.ScooterParked);
            }

            var address = await _locationService.GetAddressForMapFeature(ScooterSelected);
            MainThread.BeginInvokeOnMainThread(() => AddressForMapFeatureSelected = address);
        }

        /// <summary>
        /// The command is created once. Its CanExecute reads TaskNotifier.IsRunning at the moment
        /// the platform checks it.
        /// </summary>
        public ICommand BookScooterCommand => _BookScooterCommand ?? (_BookScooterCommand = new Command(async () => await ExecuteBookScooterAsync(), () => !TaskNotifier.IsRunning));

        /// <summary>
        /// Holds every busy flag and the disposal guard around booking, and releases them in
        /// finally. PaymentRequiredException shows the pending-payment info instead of an error
        /// alert.
        /// </summary>
        async Task ExecuteBookScooterAsync()
        {
            IsBusy = true;
            InActivity = true;
            TaskNotifier.IsRunning = true;
            _preventSelectedMapFeatureDisposal = true;

            try
            {
                var canExecuteRide = await CanExecuteRide();

                if (!canExecuteRide)
                {
                    return;
                }

                LoggerService.Trace("Book scooter", new LoggerData { Level = "debug", Type = "navigation" });
                await BookScooterAsync();
            }
            catch (PaymentRequiredException paymentEx)
            {
                await ShowPendingPaymentInfoAsync(paymentEx.Message);
            }
            catch (HttpRequestException httpEx)
            {
                await LoggerService.SendReport(httpEx, "api-zalraria");
                await DialogService.ShowAlertAsync(httpEx.Message, "¡Ups!", "OK");
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
                await LoggerService.SendReport(ex, "BookScooter");
                await DialogService.ShowAlertAsync("No pudimos completar esa petición.", "¡Ups!", "OK");
            }
            finally
            {
                InActivity = false;
                IsBusy = false;
                TaskNotifier.IsRunning = false;
                _preventSelectedMapFeatureDisposal = false;
            }
        }

        public ICommand StartRideCommand
        {
            get
            {
                // The command sets TaskNotifier.IsRunning itself and clears it after
                // ExecuteStartRideAsync, which also releases it in its own finally.
                return new Command(async () =>
                {
                    if (TaskNotifier.IsRunning)
                    {
                        return;
                    }

                    TaskNotifier.IsRunning = true;
                    await ExecuteStartRideAsync();
                    TaskNotifier.IsRunning = false;
                });
            }
        }

        /// <summary>
        /// Same flag handling as booking, around StartRideAsync. A pending payment is shown as
        /// info, and HTTP and other failures end in alerts.
        /// </summary>
        async Task ExecuteStartRideAsync()
        {
            IsBusy = true;
            InActivity = true;
            TaskNotifier.IsRunning = true;
            _preventSelectedMapFeatureDisposal = true;

            try
            {
                var canExecuteRide = await CanExecuteRide();

                if (!canExecuteRide)
                {
                    return;
                }

                LoggerService.Trace("Start ride", new LoggerData { Level = "debug", Type = "navigation" });
                await StartRideAsync();
            }
            catch (PaymentRequiredException paymentEx)
            {
                await ShowPendingPaymentInfoAsync(paymentEx.Message);
            }
            catch (HttpRequestException httpEx)
            {
                await LoggerService.SendReport(httpEx, "api-zalraria");
                await DialogService.ShowAlertAsync(httpEx.Message, "¡Ups!", "OK");
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
                await LoggerService.SendReport(ex, "StartRide");
                await DialogService.ShowAlertAsync("No pudimos completar esa petición.", "¡Ups!", "OK");
            }
            finally
            {
                InActivity = false;
                IsBusy = false;
                TaskNotifier.IsRunning = false;
                _preventSelectedMapFeatureDisposal = false;
            }
        }

        /// <summary>
        /// Both checks run before any request. Unfinished signup leads to the next signup step, and
        /// an unverified phone number logs the user out. resume reuses _globalStatus.Booking, so
        /// that status must carry a booking. A new booking is requested for ScooterSelected at the
        /// current location. The recommendation is cleared before BookingViewModel takes over with
        /// the updated status.
        /// </summary>
        async Task BookScooterAsync(bool resume = false)
        {
            if (!SignupHelper.IsSignupFinished())
            {
                LoggerService.Trace("Signup incomplete", new LoggerData { Level = "info", Type = "manual" });
                await ForbiddenAction();
                return;
            }

            if (!AppSettings.NumberVerified)
            {
                LoggerService.Trace("BookScooterAsync phone unverified", new LoggerData { Level = "info", Type = "manual" });
                await DialogService.ShowAlertAsync("Por favor verifica tu número celular.", "Celular no verificado", "OK");
                Locator.Instance.Resolve<MenuViewModel>().LogoutCommand.Execute(null);
                return;
            }

            Booking booking;

            if (resume)
            {
                LoggerService.Trace($"Resume booking {_globalStatus.Booking.Id}", new LoggerData { Level = "info", Type = "manual" });
                booking = _globalStatus.Booking;
            }
            else
            {
                LoggerService.Trace("Create new booking", new LoggerData { Level = "info", Type = "manual" });
                var location = await _locationService.GetCurrentLocation();
                FirebaseAnalyticsService.TrackBookingCreate();
                booking = await _rideService.RequestBooking(ScooterSelected, location);

                AssignGlobalStatus(AvailableStatus.Booking, "NewBookingCreated", booking);
            }

            _scooterRecommended = null;
            ScooterRecommendedSelected = false;
            _currentFeatureSelected = null;

            await Locator.Instance.Resolve<BookingViewModel>().InitializeAsync(_globalStatus);
        }

        /// <summary>
        /// Starts or resumes a ride after the same signup and phone checks as booking. A resumed
        /// ride reuses _globalStatus.Ride and goes straight to RideViewModel. A new ride checks GPS
        /// accuracy and the distance to ScooterSelected, asks for confirmation when needed, starts
        /// the ride, and ends any booking it came from.
        /// </summary>
        async Task StartRideAsync(bool resume = false, bool turnOnScooter = false)
        {
            if (!SignupHelper.IsSignupFinished())
            {
                await ForbiddenAction();
                return;
            }

            if (!AppSettings.NumberVerified)
            {
                LoggerService.Trace("StartRideAsync phone unverified", new LoggerData { Level = "info", Type = "manual" });
                await DialogService.ShowAlertAsync("Por favor verifica tu número celular.", "Celular no verificado", "OK");
                Locator.Instance.Resolve<MenuViewModel>().LogoutCommand.Execute(null);
                return;
            }

            if (resume)
            {
                LoggerService.Trace($"Resume ride {_globalStatus.Ride.Id}", new LoggerData { Level = "info", Type = "manual" });
            }
            else
            {
                // Captured before AssignGlobalStatus switches to Riding, because the booking
                // cleanup below depends on the old status.
                var ExistBooking = _globalStatus.status == AvailableStatus.Booking;

                LoggerService.Trace("Create new ride", new LoggerData { Level = "info", Type = "manual" });
                FirebaseAnalyticsService.TrackRideBegin(_globalStatus.status == AvailableStatus.Booking ? "booking" : "manual");

                if (ScooterSelected == null)
                {
                    LoggerService.Trace("Create new ride ScooterSelected is null", new LoggerData { Level = "info", Type = "manual" });
                }

                if (ScooterSelected != null)
                {
                    if (!ScooterSelected.Properties.ParentFeatureId.HasValue)
                    {
                        LoggerService.Trace($"Create new ride ScooterSelect is not null, SC: {ScooterSelected.Properties.Id}", new LoggerData { Level = "info", Type = "manual" });
                    }
                }

                var location = await _locationService.GetCurrentLocation();
                // With accuracy under 200 the distance is checked against 100 plus the accuracy.
                // For example, accuracy 30 and a scooter 150 m away gives 150 > 130, so the user
                // must confirm. Accuracy of 200 or more always asks.
                if (location.Accuracy < 200)
                {
                    
                    double distUserScooter = MapHelper.CalculateDistance(location,ScooterSelected.Geometry.Coordinates[0],MapHelper.DistanceUnit.Meters);
                    distUserScooter = Math.Round(distUserScooter, 0);
                    if (distUserScooter > (100 + location.Accuracy))
                    {
                        LoggerService.TraceAndDebug($"Scooter {ScooterSelected.Properties.Number} está a una distancia de {distUserScooter} metros del usuario");
                        var confirmStartRideAwayQR = await DialogService.ShowConfirmAsync($"Tu scooter está a {distUserScooter} metros de ti. Puedes iniciar viaje aunque estés a distancia, el scooter no se encenderá.", "Scooter lejano", "Iniciar sin encender", "Cancelar inicio");
                        if (!confirmStartRideAwayQR)
                        {
                            return;
                        }
                        else
                        {
                            LoggerService.TraceAndDebug($"Usuario confirmo el iniciar viaje a pesar que scooter esta a {distUserScooter} metros de él");
                        }
                    }
                } else
                {
                    var confirmStartRideAccuracyQR = await DialogService.ShowConfirmAsync("El gps de tu movil no obtiene una posición precisa. Puedes iniciar viaje el scooter no se encenderá", "Scooter lejano", "Iniciar sin encender", "Cancelar inicio");
                    if (!confirmStartRideAccuracyQR)
                    {
                        return;
                    }
                    else
                    {
                        LoggerService.TraceAndDebug($"Usuario confirmo el iniciar viaje a pesar de que gps tiene una accuracy {location.Accuracy} ");
                    }
                }

                var ride = await _rideService.StartRide(ScooterSelected, location);

                // Booked scooters come from a station, so that station's pin is redrawn with its
                // new dock count when FromStation is still set.
                if (ExistBooking && FromStation != null)
                {
                    // The station is matched by UniqueId and its pin redrawn from MapFeatures.
                    var bookingStation = MapFeatures?.FirstOrDefault(x => x.UniqueId.Equals(FromStation.UniqueId));

                    if (bookingStation != null)
                    {
                        MainThread.BeginInvokeOnMainThread(() => CustomMap_UpdatePins_Single(bookingStation));
                    }
                }

                AssignGlobalStatus(AvailableStatus.Riding, "NewRideCreated", ride);

                if (ExistBooking)
                {
                    Locator.Instance.Resolve<BookingViewModel>().ResetBookingResources(restarting: true);
                }
            }

            _scooterRecommended = null;
            ScooterRecommendedSelected = false;
            _currentFeatureSelected = null;

            await Locator.Instance.Resolve<RideViewModel>().InitializeAsync(GetUserStatus());
        }

        /// <summary>
        /// Virtual stations under parentId are placed ahead of all of MapFeatures, and the station
        /// pins are redrawn from that combined list.
        /// </summary>
        public void ShowVirtualStations(int parentId)
        {
            var virtualStations = MapFeatures?
                .Where(x => x.Properties.ParentFeatureId == parentId && x.Properties.ParentFeatureId.HasValue)
                .ToList();

            if (!virtualStations.Any())
            {
                return;
            }

            var allStations = virtualStations.Concat(MapFeatures).ToList();
            MainThread.BeginInvokeOnMainThread(() => CustomMap_UpdatePins_Stations(allStations));
        }

        /// <summary>
        /// Opens the bottom view for a tapped or recommended feature. A free-floating scooter is
        /// selected directly. A parked scooter opens its parent station, with a toast when that
        /// station isn't in MapFeatures. A station opens itself. Distance is then computed on the
        /// main thread, and the address is looked up only outside the station view. The station
        /// view loads its parked scooters from the API instead.
        /// </summary>
        async Task BuildUIForMapFeatureSelectedAsync(MapFeature feature)
        {
            if (feature == null)
            {
                return;
            }

            switch (feature.Type)
            {
                case MapFeatureType.FreeFloat:
                    {
                        ScooterRecommendedSelected = feature.UniqueId.Equals(_scooterRecommended?.UniqueId);
                        ScooterSelected = feature;
                        UpdateCurrentRideView(RideViews.ScooterSelected);

                        if (ScooterRecommendedSelected)
                        {
                            UpdateMapForMapFeature(_scooterRecommended);
                        }
                        else
                        {
                            UpdateMapForMapFeature(ScooterSelected);
                        }

                        break;
                    }
                case MapFeatureType.Parked:
                    {
                        ScooterRecommendedSelected = feature.UniqueId.Equals(_scooterRecommended?.UniqueId);
                        FromStation = MapFeatures?.FirstOrDefault(x => x.Properties.Id == feature.Properties.ParentFeatureId);

                        if (FromStation == null)
                        {
                            DialogService.ShowToast("Da tap en \"Actualizar\" para cargar toda la info del mapa.", 2500);

                            return;
                        }

                        UpdateCurrentRideView(RideViews.StationSelected);
                        UpdateMapForMapFeature(FromStation);
                        break;
                    }
                case MapFeatureType.ChargingStation:
                case MapFeatureType.VirtualStation:
                    {
                        // For stations the recommended flag compares against the recommended
                        // scooter's parent id, since a docked scooter is recommended through its
                        // station.
                        ScooterRecommendedSelected = feature.Properties.Id == _scooterRecommended?.Properties.ParentFeatureId;
                        FromStation = feature;

                        UpdateCurrentRideView(RideViews.StationSelected);
                        UpdateMapForMapFeature(FromStation);

                        break;
                    }
            }

            var location = await _locationService.GetCurrentLocation();

            MainThread.BeginInvokeOnMainThread(() => UpdateDistanceToMapFeature(location, feature));

            if (!ShowStationSelectedView)
            {
                var address = await _locationService.GetAddressForMapFeature(feature);
                MainThread.BeginInvokeOnMainThread(() => AddressForMapFeatureSelected = address);
            }

            if (ShowStationSelectedView)
            {
                GetScootersForStationInternalCommand.Execute(false);
            }
        }

        /// <summary>
        /// Always opens the feature's info window. The camera moves only for the first selection,
        /// because later selections happen on a map that is already framed.
        /// </summary>
        void UpdateMapForMapFeature(MapFeature feature)
        {
            MainThread.BeginInvokeOnMainThread(() => CustomMap_ShowPinInfoWindow(feature));

            // Scooters are already drawn, just move the central position
            if (_currentFeatureSelected == null)
            {
                ShowOnMapAllScootersFound(feature);
            }

            _currentFeatureSelected = feature;
        }

        /// <summary>
        /// Zooms to fit every feature found. The radius is 500 or the last nearest feature's
        /// distance, whichever is larger: a last distance of 820 gives 820, and 300 gives 500.
        /// </summary>
        public void ShowOnMapAllScootersFound(MapFeature centralFeature = null)
        {
            var minSearchRange = 500d;
            var maxSearchRange = minSearchRange;

            if (NearestMapFeatures != null
                && NearestMapFeatures.Any()
                && NearestMapFeatures.Last().Properties.Distance.Value > minSearchRange)
            {
                maxSearchRange = NearestMapFeatures.Last().Properties.Distance.Value;
            }

            if (centralFeature != null)
            {
                var newCenter = centralFeature.Geometry.Coordinates[0];

                // Stations are centered 500 meters' worth of latitude further south, so their pin
                // sits higher on screen above the bottom view.
                if (centralFeature.Type == MapFeatureType.ChargingStation || centralFeature.Type == MapFeatureType.VirtualStation)
                {
                    // Lat is subtracted to move the UI map pin up, so the user can see it
                    var latUpdated = newCenter.Latitude - MapHelper.OneMeterLatLngConstant * minSearchRange;
                    newCenter = new LatLongLocation(latUpdated, newCenter.Longitude);
                }

                CustomMap_MoveToRegion(newCenter, maxSearchRange);
            }
            else
            {
                // No scooter was selected, i.e. clean map was tapped by user/program
                CustomMap_MoveToRegion(_mapCenterToExplore, maxSearchRange);
            }
        }

        /// <summary>
        /// Closes the info window and hides every bottom view, which also unlocks the map. After
        /// 250 ms it clears the selection fields. ParkedScooters is kept unless called from
        /// refresh, so reopening the same station can skip a reload.
        /// </summary>
        public async Task DisposeSelectedMapFeatureAsync(bool fromRefreshCommand = false)
        {
            MainThread.BeginInvokeOnMainThread(() => CustomMap_ShowPinInfoWindow(null));
            UpdateCurrentRideView();

            // Extra timespan to ensure smoothness of UI updates while ride is going
            await Task.Delay(250);

            ScooterRecommendedSelected = false;
            _currentFeatureSelected = null;
            ScooterSelected = null;
            FromStation = null;
            AddressForMapFeatureSelected = string.Empty;
            DistanceToMapFeature = string.Empty;

            if (fromRefreshCommand)
            {
                ParkedScooters = null;
            }
        }

        public ICommand MoveCameraToMapFeatureSelectedCommand
        {
            get
            {
                return new Command(
                    () =>
                    {
                        MoveCameraToMapFeatureSelected();
                    }
                );
            }
        }

        /// <summary>
        /// A scooter whose parent is a free-float polygon, or one being ridden, is centered on
        /// itself; otherwise the camera goes to its station. If no station matches, MoveToRegion
        /// receives null and does nothing.
        /// </summary>
        void MoveCameraToMapFeatureSelected()
        {
            if (ScooterSelected == null)
            {
                return;
            }

            if (MapFeatures == null)
            {
                return;
            }

            var station = MapFeatures?.FirstOrDefault(x => x.Properties.Id == ScooterSelected.Properties.ParentFeatureId);

            // Center the camera on the scooter when it belongs to a free float area or is on ride
            if ((station != null && station.Type == MapFeatureType.FreeFloatPolygon) || _globalStatus.status == AvailableStatus.Riding)
            {
                CustomMap_MoveToRegion(ScooterSelected?.Geometry.Coordinates[0]);
            }
            else
            {
                CustomMap_MoveToRegion(station?.Geometry.Coordinates[0]);
            }


        }

        public ICommand SwipeCommand
        {
            get
            {
                return new Command<string>(
                    async (view) => await ExecuteSwipeAsync(view),
                    (view) => !TaskNotifier.IsRunning
                );
            }
        }

        /// <summary>
        /// view is the name of the swiped view. A swipe on the scooter view while the parked view
        /// is open goes back to the station. A swipe on the arrival view closes it and clears the
        /// ride's ready-to-finish flag. Otherwise, Guest or Ready users lose their selection unless
        /// a load holds the disposal guard.
        /// </summary>
        async Task ExecuteSwipeAsync(string view)
        {
            System.Console.WriteLine($"View swiped: {view}");

            if (view.Equals("ScooterSelectedView") && ShowScooterParkedView)
            {
                await ExecuteToggleShowScooterParkedAsync(null);
            }
            else if (view.Equals("ScooterAtDestinationView") && ShowScooterAtDestinationView)
            {
                ShowScooterAtDestinationView = false;
                Locator.Instance.Resolve<RideViewModel>().IsReadyToFinishRide = false;
            }
            else if (_globalStatus.status == AvailableStatus.Guest || _globalStatus.status == AvailableStatus.Ready)
            {
                if (_preventSelectedMapFeatureDisposal)
                {
                    return;
                }

                await DisposeSelectedMapFeatureAsync();
                ShowOnMapAllScootersFound();
            }
        }

        public ICommand MapClickedCommand
        {
            get
            {
                return new Command<MapClickedEventArgs>(
                    async (args) => await ExecuteMapClickedAsync(args)
                );
            }
        }

        /// <summary>
        /// During a booking, a map tap goes to the booking's cancellation-confirmation handling.
        /// For Guest or Ready users a tap clears the current selection, unless a load holds the
        /// disposal guard.
        /// </summary>
        public async Task ExecuteMapClickedAsync(MapClickedEventArgs args)
        {
            System.Console.WriteLine("MapClicked");

            if (_globalStatus != null)
            {
                if (_globalStatus.status == AvailableStatus.Booking)
                {
                    Locator.Instance.Resolve<BookingViewModel>().HandleBookingCancellationConfirmation();
                }

                if (_globalStatus.status == AvailableStatus.Guest || _globalStatus.status == AvailableStatus.Ready)
                {
                    if (_currentFeatureSelected != null)
                    {
                        if (_preventSelectedMapFeatureDisposal)
                        {
                            return;
                        }

                        await DisposeSelectedMapFeatureAsync();
                        ShowOnMapAllScootersFound();
                    }
                }
            }
        }

        public ICommand ToggleSwipeBarCommand
        {
            get
            {
                return new Command(ToggleSwipeBar);
            }
        }

        /// <summary>
        /// During a booking or ride, the bar toggles between the full view and the collapsed bar;
        /// other statuses ignore it, as do taps while busy. Collapsing a booking also runs the
        /// cancellation-confirmation handling.
        /// </summary>
        void ToggleSwipeBar()
        {
            if (IsBusy)
            {
                return;
            }

            switch (_globalStatus.status)
            {
                case AvailableStatus.Booking:
                    {
                        if (ScooterBarSelected == false)
                        {
                            ShowScooterBookedView = false;
                            ScooterBarSelected = true;

                            Locator.Instance.Resolve<BookingViewModel>().HandleBookingCancellationConfirmation();
                        }
                        else
                        {
                            ScooterBarSelected = false;
                            ShowScooterBookedView = true;
                        }

                        break;
                    }
                case AvailableStatus.Riding:
                    {
                        if (ScooterBarSelected == false)
                        {
                            ShowScooterOnRideView = false;
                            ScooterBarSelected = true;
                        }
                        else
                        {
                            ScooterBarSelected = false;
                            ShowScooterOnRideView = true;
                        }

                        break;
                    }
            }

        }

        public ICommand PinClickedCommand
        {
            get
            {
                return new Command<PinClickedEventArgs>(ExecutePinClicked);
            }
        }

        /// <summary>
        /// async void because Command&lt;T&gt; takes a plain Action; exceptions here are not
        /// caught. Setting Handled makes the map control skip its own default pin handling, so the
        /// code below decides what happens.
        /// </summary>
        async void ExecutePinClicked(PinClickedEventArgs args)
        {
            System.Console.WriteLine("PinClicked");
            args.Handled = true;

            // While another task runs, the tap only reopens the info window of the current
            // selection.
            if (TaskNotifier.IsRunning)
            {
                if (_currentFeatureSelected != null)
                {
                    MainThread.BeginInvokeOnMainThread(() => CustomMap_ShowPinInfoWindow(_currentFeatureSelected));
                }

                return;
            }

            if (_globalStatus == null)
            {
                return;
            }

            // Build integrated views depending on the selected pin
            var feature = GetMapFeature(args.Pin);

            if (feature == null)
            {
                return;
            }

            // With the map locked on a booking or ride, a tap only shows that feature's info
            // window.
            if (_currentMapViewIsFixed)
            {
                MainThread.BeginInvokeOnMainThread(() => CustomMap_ShowPinInfoWindow(feature));
                return;
            }

            // Tapping a free-floating scooter closes the parked view first, because its setter
            // would otherwise keep the scooter view tied to the station.
            if (ShowScooterParkedView && feature.Type == MapFeatureType.FreeFloat)
            {
                ShowScooterParkedView = false;
            }

            await BuildUIForMapFeatureSelectedAsync(feature);
        }

        public ICommand CameraIdledCommand => _CameraIdledCommand ?? (_CameraIdledCommand = new Command<CameraPosition>(async (position) => await ExecuteCameraIdledAsync(position)));

        /// <summary>
        /// Camera idle events are converted to a location and passed to the map-center search.
        /// </summary>
        async Task ExecuteCameraIdledAsync(CameraPosition newPosition)
        {
            await ExecuteOnMapCenterUpdatedAsync(newPosition.ToGeolocation());
        }

        public ICommand CameraMoveStartedCommand
        {
            get
            {
                return new Command<bool>(ExecuteCameraMoveStarted);
            }
        }

        // Enables map center update feature only for gestures on screen.
        // Programatically, the map can also be moved to specific coordinates,
        // but it should not activate the feature to obtain nearest scooters for simulated (free) locations.
        void ExecuteCameraMoveStarted(bool isGesture)
        {
            _nearestScootersSearchEnabled = isGesture;
        }

        /// <summary>
        /// Searches again when a gesture has moved the map center more than 500 m from the explored
        /// center. For example, 620 m clears the selection and searches; 300 m only logs. It does
        /// nothing during a booking or ride, for programmatic moves, or before a first center
        /// exists. TaskNotifier is held throughout and released in finally.
        /// </summary>
        async Task ExecuteOnMapCenterUpdatedAsync(ILocation newCenter)
        {
            if (TaskNotifier.IsRunning)
            {
                return;
            }

            try
            {
                TaskNotifier.IsRunning = true;

                if (_globalStatus.status == AvailableStatus.Booking || _globalStatus.status == AvailableStatus.Riding)
                {
                    return;
                }

                if (!_nearestScootersSearchEnabled)
                {
                    return;
                }

                if (_mapCenterToExplore == null)
                {
                    return;
                }

                var distanceFromPreviousCenter = MapHelper.CalculateDistance(newCenter, _mapCenterToExplore, MapHelper.DistanceUnit.Meters);

                if (distanceFromPreviousCenter > 500 /* meters */)
                {
                    await DisposeSelectedMapFeatureAsync();

                    _mapCenterToExplore = newCenter;
                    await FindMapFeaturesAroundMapCenterAsync();
                    ShowOnMapAllScootersFound();
                }

                // Debugging purposes
                System.Console.WriteLine($"Nuevo centro: {newCenter.Latitude}, {newCenter.Longitude}");
                System.Console.WriteLine($"Distancia: {Convert.ToInt32(distanceFromPreviousCenter)} metros.");
            }
            catch (Exception ex)
            {
                await LoggerService.SendReport(ex, "OnMapCenterUpdated");
            }
            finally
            {
                TaskNotifier.IsRunning = false;
            }
        }

        /// <summary>
        /// Finds the feature behind a pin by exact coordinate equality, using the pin's Tag to
        /// choose where to search. Stations and polygons are searched in MapFeatures, where the
        /// last match wins. Scooters are matched against ScooterSelected during a booking or ride,
        /// then against NearestMapFeatures.
        /// </summary>
        MapFeature GetMapFeature(Pin mapPin)
        {
            if (mapPin == null)
            {
                return default;
            }

            var mapPinPosition = mapPin.Position;
            MapFeature mapFeature = null;

            switch ((MapFeatureType)mapPin.Tag)
            {
                case MapFeatureType.FreeFloatPolygon:
                case MapFeatureType.VirtualStation:
                case MapFeatureType.ChargingStation:
                    {
                        if (MapFeatures != null)
                        {
                            foreach (var mapFeatureItem in MapFeatures)
                            {
                                if (mapFeatureItem.Geometry != null)
                                {
                                    if (mapFeatureItem.Geometry.Coordinates[0].Latitude.Equals(mapPinPosition.Latitude))
                                    {
                                        if (mapFeatureItem.Geometry.Coordinates[0].Longitude.Equals(mapPinPosition.Longitude))
                                        {
                                            mapFeature = mapFeatureItem;
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    }

                case MapFeatureType.FreeFloat:
                case MapFeatureType.Parked:
                    {
                        if (_globalStatus != null)
                        {
                            if (_globalStatus.status == AvailableStatus.Booking || _globalStatus.status == AvailableStatus.Riding)
                            {
                                if (ScooterSelected.Geometry.Coordinates[0].Latitude.Equals(mapPinPosition.Latitude))
                                {
                                    if (ScooterSelected.Geometry.Coordinates[0].Longitude.Equals(mapPinPosition.Longitude))
                                    {
                                        return ScooterSelected;
                                    }
                                }
                            }
                        }

                        if (NearestMapFeatures != null)
                        {
                            var availableScooters = NearestMapFeatures.Where(p => p.Type == MapFeatureType.FreeFloat || p.Type == MapFeatureType.Parked).ToList();

                            foreach (var scooter in availableScooters)
                            {
                                if (scooter.Geometry.Coordinates[0].Latitude.Equals(mapPinPosition.Latitude))
                                {
                                    if (scooter.Geometry.Coordinates[0].Longitude.Equals(mapPinPosition.Longitude))
                                    {
                                        // Also checks the digits of the label, because two
                                        // scooters can share a position. For example, a label
                                        // "#42" reduces to "42" and matches Number 42.
                                        var pinNumber = Regex.Replace(mapPin.Label, "[^0-9.]", "");

                                        if (pinNumber.Equals(scooter.Properties.Number.Value.ToString()))
                                        {
                                            mapFeature = scooter;
                                        }
                                    }
                                }
                            }
                        }

                        break;
                    }
                default:
                    {
                        // Invalid pin type
                        mapFeature = null;
                        break;
                    }
            }

            return mapFeature;
        }

        #endregion


        #region Helpers
        /// <summary>
        /// Each named view turns itself on and relies on its setter to turn the others off. None,
        /// the default, hides every view and unlocks the map.
        /// </summary>
        public void UpdateCurrentRideView(RideViews whichView = RideViews.None)
        {
            if (whichView == RideViews.ScooterSelected)
            {
                ShowScooterSelectedView = true;
                ShowSyraRioChatView = false;
                return;
            }
            else if (whichView == RideViews.StationSelected)
            {
                ShowStationSelectedView = true;
                ShowSyraRioChatView = false;
                return;
            }
            else if (whichView == RideViews.ScooterBooked)
            {
                ShowScooterBookedView = true;
                ShowSyraRioChatView = false;
                return;
            }
            else if (whichView == RideViews.ScooterParked)
            {
                ShowScooterParkedView = true;
                ShowSyraRioChatView = false;
                return;
            }
            else if (whichView == RideViews.ScooterOnRide)
            {
                ShowScooterOnRideView = true;
                ShowSyraRioChatView = false;
                return;
            }
            else if (whichView == RideViews.ScooterAtDestination)
            {
                ShowScooterAtDestinationView = true;
                ShowSyraRioChatView = false;
                return;
            }
            else
            {
                _currentMapViewIsFixed = false;

                ShowScooterSelectedView = false;
                ShowStationSelectedView = false;
                ShowScooterBookedView = false;
                ShowScooterParkedView = false;
                ShowScooterOnRideView = false;
                ShowScooterAtDestinationView = false;

                ScooterBarSelected = false;
                ShowSyraRioChatView = false;
            }
        }

        /// <summary>
        /// Signed-in users with unfinished signup are sent to their next signup step after the
        /// alert; signed-out users only see the alert.
        /// </summary>
        async Task ForbiddenAction()
        {
            if (!string.IsNullOrEmpty(AppSettings.AccessToken))
            {
                await DialogService.ShowAlertAsync("Para poder usar tu scooter, necesitas completar tu registro.", "¡Hey!", "Completar registro");

                var nextSignupStepType = SignupHelper.GetNextSignupStepType();
                await NavigationService.NavigateToAsync(nextSignupStepType);
            }
            else
            {
                await DialogService.ShowAlertAsync("Para poder usar tu scooter, necesitas iniciar sesión o registrarte.", "¡Hey!", "OK");
            }
        }

        /// <summary>
        /// Shows the first unmet requirement in order: no account, then unfinished signup, then an
        /// unverified phone. With all met, the bar hides.
        /// </summary>
        void UpdateStatusBarBasedOnSignupProgress()
        {
            try
            {
                if (string.IsNullOrEmpty(AppSettings.AccessToken))
                {
                    UpdateStatusBar($"Regístrate para tomar tu scooter", "warning", true);
                }
                else if (!SignupHelper.IsSignupFinished())
                {
                    UpdateStatusBar($"Completa tu registro para tomar tu scooter", "warning", true);
                }
                else if (!AppSettings.NumberVerified)
                {
                    UpdateStatusBar($"Verifica tu número celular", "warning", true);
                }
                else
                {
                    UpdateStatusBar($"", "warning", false);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Starts the listeners that OnViewDisappearingAsync stops. TriggerOnViewResuming keeps the
        /// chat open across one reappearance; without it, an open chat is closed and the title
        /// restored. Either way the flag is cleared. A pending ViewFromNotification re-runs
        /// initialization as a cold start.
        /// </summary>
        public async Task OnViewAppearingAsync(VisualElement view)
        {
            await OnStartLocationUpdates();
            await OnStartConnectivityUpdates();

            if (AppSettings.TriggerOnViewResuming && !ShowSyraRioChatView)
            {
                AppSettings.TriggerOnViewResuming = false;
            }
            else if (ShowSyraRioChatView && !AppSettings.TriggerOnViewResuming)
            {
                ShowSyraRioChatView = false;
                ChangeTitleFromChat();
            }
            else
            {
                AppSettings.TriggerOnViewResuming = false;
            }

            if (AppSettings.ViewFromNotification)
            {
                AppSettings.ViewFromNotification = false;
                await InitializeAsync(null);
            }
        }

        public async Task OnViewDisappearingAsync(VisualElement view)
        {
            await OnStopLocationUpdates();
            await OnStopConnectivityUpdates();
        }

        /// <summary>
        /// The level selects the bar color and applies visibility. An unknown level changes only
        /// the text and leaves the color and visibility as they were.
        /// </summary>
        public void UpdateStatusBar(string text, string level, bool isVisible)
        {
            StatusBarText = text;

            switch (level)
            {
                case "warning":
                    StatusBarColor = Color.FromRgb(60, 214, 60);
                    StatusBarVisibility = isVisible;
                    break;

                case "error":
                    StatusBarColor = Color.FromRgb(214, 60, 81);
                    StatusBarVisibility = isVisible;
                    break;

                default:
                    break;
            }
        }


        public ICommand StatusBarCommand => _statusBarCommand ?? (_statusBarCommand = new Command(async () => await ExecuteStatusBarCommand()));

        /// <summary>
        /// Signed-out users go to the home screen. While offline the bar only reports the error and
        /// does nothing. Otherwise the next signup step opens, and when signup is done but the
        /// phone is unverified the user is logged out.
        /// </summary>
        async Task ExecuteStatusBarCommand()
        {
            if (string.IsNullOrEmpty(AppSettings.AccessToken))
            {
                await NavigationService.NavigateToAsync<HomeViewModel>();
                return;
            }

            if (!IsConnected)
            {
                return;
            }

            var nextSignupViewModelType = SignupHelper.GetNextSignupStepType();

            if (nextSignupViewModelType != null)
            {
                await NavigationService.NavigateToAsync(nextSignupViewModelType);
            }
            else if (!AppSettings.NumberVerified)
            {
                Locator.Instance.Resolve<MenuViewModel>().LogoutCommand.Execute(null);
            }
        }

        string _statusBarText;
        public string StatusBarText
        {
            get { return _statusBarText; }
            set { SetProperty(ref _statusBarText, value); }
        }

        Color _statusBarColor;
        public Color StatusBarColor
        {
            get { return _statusBarColor; }
            set { SetProperty(ref _statusBarColor, value); }
        }

        bool _statusBarVisibility;
        public bool StatusBarVisibility
        {
            get { return _statusBarVisibility; }
            set { SetProperty(ref _statusBarVisibility, value); }
        }

        bool _dotLocationEnabled = true;
        public bool DotLocationEnabled
        {
            get { return _dotLocationEnabled; }
            set { SetProperty(ref _dotLocationEnabled, value); }
        }

        /// <summary>
        /// Writes the formatted distance from the user to the feature's first coordinate. It runs
        /// only on the main thread. A null feature leaves the text, while a null location clears
        /// it.
        /// </summary>
        public void UpdateDistanceToMapFeature(ILocation userLocation, MapFeature feature)
        {
            if (!MainThread.IsMainThread)
            {
                return;
            }

            if (feature == null)
            {
                return;
            }

            if (userLocation == null)
            {
                DistanceToMapFeature = string.Empty;
                return;
            }

            var distanceToMapFeature = MapHelper.CalculateDistance(userLocation, feature.Geometry.Coordinates[0], MapHelper.DistanceUnit.Meters);
            var distanceFormatted = MapHelper.FormatDistance(distanceToMapFeature);

            DistanceToMapFeature = !string.IsNullOrEmpty(distanceFormatted) ? distanceFormatted : string.Empty;
        }

        /// <summary>
        /// Only on the main thread. PinSelected is set to null first, so selecting the same pin
        /// again still raises a change. If reading the feature's Pin throws, the feature is traced
        /// and reported in the background.
        /// </summary>
        void CustomMap_ShowPinInfoWindow(MapFeature featureSelected)
        {
            if (!MainThread.IsMainThread)
            {
                return;
            }

            PinSelected = null;

            if (featureSelected == null)
            {
                return;
            }

            try
            {
                PinSelected = featureSelected.Pin;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);

                _ = Task.Run(async () =>
                {
                    LoggerService.Trace($"featureSelected properties:", new LoggerData
                    {
                        Level = "info",
                        Type = "manual",
                        CustomData = new List<string>
                        {
                            $"UniqueId: {featureSelected.UniqueId}",
                            $"Pin is null: {featureSelected.Pin == null}"
                        }
                    });

                    await LoggerService.SendReport(ex, "PinLogic");
                });
            }
        }

        // Stations do not change their position or type, only their visibility
        public void CustomMap_UpdatePins_Stations(IList<MapFeature> stations)
        {
            if (!MainThread.IsMainThread)
            {
                return;
            }

            // All station pins, found by Tag, are removed before the given stations are added
            // back. AddPin skips polygons.
            var pins = Pins.Where(p => (MapFeatureType)p.Tag == MapFeatureType.ChargingStation || (MapFeatureType)p.Tag == MapFeatureType.VirtualStation).ToList();

            foreach (var pin in pins)
            {
                CustomMap_RemovePin(pin);
            }

            if (!stations.Any())
            {
                return;
            }

            foreach (var station in stations)
            {
                CustomMap_AddPin(station);
            }
        }

        /// <summary>
        /// Copies the fresh station counts into the cached MapFeatures entries, with null flags
        /// becoming false and a null count becoming 0, and redraws their pins. The cache is saved
        /// in the background. Free-floating scooter pins are then replaced with the new ones;
        /// parked scooters get no pins here.
        /// </summary>
        public void CustomMap_UpdatePins_NearestMapFeatures(IList<MapFeature> mapFeatures)
        {
            if (!MainThread.IsMainThread)
            {
                return;
            }

            if (!mapFeatures.Any())
            {
                return;
            }

            var stations = mapFeatures.Where(p => p.Type == MapFeatureType.ChargingStation || p.Type == MapFeatureType.VirtualStation).ToList();

            if (stations != null && stations.Any() && MapFeatures != null)
            {
                foreach (var station in stations)
                {
                    var cachedStation = MapFeatures.FirstOrDefault(x => x.Properties.Id == station.Properties.Id);

                    if (cachedStation != null)
                    {
                        cachedStation.Properties.Full = station.Properties.Full.HasValue && station.Properties.Full.Value;
                        cachedStation.Properties.OccupiedDocks = station.Properties.OccupiedDocks.HasValue ? station.Properties.OccupiedDocks.Value : 0;
                        cachedStation.Properties.Open = station.Properties.Open.HasValue && station.Properties.Open.Value;
                        CustomMap_UpdatePins_Single(cachedStation);
                    }
                }

                if (MapFeatures != null)
                {
                    _ = Task.Run(async () =>
                    {
                        try
                        {
                            // https://github.com/reactiveui/Akavache/issues/781
                            await BlobCache.LocalMachine.InsertObject("stations_list", MapFeatures);
                        }
                        catch (Exception ex)
                        {
                            System.Console.WriteLine(ex);
                            await LoggerService.SendReport(ex, "CustomMap_UpdatePins_NearestMapFeatures");
                        }
                    });
                }
            }

            var availablePins = Pins.Where(p => (MapFeatureType)p.Tag == MapFeatureType.FreeFloat).ToList();
            CustomMap_RemovePins(availablePins);

            var availableScooters = mapFeatures.Where(p => p.Type == MapFeatureType.FreeFloat).ToList();

            if (availableScooters != null)
            {
                foreach (var scooter in availableScooters)
                {
                    CustomMap_AddPin(scooter);
                }
            }
        }

        /// <summary>
        /// Redraws one feature by removing its pin, found by label, and adding a new one with the
        /// requested style. Polygons have no pin and return null.
        /// </summary>
        public Pin CustomMap_UpdatePins_Single(MapFeature feature, MapFeaturePinStyle pinStyle = MapFeaturePinStyle.Default)
        {
            if (!MainThread.IsMainThread)
            {
                return null;
            }

            if (feature == null)
            {
                return null;
            }

            if (feature.Type == MapFeatureType.FreeFloatPolygon)
            {
                return null;
            }

            CustomMap_RemovePin(feature);
            return CustomMap_AddPin(feature, pinStyle);
        }

        public Pin CustomMap_AddPin(MapFeature feature, MapFeaturePinStyle pinStyle = MapFeaturePinStyle.Default)
        {
            if (!MainThread.IsMainThread)
            {
                return null;
            }

            if (feature == null || feature.Type == MapFeatureType.FreeFloatPolygon)
            {
                return null;
            }

            Pin mapPin = null;

            switch (pinStyle)
            {
                case MapFeaturePinStyle.ScooterBack:
                    mapPin = feature.AsScooterBackPin();
                    break;

                case MapFeaturePinStyle.ScooterRecommended:
                    mapPin = feature.AsPin();
                    // The recommended style uses the normal pin with a highlighted icon instead of
                    // a separate pin type.
                    mapPin.Icon = feature.GetIconPin(true);
                    break;

                default:
                    mapPin = feature.AsPin();
                    break;
            }

            // Only pins actually created are added, and the caller receives null otherwise.
            if (mapPin != null)
            {
                Pins.Add(mapPin);
            }

            return mapPin;
        }

        public bool CustomMap_RemovePin(MapFeature feature)
        {
            if (!MainThread.IsMainThread)
            {
                return false;
            }

            if (feature == null)
            {
                return false;
            }

            if (feature.Type == MapFeatureType.FreeFloatPolygon)
            {
                return false;
            }

            // Pins are matched by the label the feature would produce, and only the first match is
            // removed.
            var pinToRemove = Pins.FirstOrDefault(x => x.Label.Equals(feature.GetPinLabel()));

            if (pinToRemove == null)
            {
                return false;
            }

            return CustomMap_RemovePin(pinToRemove);
        }

        public bool CustomMap_RemovePin(Pin pin)
        {
            if (!MainThread.IsMainThread)
            {
                return false;
            }

            // Returns the result of ObservableCollection.Remove: false when the pin was not in the
            // collection.
            var pinRemoved = Pins.Remove(pin);
            System.Console.WriteLine($"Pin [{pin?.Label}] removed={pinRemoved}");
            return pinRemoved;
        }

        public void CustomMap_RemovePins(IList<Pin> pinsList)
        {
            if (!MainThread.IsMainThread)
            {
                return;
            }

            if (pinsList == null || !pinsList.Any())
            {
                return;
            }

            foreach (var pin in pinsList)
            {
                CustomMap_RemovePin(pin);
            }
        }

        /// <summary>
        /// Camera moves are posted as a MoveMapRequest under "UpdateMapCenter"; a null location
        /// sends nothing.
        /// </summary>
        public void CustomMap_MoveToRegion(ILocation location)
        {
            if (location == null)
            {
                return;
            }

            MessagingCenter.Send(new MoveMapRequest(location), "UpdateMapCenter");
        }

        public void CustomMap_MoveToRegion(ILocation newCenter, double radius)
        {
            if (newCenter == null)
            {
                return;
            }

            MessagingCenter.Send(new MoveMapRequest(newCenter, radius), "UpdateMapCenter");
        }

        public void CustomMap_MoveToMidPoint(ILocation origin, ILocation destination)
        {
            if (!origin.IsNullOrEmpty() && !destination.IsNullOrEmpty())
            {
                // Centers between the two points, using their distance in meters as the region
                // size. Nothing is sent if either point is null or empty.
                var midPoint = MapHelper.MidPoint(origin, destination);
                var distance = MapHelper.CalculateDistance(origin, destination, MapHelper.DistanceUnit.Meters);

                var mapRegionRequest = new MoveMapRequest(midPoint, distance);
                MessagingCenter.Send(mapRegionRequest, "UpdateMapCenter");
            }
        }

        /// <summary>
        /// An empty list under "RouteToScooterLoaded" clears the drawn route. reset also removes
        /// the cached route and its origin.
        /// </summary>
        public async Task CustomMap_ClearRoute(bool reset = false)
        {
            LoggerService.Trace("Clean map route", new LoggerData { Level = "info", Type = "manual" });
            MessagingCenter.Send<IEnumerable<ILocation>>(new List<ILocation>(), "RouteToScooterLoaded");

            if (reset)
            {
                // https://github.com/reactiveui/Akavache/issues/781
                await BlobCache.LocalMachine.InvalidateObject<LatLongLocation>("origin_for_map_route");

                // https://github.com/reactiveui/Akavache/issues/781
                await BlobCache.LocalMachine.InvalidateObject<IEnumerable<LatLongLocation>>("current_map_route");
            }
        }

        /// <summary>
        /// Draws a walking route only for distances from 100 to 1000 m. If the origin is within 100
        /// m of the cached origin, the cached route is sent instead of a new request: moving 60 m
        /// reuses it, moving 150 m fetches a new one. The first route's overview polyline is
        /// decoded, and the route and its origin are cached for 16 minutes.
        /// </summary>
        public async Task CustomMap_DrawRoute(ILocation origin, ILocation destination)
        {
            try
            {
                // Routes are only drawn between 100m and 1km, closer than 100m we are usually next to the origin
                var distance = MapHelper.CalculateDistance(origin, destination, MapHelper.DistanceUnit.Meters);

                if (distance < 100 || distance > 1000)
                {
                    return;
                }

                var currentMapOrigin = await BlobCache.LocalMachine.GetObject<LatLongLocation>("origin_for_map_route").Catch(Observable.Return(new LatLongLocation()));

                if (!currentMapOrigin.IsNullOrEmpty() && MapHelper.CalculateDistance(origin, currentMapOrigin, MapHelper.DistanceUnit.Meters) < 100)
                {
                    var currentMapRoute = await BlobCache.LocalMachine.GetObject<IEnumerable<LatLongLocation>>("current_map_route").Catch(Observable.Return(new List<LatLongLocation>()));

                    MessagingCenter.Send<IEnumerable<ILocation>>(currentMapRoute, "RouteToScooterLoaded");
                    return;
                }

                LoggerService.Trace("Update map route", new LoggerData { Level = "info", Type = "manual" });

                var response = await _googleMapsService.GetDirections(origin, destination);
                IEnumerable<ILocation> coordinatesToDraw = new List<ILocation>();

                if (response.Routes.Count > 0)
                {
                    var route = response.Routes[0];
                    var polyline = route.OverviewPolyline;
                    coordinatesToDraw = GoogleMapsHelper.DecodePolyline(polyline.Points);
                }

                MessagingCenter.Send(coordinatesToDraw, "RouteToScooterLoaded");

                // https://github.com/reactiveui/Akavache/issues/781
                await BlobCache.LocalMachine.InsertObject("current_map_route", coordinatesToDraw, TimeSpan.FromMinutes(16));

                // https://github.com/reactiveui/Akavache/issues/781
                await BlobCache.LocalMachine.InsertObject<ILocation>("origin_for_map_route", new LatLongLocation(origin.Latitude, origin.Longitude), TimeSpan.FromMinutes(16));
            }
            catch (Exception ex)
            {
                await LoggerService.SendReport(ex, "DrawRoute");
            }
        }

        /// <summary>
        /// Restores the status bar and the title for the current status after the chat closes;
        /// Suspended keeps the current title.
        /// </summary>
        public void ChangeTitleFromChat()
        {
            UpdateStatusBarBasedOnSignupProgress();

            switch (_globalStatus.status)
            {
                case AvailableStatus.Ready:
                case AvailableStatus.Guest:
                    Title = "Elige tu scooter";
                    break;

                case AvailableStatus.Booking:
                    Title = "Tu scooter te espera";
                    break;

                case AvailableStatus.Riding:
                    Title = "Viajando";
                    break;

                case AvailableStatus.Suspended:
                    break;
            }
        }

        #endregion


        #region Videos List Screen
        public bool ButtonHowToUseVisibility
        {
            get
            {
                return _buttonHowToUseVisibility;
            }
            set
            {
                SetProperty(ref _buttonHowToUseVisibility, value);
            }
        }

        /// <summary>
        /// _isLoadingVideosList drops taps while the walkthrough modal is opening, and CanExecute
        /// reports the same flag.
        /// </summary>
        public ICommand SeeVirtualTrainingCommand
        {
            get
            {
                return new Command(async () =>
                {
                    if (_isLoadingVideosList)
                    {
                        return;
                    }

                    _isLoadingVideosList = true;
                    await SeeVirtualTrainingAsync();
                    _isLoadingVideosList = false;
                }, () => !_isLoadingVideosList);
            }
        }

        async Task SeeVirtualTrainingAsync()
        {
            await NavigationService.NavigateToModalAsync<WalkthroughViewModel>();
        }
        #endregion


        #region Private Methods
        /// <summary>
        /// Sends the messaging token once per install, and only when a token and a ClientId exist.
        /// On failure the sent flag is reset and the method calls itself, up to 3 attempts in all
        /// (1, 2, 3), before reporting.
        /// </summary>
        async Task SendFirebaseRegistrationToken(int attempts = 1)
        {
            try
            {
                var firebaseToken = NotificationService.GetToken();

                if (!string.IsNullOrEmpty(firebaseToken) && !AppSettings.FirebaseTokenAlreadySent && !string.IsNullOrEmpty(AppSettings.ClientId))
                {
                    await _firebaseService.SaveFireBaseToken(AppSettings.ClientId, firebaseToken);
                    AppSettings.FirebaseTokenAlreadySent = true;
                }
            }
            catch (Exception ex)
            {
                AppSettings.FirebaseTokenAlreadySent = false;

                if (attempts < 3)
                {
                    attempts++;
                    await SendFirebaseRegistrationToken(attempts);
                }
                else
                {
                    await LoggerService.SendReport(ex, "SaveFireBaseToken");
                }
            }
        }

        async Task SendUpdateDeviceInfo(int attempts = 1)
        {
            try
            {
                // Sent on the first launch of each build, or until an earlier attempt succeeded.
                // Failures retry like the token method, up to 3 attempts.
                if (VersionTracking.IsFirstLaunchForCurrentBuild || (!AppSettings.UpdateDeviceInfoAlReadySent))
                {
                    await _profileService.UpdateDeviceInfo();
                    AppSettings.UpdateDeviceInfoAlReadySent = true;
                }
            }
            catch (Exception ex)
            {
                AppSettings.UpdateDeviceInfoAlReadySent = false;

                if (attempts < 3)
                {
                    attempts++;
                    await SendUpdateDeviceInfo(attempts);
                }
                else
                {
                    await LoggerService.SendReport(ex, "UpdateDeviceInfo");
                }
            }
        }

        /// <summary>
        /// The server call is not awaited, so the tour is marked completed locally at once,
        /// whatever the server returns.
        /// </summary>
        void SaveTourCompleted()
        {
            var saveTourTask = _profileService.SaveTourCompleted().ConfigureAwait(false);
            AppSettings.FirstTourCompleted = true;
            System.Console.WriteLine(saveTourTask);
        }
        #endregion
    }
}
