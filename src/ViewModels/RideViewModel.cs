/*
 * Runs the screen for a ride in progress on top of the shared MainMapViewModel. InitializeAsync
 * takes a UserStatus carrying the ride, starts a 5-second display timer, hooks a location callback
 * and prepares the scooter controller. Turn-on, stop and finish requests all pass through
 * UpdateIgnitionStateAsync, which records the last command so that an unconfirmed result can later
 * be settled by hand through FinishIgnitionCommand or RetryIgnitionCommand. A ride closes either
 * through FinishRideCommand, which turns the scooter off and asks in a dialog where it is left, or
 * through PrepareToFinishRideCommand, destination picking and FinishOnServerAndUpdateUI. Both
 * routes end in UpdateViewAndSettingsAfterFinishRide, whose last step, ReleaseRideTimer, clears
 * all ride state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using Akavache;
using Zalraria.Extensions;
using Zalraria.Helpers;
using Zalraria.Models;
using Zalraria.Models.Signup;
using Zalraria.Services.Ecometrics;
using Zalraria.Services.Location;
using Zalraria.Services.Logger;
using Zalraria.Services.Mapbox;
using Zalraria.Services.Popup;
using Zalraria.Services.Profile;
using Zalraria.Services.Bluetooth.Exceptions;
using Zalraria.Services.Request.Exceptions;
using Zalraria.Services.Ride;
using Zalraria.Services.ScooterController;
using Zalraria.ViewModels.Base;
using Zalraria.Views;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Essentials;

namespace Zalraria.ViewModels
{
    /// <summary>
    /// Most commands here guard against overlap with the shared TaskNotifier.IsRunning flag and
    /// show progress through IsBusy. Every early return must clear both flags, or every command
    /// whose CanExecute reads TaskNotifier.IsRunning stays disabled.
    /// </summary>
    public class RideViewModel : BaseViewModel
    {
        /// <summary>
        /// Per-ride gates for the onboarding popups, all set to true again by InitializeAsync. The
        /// ride-buttons and finish-ride flags are cleared by the command that showed their popup,
        /// so each of those popups takes over a command at most once per ride, even while
        /// AppSettings.TourOnRideCompleted stays false.
        /// </summary>
        private bool _checkDisplayExplanationRideStart = true;
        private bool _checkDisplayExplanationRideButtons = true;
        private bool _checkDisplayExplanationFinishRide = true;
        private bool _checkDisplayExplanationRideStop = true;

        private IScooterControllerService _scooterController;
        private ILocationService _locationService;
        private IEcometricsService _ecometricsService;
        private IRideService _rideService;
        private IProfileService _profileService;
        private IMapboxService _mapboxService;
        private IPopupService _popupService;
        /// <summary>
        /// Set by InitializeAsync from the navigation data and set to null by ReleaseRideTimer.
        /// Code that dereferences _userStatus or _ride assumes it runs between those two calls.
        /// </summary>
        private UserStatus _userStatus;
        private Models.Ride _ride;
        /// <summary>
        /// Refreshes RideTimerDisplay every 5000 ms. It exists only while a ride is active and is
        /// disposed of through ReleaseRideTimer.
        /// </summary>
        private Timer _rideTimer;

        /// <summary>
        /// The station or polygon the ride will be closed at. FinishRideOnServer sends its
        /// Properties.Id, so it must be set before that call. It is chosen by
        /// IdentifyPlaceWhereFinishRide, by ExecutePrepareToFinishRideAsync when only one kind of
        /// destination exists, or by ExecutePickDestinationAsync.
        /// </summary>
        private MapFeature _finalDestination;
        /// <summary>
        /// A station the server refused with InvalidOperationException. The next GetDestinations or
        /// IdentifyPlaceWhereFinishRide looks for features whose ParentFeatureId equals its Id and
        /// then sets it back to null.
        /// </summary>
        private MapFeature _fullStation;
        /// <summary>
        /// The feature whose polygon contains the final location, found by GetDestinations or
        /// IdentifyPlaceWhereFinishRide. Null when the location lies outside every polygon checked.
        /// </summary>
        private MapFeature _destinationPolygon;

        private bool _bluetoothConnectorOn;
        /// <summary>
        /// Guards FinishRideCommand against re-entry. A tap that arrives while a finish is still
        /// running returns at once.
        /// </summary>
        private bool _finishCommandUse;
        /// <summary>
        /// The last ignition action sent to the scooter. It tells the confirmation popup which
        /// texts to show, and tells FinishIgnitionCommand and RetryIgnitionCommand which action to
        /// confirm or repeat.
        /// </summary>
        private CommandInExecution _latestIgnitionCommand;

        private bool _showStationPickedFrame;
        private bool _showPolygonPickedFrame;

        private bool _finishOnStationMode;
        private bool _finishOnFreeFloatPolygonMode;
        private string _destinationAddress;
        private MapFeature _destinationStation;

        private string _recommendationImageSource;
        
        private bool _isReadyToFinishRide;

        private string _rideTimerDisplay;

        private bool _scooterOn;
        private bool _changeTelematicsVisible;
        private string _iconTelematics;

        /// <summary>
        /// True while the rider has to confirm the scooter's ignition state by hand.
        /// </summary>
        private bool _helpForNoConfirmationIgnitionState;

        /// <summary>
        /// Resolved from the Locator on every access. All map state this class reads or changes
        /// (selected scooter, pins, title, activity flags) therefore lives in that shared view
        /// model, not here.
        /// </summary>
        MainMapViewModel _mainMapVM => Locator.Instance.Resolve<MainMapViewModel>();


        /// <summary>
        /// Only stores the services. Ride state comes later, from InitializeAsync.
        /// </summary>
        public RideViewModel(ILocationService locationService, IEcometricsService ecometricsService, IRideService rideService, IProfileService profileService, IMapboxService mapboxService, IPopupService popupService, IScooterControllerService scooterControllerService) : base()
        {
            _scooterController = scooterControllerService;
            _locationService = locationService;
            _ecometricsService = ecometricsService;
            _rideService = rideService;
            _profileService = profileService;
            _mapboxService = mapboxService;
            _popupService = popupService;
        }

        /// <summary>
        /// Each write is also saved to AppSettings as an int, so a pending command survives a
        /// restart. InitializeAsync reads it back only when HelpForNoIgnitionStateConfirmed was
        /// saved as true.
        /// </summary>
        CommandInExecution LatestIgnitionCommand
        {
            get { return _latestIgnitionCommand; }
            set
            {
                _latestIgnitionCommand = value;
                AppSettings.LatestIgnitionCommand = (int)value;
            }
        }


        public bool ShowStationPickedFrame
        {
            get { return _showStationPickedFrame; }
            set { SetProperty(ref _showStationPickedFrame, value); }
        }

        public bool ShowPolygonPickedFrame
        {
            get { return _showPolygonPickedFrame; }
            set { SetProperty(ref _showPolygonPickedFrame, value); }
        }

        public bool FinishOnStationMode
        {
            get { return _finishOnStationMode; }
            set { SetProperty(ref _finishOnStationMode, value); }
        }

        public bool FinishOnFreeFloatPolygonMode
        {
            get { return _finishOnFreeFloatPolygonMode; }
            set { SetProperty(ref _finishOnFreeFloatPolygonMode, value); }
        }

        public string DestinationAddress
        {
            get { return _destinationAddress; }
            set { SetProperty(ref _destinationAddress, value); }
        }

        public MapFeature DestinationStation
        {
            get { return _destinationStation; }
            set { SetProperty(ref _destinationStation, value); }
        }

        public string RecommendationImageSource
        {
            get { return _recommendationImageSource; }
            set { SetProperty(ref _recommendationImageSource, value); }
        }

        public bool IsReadyToFinishRide
        {
            get { return _isReadyToFinishRide; }
            set { SetProperty(ref _isReadyToFinishRide, value); }
        }

        public string RideTimerDisplay
        {
            get { return _rideTimerDisplay; }
            set { SetProperty(ref _rideTimerDisplay, value); }
        }

        public bool ScooterOn
        {
            get { return _scooterOn; }
            set { SetProperty(ref _scooterOn, value); }
        }

        public bool ChangeTelematicsVisible
        {
            get { return _changeTelematicsVisible; }
            set { SetProperty(ref _changeTelematicsVisible, value); }
        }

        public string IconTelematics
        {
            get { return _iconTelematics; }
            set { SetProperty(ref _iconTelematics, value); }
        }

        /// <summary>
        /// Saved to AppSettings on every set. While true it blocks finishing the ride behind
        /// another command, makes SendToEcometrics report sync_required, and skips the extra event
        /// reports after turn-on and turn-off.
        /// </summary>
        public bool HelpForNoIgnitionStateConfirmed
        {
            get { return _helpForNoConfirmationIgnitionState; }
            set
            {
                SetProperty(ref _helpForNoConfirmationIgnitionState, value);
                AppSettings.NoIgnitionStateConfirmed = value;
            }
        }
        
        /// <summary>
        /// Sent with the finish request by FinishRideOnServer. InitializeAsync resets it to null so
        /// that a new ride never reuses a photo from an earlier one.
        /// </summary>
        public string ImageAtFinishRide_B64 { get; set; }


        void SetValuesActivity(bool value)
        {
            InActivity = value;
            IsBusy = value;
        }

        /// <summary>
        /// navigationData must be a UserStatus whose Ride is set; _userStatus and _ride are
        /// dereferenced right away. The order matters: ignition settings are restored before the
        /// controller is initialized, because Initialize receives the pending-confirmation flag.
        /// Only after that are the rider's prompts and the automatic turn-on run.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            LoggerService.Trace("Inicializando Viaje...", new LoggerData { Level = "debug", Type = "navigation" });
            ImageAtFinishRide_B64 = null;

            _userStatus = navigationData as UserStatus;
            _ride = _userStatus.Ride;

            // Only the message NewRideCreated counts as a new ride. Any other message is treated
            // as resuming an existing one, and the scooter's reported ignition is used.
            bool isNewRide = _userStatus.Message.Equals("NewRideCreated");

            //Set scooter ride
            _mainMapVM.ScooterSelected = _ride.Scooter;
            _mainMapVM.FromStation = _ride.FromStation;

            //Get config for Ride
            HelpForNoIgnitionStateConfirmed = AppSettings.NoIgnitionStateConfirmed;
            

            // A command is restored only when a manual confirmation was still pending. Otherwise
            // no command is considered in progress.
            if (HelpForNoIgnitionStateConfirmed)
            {
                LatestIgnitionCommand = (CommandInExecution)AppSettings.LatestIgnitionCommand;
            } else
            {
                LatestIgnitionCommand = CommandInExecution.None;
            }

            //Set timer
            if (_rideTimer == null)
            {
                // Created once per ride, because ReleaseRideTimer sets the field back to null. The
                // direct call fills RideTimerDisplay immediately instead of leaving it empty until
                // the first Elapsed event after 5000 ms.
                _rideTimer = new System.Timers.Timer(5000);
                _rideTimer.Elapsed += HandleRideTimerElapsed;
                _rideTimer.Enabled = true;
                HandleRideTimerElapsed(this, null);
            }

            // Hides the free-float and parked pins while riding and re-adds the ride's scooter in
            // the ScooterBack style. The cast assumes that every pin's Tag holds a MapFeatureType.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                var listParkingsToRemove = _mainMapVM.Pins.Where(p =>
                    (MapFeatureType) p.Tag == MapFeatureType.FreeFloat ||
                    (MapFeatureType) p.Tag == MapFeatureType.Parked).ToList();
                _mainMapVM.CustomMap_RemovePins(listParkingsToRemove);
                _mainMapVM.CustomMap_AddPin(_mainMapVM.ScooterSelected, MapFeaturePinStyle.ScooterBack);
            });

            _mainMapVM.Title = "Viajando";

            // A new ride starts in DiscoveringTelematics. A resumed ride uses the scooter's
            // reported ignition, and an Ignition of 0 is stored as PoweredOff.
            if (isNewRide)
            {
                AppSettings.ScooterIgnitionStatus = (int)IgnitionState.DiscoveringTelematics;
            }
            else
            {
                //If the state can't be known, it's asumed as Off
                AppSettings.ScooterIgnitionStatus = (int)_ride.Scooter.Properties.Ignition == 0 ? (int) IgnitionState.PoweredOff : (int) _ride.Scooter.Properties.Ignition;
            }

            //Update view on Scooter State
            ScooterOn = AppSettings.ScooterIgnitionStatus == (int) IgnitionState.PoweredOn;

            // Has to run before any ignition command, since it gives the controller the scooter,
            // the ride Id and whether a confirmation is pending.
            await _scooterController.Initialize(_ride.Scooter, _ride.Id, HelpForNoIgnitionStateConfirmed);

            // The leg-cover help button is shown only for scooters whose LegCover property is
            // true.
            ButtonLegCoverVisibility = false;
            if (_ride.Scooter.Properties.LegCover)
            {
                ButtonLegCoverVisibility = true;
            }

            LoggerService.Trace($"Telematica para viaje : {_scooterController.Telematics}", new LoggerData { Level = "debug", Type = "on ride" });

            // On each position change, and only while the scooter is on, UpdateMapOnRide(true)
            // copies the phone's location into the scooter's coordinate and recentres the map.
            // While the scooter is off, position changes leave the map alone.
            _locationService.ActionOnPositionChanged = async () =>
            {
                if (ScooterOn)
                {
                    //Update position
                    await UpdateMapOnRide(true);
                }
            };
            // Switches the shared map to the on-ride layout before any of the prompts below
            // appear.
            _mainMapVM.UpdateCurrentRideView(RideViews.ScooterOnRide);


            //Notification on Ride: Battery
            NotificationService.ClearNotifications();
            // Range is compared against 5. A scooter reporting 4.2 triggers the low-battery
            // notification, while one reporting 5 or more does not.
            var remainingRangeKm = _mainMapVM.ScooterSelected.Properties.Range;
            if (remainingRangeKm < 5)
            {
                NotificationService.Notify("Zalraria",
                    "Ojo, a tu scooter le quedan menos de 5 km de batería, revisa que te alcance hasta tu destino.",
                    false);
            }

            // Replaces the notifications cleared above with the persistent on-ride one.
            ShowOnRideNotification();

            // The rider's prompts run one after another, since each is awaited. The first-ride
            // notice, the GPS-telematics onboarding and the automatic turn-on therefore never
            // overlap.
            if (isNewRide)
            {
                // Show first ride alert
                if (_userStatus.RideCount == 0)
                {
                    // Shown only when RideCount is 0, that is, on the user's first ride.
                    await DialogService.ShowAlertAsync("Validamos tu método de pago con una preautorización de hasta $200 pesos, reembolsables al momento.", "Aviso", "OK");
                }

                // Show duplobike ride alert
                if (_ride.Scooter.Properties.Telematics == Services.Models.Telematics.GPS)
                {
                    // Only scooters with GPS telematics get this onboarding, and
                    // DisplayOnboardingDuplo limits it further by ride count.
                    await DisplayOnboardingDuplo();
                }

                //if user is very closer to station, so start on it
                if (_mainMapVM.ScooterSelected != null)
                {
                    // When the phone is within 50 m of the scooter, the scooter is turned on
                    // without a tap. At 30 m TurnOnScooterAsync runs; at 80 m the rider has to
                    // press the turn-on button. A null location skips this step.
                    var location = await _locationService.GetCurrentLocation(false);

                    if (location != null)
                    {
                        var distance = MapHelper.CalculateDistance(location,
                            _mainMapVM.ScooterSelected.Geometry.Coordinates[0], MapHelper.DistanceUnit.Meters);

                        if (distance < 50)
                        {
                            _mainMapVM.InActivity = false;
                            await TurnOnScooterAsync();
                        }
                    }
                }
            } 
            else
            {
                // On a resumed ride the map is refreshed without moving the scooter to the phone.
                // A confirmation that was pending before the restart is shown again, with texts
                // chosen from the restored LatestIgnitionCommand.
                await UpdateMapOnRide(false);
                // Show popup to allow manual ignition
                if (HelpForNoIgnitionStateConfirmed)
                    await DisplayIgnitionInconsistencyAlertAsync();
            }

            //Onboarding
            _checkDisplayExplanationRideStart = true;
            // Re-arms the onboarding gates for this ride. Whether a popup actually shows still
            // depends on AppSettings.TourOnRideCompleted.
            _checkDisplayExplanationRideButtons = true;
            _checkDisplayExplanationFinishRide = true;

        }



        async Task DisplayOnboardingDuplo()
        {
            try
            {
                // Shown until CountDuploRides reaches 3. UpdateViewAndSettingsAfterFinishRide
                // increments that count after each finished GPS-telematics ride. Popup errors are
                // only logged and never stop the ride from starting.
                if (AppSettings.CountDuploRides < 3)
                {
                    await _popupService.DisplayOnboardingDuplo();
                } 

            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                await LoggerService.SendReport(e,new []{"DisplayOnboardingDuplo"});
            }
        }

        /// <summary>
        /// Returns true when the ride-buttons popup was shown, telling the caller to stop its
        /// action there. It always returns false once TourOnRideCompleted is set.
        /// </summary>
        async Task<bool> DisplayExplanationRideButtons()
        {
            if (!AppSettings.TourOnRideCompleted)
            {
                await DisplayOnBoardingPopup("popupEnViaje");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shows an image popup with an empty second argument. onClose, when given, is the command
        /// run as the popup closes.
        /// </summary>
        async Task DisplayOnBoardingPopup(string imageToDisplay, ICommand onClose = null)
        {
            await _popupService.DisplayImagePopup(imageToDisplay, "", onClose);
        }

        /// <summary>
        /// When showExplanationButtons is true, it shows the ride-buttons image first and chains
        /// the finish-ride image through onClose, so both explanations appear in a row. Otherwise
        /// only the finish-ride image is shown. Returns true when something was shown, so the
        /// caller cancels the finish.
        /// </summary>
        async Task<bool> DisplayExplanationFinishRide(bool showExplanationButtons)
        {
            if (!AppSettings.TourOnRideCompleted)
            {
                
                string imageDisplay = "popupTerminarViaje";
                Command onClose = null;
                if (showExplanationButtons)
                {
                    onClose = new Command(() => 
                    {
                        // The chained popup is opened on the main thread, because the close
                        // command may be run from wherever the popup service raises it.
                        Device.BeginInvokeOnMainThread(async () => {
                            await DisplayOnBoardingPopup("popupTerminarViaje");
                        });
                    });
                    imageDisplay = "popupEnViaje";
                }
                
                await DisplayOnBoardingPopup(imageDisplay, onClose);

                return true;
            }
            return false;
        }

        async Task<bool> DisplayExplanationRideStop()
        {
            // Same convention as the other explanation methods: true means a message was shown and
            // the caller should stop.
            if (!AppSettings.TourOnRideCompleted)
            {
                await _popupService.DisplayMessagePopup(title: "Parada", message: "Se apagará tu scooter, tu tiempo sigue corriendo.");
                

                return true;
            }
            return false;
        }

        /// <summary>
        /// Created once and cached. It can run only while no other TaskNotifier-guarded command is
        /// running.
        /// </summary>
        public ICommand TurnOnScooterCommand => _TurnOnScooterCommand ?? (_TurnOnScooterCommand = new Command(async () => await ExecuteTurnOnScooterAsync(), () => !TaskNotifier.IsRunning));
        private ICommand _TurnOnScooterCommand;

        /// <summary>
        /// Sets and clears the shared busy flags around the turn-on. TurnOnScooterAsync is also
        /// called directly by InitializeAsync, which does not set these flags.
        /// </summary>
        async Task ExecuteTurnOnScooterAsync()
        {
            TaskNotifier.IsRunning = true;
            IsBusy = true;
            await TurnOnScooterAsync();
            IsBusy = false;
            TaskNotifier.IsRunning = false;

        }

        /// <summary>
        /// LatestIgnitionCommand is set before the command is sent. If the result cannot be
        /// confirmed, the popup and RetryIgnitionCommand then know that a turn-on has to be
        /// confirmed or repeated.
        /// </summary>
        async Task TurnOnScooterAsync()
        {
            LatestIgnitionCommand = CommandInExecution.TurnOn;
            FloatingMessageBar.Show(FloatingMessageType.ConnectingToScooter);
            LoggerService.Trace("Turn on scooter", new LoggerData { Level = "debug", Type = "navigation" });
            var stopwatch = Stopwatch.StartNew();
            await UpdateIgnitionStateAsync(IgnitionState.PoweredOn);
            stopwatch.Stop();
            // The extra event report is fire-and-forget and runs only when no manual confirmation
            // is pending; its success value compares the controller's state with PoweredOn.
            if (_bluetoothConnectorOn && !HelpForNoIgnitionStateConfirmed)
                Task.Run(async () =>
                {
                    await SendToEcometrics(EcometricsEventName.TurnOnScooter, _ride.Id, _ride.Scooter.Properties.Id,
                        _scooterController.IgnitionState == IgnitionState.PoweredOn, 1);
                }).ConfigureAwait(false);

            // The on-ride notification is refreshed only while the user's status is Riding.
            if (_userStatus != null && _userStatus.status == AvailableStatus.Riding)
            {
                ShowOnRideNotification();
            }
            FloatingMessageBar.Hide();

        }

        #region MakeStopCommand
        /// <summary>
        /// Created once and cached. It is also run by RetryIgnitionCommand when a stop has to be
        /// repeated.
        /// </summary>
        public ICommand MakeStopCommand => _makeStopCommand ?? (_makeStopCommand = new Command(async () => await ExecuteMakeStopAsync(), () => !TaskNotifier.IsRunning));
        ICommand _makeStopCommand;

        /// <summary>
        /// A stop runs in three stages: the first press of a ride may only show the button
        /// explanation, then the phone's location has to be good enough, and only then is the
        /// scooter turned off. Every exit clears IsBusy and TaskNotifier.IsRunning.
        /// </summary>
        async Task ExecuteMakeStopAsync()
        {
            TaskNotifier.IsRunning = true;
            IsBusy = true;

            // A local copy, so that the field is cleared only when the popup was actually shown.
            // If the tour is already completed, DisplayExplanationRideButtons returns false and
            // the stop goes on.
            var checkDisplayExplanationRideButtons = _checkDisplayExplanationRideButtons;
            if (checkDisplayExplanationRideButtons)
                checkDisplayExplanationRideButtons = await DisplayExplanationRideButtons();
            if (checkDisplayExplanationRideButtons)
                {
                    _checkDisplayExplanationRideButtons = false;
                    IsBusy = false;
                    TaskNotifier.IsRunning = false;
                    return;
                }
                
            

            FloatingMessageBar.Show(FloatingMessageType.UpdatingUserLocation);
            var userLocation = await _locationService.GetCurrentLocation(true);
            // A fix less precise than 200 m stops the stop. Accuracy 250 shows the location alert,
            // and Accuracy 40 continues to the turn-off.
            if (userLocation == null || userLocation.Accuracy > 200)
            {
                await DialogService.ShowAlertAsync("Tuvimos problemas para obtener tu ubicación. Intenta de nuevo y revisa que los Servicios de Ubicación estén en modo Alta Precisión.", "Tu ubicación", "OK");
                IsBusy = false;
                TaskNotifier.IsRunning = false;
                FloatingMessageBar.Hide();
                return;
            }

             

            FloatingMessageBar.Show(FloatingMessageType.ConnectingToScooter);
            LoggerService.Trace("Make stop", new LoggerData { Level = "debug", Type = "navigation" });

            // Recorded as DoStop, so the confirmation popup asks whether the scooter is off and a
            // retry runs MakeStopCommand again.
            LatestIgnitionCommand = CommandInExecution.DoStop;
            await TurnOffScooterAsync(EcometricsEventName.TurnOffScooterAndMakeStop);
            ShowOnStopNotification();
            FloatingMessageBar.Hide();

            IsBusy = false;
            TaskNotifier.IsRunning = false;
        }

        /// <summary>
        /// The caller picks the event name, so stops and ride finishes are reported as different
        /// events even though both send the same PoweredOff request.
        /// </summary>
        async Task TurnOffScooterAsync(EcometricsEventName ecometricsEventName)
        {
            LoggerService.Trace("Turn off scooter", new LoggerData { Level = "debug", Type = "navigation" });            
            var stopwatch = Stopwatch.StartNew();
            await UpdateIgnitionStateAsync(IgnitionState.PoweredOff);
            stopwatch.Stop();
            // The extra event report is fire-and-forget and runs only when no manual confirmation
            // is pending.
            if (_bluetoothConnectorOn && !HelpForNoIgnitionStateConfirmed)
            {
                Task.Run(async () =>
                {
                    await SendToEcometrics(ecometricsEventName, _ride.Id, _ride.Scooter.Properties.Id,
                        _scooterController.IgnitionState == IgnitionState.PoweredOff, 1);
                }).ConfigureAwait(false);
            }
            
        }

        /// <summary>
        /// Notifies only when the controller already reports PoweredOff. After an unconfirmed stop
        /// the notice waits for the manual confirmation in ExecuteFinishIgnition.
        /// </summary>
        void ShowOnStopNotification()
        {
            if (_scooterController.IgnitionState == IgnitionState.PoweredOff)
                NotificationService.Notify("Zalraria", "Tu scooter está apagado. Recuerda que tu viaje sigue abierto :)", true);
        }

        void ShowOnRideNotification()
        {
            // Marked true, the same flag as the stop notice. It names the scooter by its display
            // telematics text.
            NotificationService.Notify("Zalraria", $"Estás viajando en el {_ride.Scooter.GetDisplayTelematics()}.", true);
        }

        

        /// <summary>
        /// Texts bound by NoIgnitionStateConfirmationView. DisplayIgnitionInconsistencyAlertAsync
        /// sets them before showing the view.
        /// </summary>
        public string TextIgnitionFailCommand
        {
            get { return _textIgnitionFailCommand; }
            set { SetProperty(ref _textIgnitionFailCommand, value); }
        }

        public string TextConfirmIgnitionCommand
        {
            get { return _textConfirmIgnitionCommand; }
            set { SetProperty(ref _textConfirmIgnitionCommand, value); }
        }

        public string TextNoConfirmIgnitionCommand
        {
            get { return _textNoConfirmIgnitionCommand; }
            set { SetProperty(ref _textNoConfirmIgnitionCommand, value); }
        }
        string _textIgnitionFailCommand;
        string _textConfirmIgnitionCommand;
        string _textNoConfirmIgnitionCommand;

        /// <summary>
        /// Chooses the popup texts from LatestIgnitionCommand. DoStop and FinishRide ask the rider
        /// to confirm the scooter is off, and TurnOn asks them to confirm it is on. With None the
        /// switch changes nothing and the previous texts remain.
        /// </summary>
        async Task DisplayIgnitionInconsistencyAlertAsync()
        {
            switch (LatestIgnitionCommand)
            {
                case CommandInExecution.DoStop:
                    TextIgnitionFailCommand = "Por favor revisa el tablero de tu scooter y confirma que está apagado.";
                    TextConfirmIgnitionCommand = "Sí, scooter apagado";
                    TextNoConfirmIgnitionCommand = "Reintentar";
                    break;

                case CommandInExecution.FinishRide:
                    TextIgnitionFailCommand = "Por favor revisa el tablero de tu scooter y confirma que está apagado.";
                    TextConfirmIgnitionCommand = "Sí, scooter apagado";
                    TextNoConfirmIgnitionCommand = "Reintentar";
                    break;

                case CommandInExecution.TurnOn:
                    TextIgnitionFailCommand = "Por favor revisa el tablero de tu scooter y confirma que está encendido.";
                    TextConfirmIgnitionCommand = "Sí, scooter encendido";
                    TextNoConfirmIgnitionCommand = "Reintentar";
                    break;
            }

            try
            {
                // The view binds to this instance, so its texts and its confirm and retry actions
                // come from the properties and commands here.
                var popupContent = new NoIgnitionStateConfirmationView
                {
                    BindingContext = this
                };

                // The popup has no close button. FinishIgnitionCommand and RetryIgnitionCommand
                // each close it with ClosePopup, and ContactUsCommand closes it after opening the
                // support page.
                await _popupService.DisplayViewPopup(new PopupView{ View = popupContent, HasButtonClose=false});
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                await LoggerService.SendReport(e, "DisplayViewPopup");
                // If the popup cannot be shown, the error is reported and the rider sees a short
                // toast. HelpForNoIgnitionStateConfirmed stays as it was.
                DialogService.ShowToast("Ocurrió un error.");
            }
        }
        #endregion

        #region FinishIgnitionCommand
        /// <summary>
        /// Run when the rider confirms the scooter state by hand.
        /// </summary>
        public ICommand FinishIgnitionCommand => _finishIgnitionCommand ?? (_finishIgnitionCommand = new Command(async() => await ExecuteFinishIgnition()));
        ICommand _finishIgnitionCommand;

        /// <summary>
        /// Closes the popup, then forces the controller state that matches the pending command. For
        /// FinishRide only the state is set; the ride itself closes on the next FinishRideCommand,
        /// which then finds the scooter PoweredOff and goes straight to FinishRide.
        /// </summary>
        async Task ExecuteFinishIgnition()
        {
            await _popupService.ClosePopup();

            switch (LatestIgnitionCommand)
            {
                case CommandInExecution.DoStop:
                    LoggerService.Trace("Confirmacion manual parada", new LoggerData { Level = "debug", Type = "navigation" });
                    UpdateIgnitionStateByConfirmation(IgnitionState.PoweredOff, EcometricsEventName.TurnOffScooterAndMakeStop);
                    ShowOnStopNotification();
                    break;

                case CommandInExecution.TurnOn:
                    LoggerService.Trace("Confirmacion manual encender", new LoggerData { Level = "debug", Type = "navigation" });
                    UpdateIgnitionStateByConfirmation(IgnitionState.PoweredOn, EcometricsEventName.TurnOnScooter);
                    ShowOnRideNotification();
                    break;

                case CommandInExecution.FinishRide:
                    LoggerService.Trace("Confirmacion manual terminar viaje", new LoggerData { Level = "debug", Type = "navigation" });
                    UpdateIgnitionStateByConfirmation(IgnitionState.PoweredOff, EcometricsEventName.TurnOffScooterAndFinishRide);
                    break;
            }
            // Clearing the flag here allows finishing the ride again and returns later events to
            // success or failed reports.
            HelpForNoIgnitionStateConfirmed = false;

        }

        /// <summary>
        /// The handler is attached only around this call, so the map refresh is tied to this update
        /// and the handler is not left attached afterwards. The event report runs in the background
        /// and compares the controller's state with the confirmed state.
        /// </summary>
        void UpdateIgnitionStateByConfirmation(IgnitionState ignitionState, EcometricsEventName ecometricsEventName)
        {
            _scooterController.IgnitionStateChanged += HandleIgnitionStateChanged;
            _scooterController.UpdateIgnitionState(ignitionState);
            _scooterController.IgnitionStateChanged -= HandleIgnitionStateChanged;

            Task.Run(async () =>
            {
                await SendToEcometrics(ecometricsEventName, _ride.Id, _ride.Scooter.Properties.Id, _scooterController.IgnitionState == ignitionState);
            }).ConfigureAwait(false);

        }

        #endregion

        #region Cancel ignition command
        /// <summary>
        /// Run when the rider chooses to retry instead of confirming.
        /// </summary>
        public ICommand RetryIgnitionCommand => _retryIgnitionCommand ?? (_retryIgnitionCommand = new Command(async () =>await ExecuteRetryIgnitionCommand()));
        ICommand _retryIgnitionCommand;

        /// <summary>
        /// The flag is cleared first, so that the repeated command is not blocked by its own
        /// pending confirmation; ExecuteFinishRideAsync, for example, checks the flag. Each retry
        /// runs through its ICommand, so the command's own guards and onboarding checks apply
        /// again.
        /// </summary>
        async Task ExecuteRetryIgnitionCommand()
        {
            await _popupService.ClosePopup();
            HelpForNoIgnitionStateConfirmed = false;

            switch (LatestIgnitionCommand)
            {
                case CommandInExecution.DoStop:
                    LoggerService.Trace("Reintentando apagar scooter", new LoggerData { Level = "debug", Type = "navigation" });
                    MakeStopCommand.Execute(null);
                    break;

                case CommandInExecution.TurnOn:
                    LoggerService.Trace("Reintentando encender scooter", new LoggerData { Level = "debug", Type = "navigation" });
                    TurnOnScooterCommand.Execute(null);
                    break;

                case CommandInExecution.FinishRide:
                    LoggerService.Trace("Reintentando terminar viaje", new LoggerData { Level = "debug", Type = "navigation" });
                    FinishRideCommand.Execute(null);
                    break;
            }
        }
        #endregion

        #region ContactUs
        public ICommand ContactUsCommand => _ContactUsCommand ?? (_ContactUsCommand = new Command(async () => await ExecuteContactUsCommand()));
        ICommand _ContactUsCommand;

        /// <summary>
        /// Opens the support page as a modal web view without action buttons and closes the current
        /// popup after navigation returns.
        /// </summary>
        async Task ExecuteContactUsCommand()
        {
            var webViewParams = new WebViewParams
            {
                Title = "",
                Url = "https://help.example/chat-de-soporte-desde-app",
                ActionsVisible = false
            };

            await NavigationService.NavigateToModalAsync<ExternalWebViewModel>(webViewParams);

            await _popupService.ClosePopup();
        }
        #endregion

        #region FinishRideCommand
        /// <summary>
        /// Guarded by _finishCommandUse instead of a CanExecute predicate, so it stays enabled but
        /// ignores taps while a finish is running. It sets InActivity around the work.
        /// </summary>
        public ICommand FinishRideCommand => _FinishRideCommand ?? (_FinishRideCommand = new Command(async () =>
        {
            if (_finishCommandUse) return;
            _finishCommandUse = true;
            InActivity = true;
            await ExecuteFinishRideAsync();
            InActivity = false;
            _finishCommandUse = false;
        }));
        ICommand _FinishRideCommand;

        /// <summary>
        /// Steps in order: the base CanExecute check, an optional explanation popup, a block while
        /// another command awaits confirmation, a turn-off if needed, then FinishRide only when the
        /// controller reports PoweredOff. If the turn-off returns Inconsistency, the popup appears,
        /// the state stays on and FinishRide is skipped until the rider confirms.
        /// </summary>
        async Task ExecuteFinishRideAsync()
        {
            if (!await CanExecute())
                return;
            
            // The ride-buttons flag is passed on, so a rider who has not yet seen the button
            // explanation gets both popups in a row and the finish is cancelled once.
            var checkExplanationFinishRide = _checkDisplayExplanationFinishRide;
            if (checkExplanationFinishRide)
                checkExplanationFinishRide = await DisplayExplanationFinishRide(_checkDisplayExplanationRideButtons);
            if (checkExplanationFinishRide)
            {
                _checkDisplayExplanationFinishRide = false;
                return;
            }

            LoggerService.Trace("Finish ride", new LoggerData { Level = "debug", Type = "navigation" });

            // Finishing is refused only when the pending confirmation belongs to TurnOn or DoStop.
            // A pending FinishRide, or None, may go on.
            if (HelpForNoIgnitionStateConfirmed && LatestIgnitionCommand != CommandInExecution.FinishRide && LatestIgnitionCommand != CommandInExecution.None)
            {
                DialogService.ShowToast("No puedes terminar tu viaje, hay una accion que no fue confirmada :)", 5000);
                return;
            }

            //Try to get last responses before finish ride
            if (_scooterController.IgnitionState != IgnitionState.PoweredOff)
            {
                // Recorded before the turn-off, so a failed confirmation offers the finish-ride
                // texts and a retry runs FinishRideCommand again.
                LatestIgnitionCommand = CommandInExecution.FinishRide;
                await TurnOffScooterAsync(EcometricsEventName.TurnOffScooterAndFinishRide);
            }

            if (_scooterController.IgnitionState == IgnitionState.PoweredOff)
            {
                await FinishRide();
            }

        }

        #endregion
        
        #region FinishRideAtDestinationCommand

        /// <summary>
        /// A new Command is built on every read of this property.
        /// </summary>
        public ICommand PrepareToFinishRideCommand => new Command(async() => await ExecutePrepareToFinishRideAsync(), () => !TaskNotifier.IsRunning);

        /// <summary>
        /// Prepares the photo-based finish: it checks the ride, resets the previous destination
        /// choice, refreshes the scooter's position, finds the destinations near the scooter (or
        /// near the phone), sets the finish modes and recommendation, then opens a photo screen.
        /// Every early return clears InActivity, IsBusy and TaskNotifier.IsRunning.
        /// </summary>
        async Task ExecutePrepareToFinishRideAsync()
        {
            IsBusy = true;
            _mainMapVM.InActivity = true;
            TaskNotifier.IsRunning = true;

            var canExecute = await CanExecuteRide();
            if (!canExecute)
            {
                _mainMapVM.InActivity = false;
                IsBusy = false;
                TaskNotifier.IsRunning = false;
                return;
            }

            //Reset values
            FinishOnStationMode = false;
            FinishOnFreeFloatPolygonMode = false;
            RecommendationImageSource = string.Empty;
            ShowPolygonPickedFrame = false;
            ShowStationPickedFrame = false;
            DestinationAddress = string.Empty;
            _finalDestination = null;
            _destinationStation = null;
            _destinationPolygon = null;

            // Same rule as in ExecuteFinishRideAsync: a pending TurnOn or DoStop confirmation
            // blocks preparing the finish.
            if (HelpForNoIgnitionStateConfirmed && LatestIgnitionCommand != CommandInExecution.FinishRide && LatestIgnitionCommand != CommandInExecution.None)
            {
                _mainMapVM.InActivity = false;
                IsBusy = false;
                TaskNotifier.IsRunning = false;

                await DialogService.ShowAlertAsync("Confirma que el scooter está apagado.", "¿Scooter apagado?", "OK");
                return;
            }

            var updated = default(MapFeature);
            try
            {
                // Takes the scooter's latest position from the controller. A result without
                // geometry keeps the current coordinate.
                updated = await _scooterController.GetScooterGeometry(_mainMapVM.ScooterSelected.Properties.Id);
                
                if (updated?.Geometry != null)
                {
                    _mainMapVM.ScooterSelected.Geometry.Coordinates[0] = updated.Geometry.Coordinates[0];
                }
            }
            catch (Exception ex)
            {
                // On failure the report runs in the background, the rider is told to refresh, and
                // the screen navigates back with all busy flags cleared.
                Task.Run(async () =>
                {
                    LoggerService.Trace("ScooterSelected", new LoggerData
                    {
                        Level = "info",
                        Type = "manual",
                        CustomData = new List<string>
                        {
                            $"ScooterSelected null = {_mainMapVM.ScooterSelected == null}",
                            $"updated null = {updated == null}"
                        }
                    });
                    await LoggerService.SendReport(ex, nameof(IScooterControllerService.GetScooterGeometry));
                });
                DialogService.ShowToast("Ocurrió un error. Da tap en \"Actualizar\" para continuar.");
                _mainMapVM.InActivity = false;
                IsBusy = false;
                TaskNotifier.IsRunning = false;
                await NavigationService.NavigateBackAsync();

                return;
            }
            
            // Destinations are first searched around the scooter's coordinate.
            await GetDestinations(_mainMapVM.ScooterSelected.Geometry.Coordinates[0]);

            if (DestinationStation == null && _destinationPolygon == null)
            {
                // Falls back to the phone's position when it is within 500 m plus its accuracy of
                // the scooter. With Accuracy 30 and a distance of 400 m, 400 < 530 and the search
                // is repeated there. A null location makes 500 + Accuracy null, so the comparison
                // is false and nothing is retried.
                var userLocation = await _locationService.GetCurrentLocation(false);
                var distUserScooter = MapHelper.CalculateDistance(userLocation, _mainMapVM.ScooterSelected.Geometry.Coordinates[0],
                    MapHelper.DistanceUnit.Meters);

                if (distUserScooter < 500 + userLocation?.Accuracy)
                {
                    await GetDestinations(userLocation);
                }

                // Still no station and no polygon: GPS details are reported in the background, the
                // rider is asked to move closer to a station or zone, and the preparation stops.
                if (DestinationStation == null && _destinationPolygon == null)
                {
                    try
                    {
                        Task.Run(async () =>
                        {
                            LoggerService.Trace("GPS Info",
                                new LoggerData
                                {
                                    Level = "info",
                                    Type = "manual",
                                    CustomData = new List<string>
                                    {
                                        $"User location: {userLocation?.Latitude},{userLocation?.Longitude} / Accuracy: {userLocation?.Accuracy}",
                                        $"Scooter location: {_mainMapVM.ScooterSelected.Geometry.Coordinates[0].Latitude},{_mainMapVM.ScooterSelected.Geometry.Coordinates[0].Longitude}",
                                        $"Distance user-scooter: {distUserScooter}",
                                        $"Ride ID: {_ride.Id}",
                                        $"Scooter #: {_ride.Scooter.Properties.Number}"
                                    }
                                });
                            await LoggerService.SendReport(new Exception("GPSErrorOnCalculatingDestination"), "GPS_Error");
                        });
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }

                    await DialogService.ShowAlertAsync("Acércate a una Estación o Zona Zalraria para terminar tu viaje.", "Fuera de Zona Zalraria", "OK");

                   
                    _mainMapVM.InActivity = false;
                    IsBusy = false;
                    TaskNotifier.IsRunning = false;
                    return;
                }

                // Refreshes the map after the fallback; while the scooter is on, this also moves
                // its coordinate to the phone's location.
                await UpdateMapOnRide(true);
            }

            // With both a station and a polygon, both modes are on and _finalDestination stays
            // null until the rider picks one through PickDestinationCommand. With only one kind,
            // it becomes the final destination directly.
            if (DestinationStation != null && _destinationPolygon != null)
            {
                FinishOnStationMode = true;
                FinishOnFreeFloatPolygonMode = true;
            }
            else if (DestinationStation != null && _destinationPolygon == null)
            {
                FinishOnStationMode = true;
                FinishOnFreeFloatPolygonMode = false;
                _finalDestination = DestinationStation;
            }
            else if (DestinationStation == null && _destinationPolygon != null)
            {
                FinishOnStationMode = false;
                FinishOnFreeFloatPolygonMode = true;
                _finalDestination = _destinationPolygon;
            }

            // The text goes to the description screen, and RecommendationImageSource is bound
            // separately. Both stay empty when only a non-charging station was found.
            var recommendationText = "";

            if (FinishOnFreeFloatPolygonMode)
            {
                // A charging station takes precedence only when station mode is also on and the
                // scooter has ChargingEnabled.
                if (FinishOnStationMode && DestinationStation != null && DestinationStation.Type == MapFeatureType.ChargingStation && _mainMapVM.ScooterSelected?.Properties.ChargingEnabled == true)
                {
                    RecommendationImageSource = "parking_recommendations_charging_station";
                    recommendationText = "Toma una foto de tu scooter estacionado correctamente conforme al reglamento de tránsito.";
                }
                else
                {
                    // Reads the docks cached under parkingDocks; a cache error or missing key
                    // becomes an empty list. A polygon with more than one dock gets the with-docks
                    // image: 2 docks show it, and 1 or 0 docks show the without-docks image.
                    var getLatestPolygons = await BlobCache.LocalMachine.GetObject<IEnumerable<ParkingDocks>>("parkingDocks")
                        .Catch(Observable.Return(new List<ParkingDocks>()));
                    var listPolygons = getLatestPolygons ?? new List<ParkingDocks>();
                    
                    if (listPolygons.Any())
                    {
                        var selected = listPolygons.FirstOrDefault(x => x.Polygon.UniqueId.Equals(_destinationPolygon?.UniqueId));
                        if (selected != null && selected.Docks.Count() > 1)
                        {
                            RecommendationImageSource = "parking_recommendations_with_docks";
                            recommendationText = "Toma una foto de tu scooter estacionado completamente dentro de un cajón azul para motos.";
                        }
                        else
                        {
                            RecommendationImageSource = "parking_recommendations_without_docks";
                            recommendationText = "Toma una foto de tu scooter estacionado correctamente conforme al reglamento de tránsito.";
                        }
                    }
                    else
                    {
                        RecommendationImageSource = "parking_recommendations_without_docks";
                        recommendationText = "Toma una foto de tu scooter estacionado correctamente conforme al reglamento de tránsito.";

                    }
                }
            }
            else if (DestinationStation != null && DestinationStation.Type == MapFeatureType.ChargingStation)
            {
                // Station-only finish at a charging station: charging-enabled scooters get the
                // charging image and a shorter text, and others the general parking advice.
                if (_mainMapVM.ScooterSelected?.Properties.ChargingEnabled == true)
                {
                    RecommendationImageSource = "parking_recommendations_charging_station";
                    recommendationText = "Tómale una foto a tu scooter.";
                }
                else
                {
                    RecommendationImageSource = "parking_recommendations_without_docks";
                    recommendationText = "Toma una foto de tu scooter estacionado correctamente conforme al reglamento de tránsito.";
                }
            }


            var permissionCamera = await PermissionsHelper.IsPermissionGranted(Plugin.Permissions.Abstractions.Permission.Camera);
            var permissionWriteExternalStorage = await PermissionsHelper.IsPermissionGranted(Plugin.Permissions.Abstractions.Permission.Storage);
            // Stays true for riders who have already finished at this kind of destination. Both
            // camera and storage permissions plus such a past ride lead straight to the photo
            // screen. Otherwise the description screen explains what to photograph and which
            // permissions are missing.
            var showPrevistaMessage = true;

            // DestinationsWithAtLeastOneRide is a comma-separated list appended by
            // UpdateViewAndSettingsAfterFinishRide. Contains checks substrings, so one earlier
            // entry of a kind is enough.
            var hasFinishedOnStationAndPolygon = AppSettings.DestinationsWithAtLeastOneRide.Contains("stationAndPolygon");
            var hasFinishedOnStationOnly = AppSettings.DestinationsWithAtLeastOneRide.Contains("stationOnly");
            var hasFinishedOnPolygonOnly = AppSettings.DestinationsWithAtLeastOneRide.Contains("polygonOnly");

            string additionalInfo = "Con tu scooter bien estacionado contribuyes a mantener una ciudad más agradable para ti y para todos.";

            // The charging text replaces the default only for a first station-only finish with a
            // charging-enabled scooter.
            if (FinishOnStationMode && !hasFinishedOnStationOnly)
            {
                if (_mainMapVM.ScooterSelected?.Properties.ChargingEnabled == true)
                {
                    additionalInfo = "Conectando tu scooter nos ayudas a mantenerlo con batería suficiente para su próximo viaje.";
                }
            }

            
            if (FinishOnStationMode && FinishOnFreeFloatPolygonMode && !hasFinishedOnStationAndPolygon)
            {
                showPrevistaMessage = false;
            }
            else if (FinishOnStationMode && !FinishOnFreeFloatPolygonMode && !hasFinishedOnStationOnly)
            {
                showPrevistaMessage = false;
            }
            else if (!FinishOnStationMode && FinishOnFreeFloatPolygonMode && !hasFinishedOnPolygonOnly)
            {
                showPrevistaMessage = false;
            }

            
            if (permissionCamera && permissionWriteExternalStorage && showPrevistaMessage)
            {
                await NavigationService.NavigateToModalAsync<FinishRideTakePhotoViewModel>(true);
            }
            else
            {
                // The list is read positionally by the target view model: camera permission,
                // recommendation text, additional info, storage permission.
                await NavigationService.NavigateToModalAsync<DescriptionTakePhotoViewModel>(new List<object> { permissionCamera, recommendationText, additionalInfo, permissionWriteExternalStorage });
            }
            
            _mainMapVM.InActivity = false;
            IsBusy = false;
            TaskNotifier.IsRunning = false;
        }

        #endregion

        /// <summary>
        /// A new Command is built on every read. It checks TaskNotifier.IsRunning again inside,
        /// since a tap can arrive after CanExecute was evaluated.
        /// </summary>
        public ICommand FinishRideAtDestinationCommand => new Command(async () =>
        {
            if (TaskNotifier.IsRunning)
                return;
            TaskNotifier.IsRunning = true;
            await ExecuteFinishRideAtDestinationAsync();
            TaskNotifier.IsRunning = false;
        }, () => !TaskNotifier.IsRunning);

        /// <summary>
        /// Requires a destination picked while the scooter is off, which is what sets
        /// IsReadyToFinishRide, and a non-null _finalDestination. Otherwise it returns, with a
        /// toast only for the missing destination.
        /// </summary>
        async Task ExecuteFinishRideAtDestinationAsync()
        {

            if (!IsReadyToFinishRide)
                return;

            if (_finalDestination == null)
            {
                DialogService.ShowToast("No encontramos una ubicación de destino permitida.");
                return;
            }

            IsBusy = true;
            FloatingMessageBar.Show(FloatingMessageType.FinishingRide);
            await FinishOnServerAndUpdateUI();
            IsBusy = false;
            FloatingMessageBar.Hide();
        }

        /// <summary>
        /// Raised after the server accepts the finish and before this view model resets its map and
        /// settings.
        /// </summary>
        public event AfterFinishRideOnServer OnAfterFinishRideOnServer;
        public delegate void AfterFinishRideOnServer();

        /// <summary>
        /// Public finish path that sends the scooter's own coordinate as the final location.
        /// Subscribers and the cleanup run only when the server call succeeds.
        /// </summary>
        public async Task FinishOnServerAndUpdateUI()
        {
            bool rideFinished = await FinishRideOnServer(_mainMapVM.ScooterSelected.Geometry.Coordinates[0]);
            if (rideFinished)
            {
                OnAfterFinishRideOnServer?.Invoke();
                await UpdateViewAndSettingsAfterFinishRide();
            }
        }

        /// <summary>
        /// Returns false when the ride is no longer valid or the request fails, and true otherwise.
        /// An InvalidOperationException is handled as a full station: the station is remembered in
        /// _fullStation, its virtual stations are shown and _finalDestination is cleared, so the
        /// next destination search offers one of that station's child features instead.
        /// </summary>
        async Task<bool> FinishRideOnServer(ILocation finalLocation)
        {
            bool result = true;
            try
            {
                var isValidRide = await CanExecuteRide();
                if (!isValidRide)
                {
                    return false;
                }

                FirebaseAnalyticsService.TrackRideComplete();
                await _rideService.FinishRide(_ride.Id, _finalDestination.Properties.Id, finalLocation, ImageAtFinishRide_B64);
               
            }
            catch (HttpRequestException httpEx)
            {
                await LoggerService.SendReport(httpEx, "api-zalraria");
                _mainMapVM.ShowScooterAtDestinationView = false;
                result = false;
                await DialogService.ShowAlertAsync(httpEx.Message, "¡Ups!", "OK");
            }
            catch (InvalidOperationException)
            {
                _fullStation = _finalDestination;
                _mainMapVM.ShowVirtualStations(_fullStation.Properties.Id);
                _finalDestination = null;
                _mainMapVM.ShowScooterAtDestinationView = false;
                result = false;
                await DialogService.ShowAlertAsync("Aplica Bótalo sin costo dejando el scooter en alguno de los pines blancos cercanos a la estación. No olvides estacionar correctamente el scooter.", "Estación llena", "OK");
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                await LoggerService.SendReport(e, nameof(FinishRideAtDestinationCommand));
                _mainMapVM.ShowScooterAtDestinationView = false;
                result = false;
                await DialogService.ShowAlertAsync("No pudimos completar esa petición.", "¡Ups!", "OK");
            }

            return result;
        }

        /// <summary>
        /// Runs once the server has closed the ride. ReleaseRideTimer comes last because it sets
        /// _ride to null, and the steps before it, AssignGlobalStatus among them, still read _ride.
        /// </summary>
        async Task UpdateViewAndSettingsAfterFinishRide()
        {
            // Counts finished GPS-telematics rides up to 3 and mirrors the count into
            // UserEssentialInfo.UserSettings. Once it reaches 3, DisplayOnboardingDuplo no longer
            // shows.
            if (_mainMapVM.ScooterSelected.Properties.Telematics == Services.Models.Telematics.GPS && AppSettings.CountDuploRides < 3)
            {
                AppSettings.CountDuploRides++;
                UserEssentialInfo.UserSettings.CountDuploRides = AppSettings.CountDuploRides;
            }
                

            // Move to next ride (hide pins, etc)
            MainThread.BeginInvokeOnMainThread(() => 
            {
                _mainMapVM.CustomMap_RemovePin(_mainMapVM.ScooterSelected);
            });
            MainThread.BeginInvokeOnMainThread(() => 
            {
                _mainMapVM.DotLocationEnabled = true;
            });


            var userLocation = await _locationService.GetCurrentLocation(false);

            var distUserScooter = MapHelper.CalculateDistance(userLocation,
                _mainMapVM.ScooterSelected.Geometry.Coordinates[0],
                MapHelper.DistanceUnit.Meters);

            // Only a report: when the phone ends farther than 500 m plus its accuracy from the
            // scooter, GPS details are logged in the background. With Accuracy 20, 600 m triggers
            // it and 450 m does not. A null location never triggers it, since the sum becomes
            // null.
            if (distUserScooter > (500 + userLocation?.Accuracy))
            {

                Task.Run(async () =>
                {
                    try
                    {
                        LoggerService.Trace("GPS Info",
                            new LoggerData
                            {
                                Level = "info",
                                Type = "manual",
                                CustomData = new List<string>
                                {
                                    $"User location: {userLocation.Latitude},{userLocation.Longitude} / Accuracy: {userLocation.Accuracy}",
                                    $"Scooter location: {_mainMapVM.ScooterSelected.Geometry.Coordinates[0].Latitude},{_mainMapVM.ScooterSelected.Geometry.Coordinates[0].Longitude}",
                                    $"Distance user-scooter: {distUserScooter}",
                                    $"Ride ID: {_ride.Id}",
                                    $"Scooter #: {_ride.Scooter.Properties.Number}"
                                }
                            });
                        await LoggerService.SendReport(new Exception("GPSErrorOnFinishRide"), "GPS_Error");
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }
                });
                

            }


            // Sets the user back to Ready and drops the selected map feature before the feedback
            // screen opens with the updated status.
            _mainMapVM.AssignGlobalStatus(AvailableStatus.Ready, "", _ride);
            await _mainMapVM.DisposeSelectedMapFeatureAsync(false);

            await NavigationService.NavigateToModalAsync<RideFeedbackExtendedViewModel>(_mainMapVM.GetUserStatus());

            // Counts rides up to 3 for showing the how-to-use button.
            if (AppSettings.CountRidesToShowButtonHowToUse < 3)
            {
                AppSettings.CountRidesToShowButtonHowToUse++;
            }

            // Update destinations user used
            if (FinishOnStationMode)
            {
                if (FinishOnFreeFloatPolygonMode)
                {
                    // Appends a label with a trailing comma. After two station-only rides the
                    // setting reads stationOnly,stationOnly, and a station-and-polygon ride adds
                    // stationAndPolygon, to it.
                    AppSettings.DestinationsWithAtLeastOneRide += "stationAndPolygon,";
                }
                else
                {
                    AppSettings.DestinationsWithAtLeastOneRide += "stationOnly,";
                }
            }
            else
            {
                AppSettings.DestinationsWithAtLeastOneRide += "polygonOnly,";
            }


            // Release timer
            ReleaseRideTimer();
        }

        /// <summary>
        /// Finish path used by FinishRideCommand: destinations are identified around the scooter's
        /// coordinate, but the phone's current location is sent as the final location. Exceptions
        /// from the destination lookup, such as reverse-geocoding failures, are handled here in the
        /// same way FinishRideOnServer handles its own.
        /// </summary>
        async Task FinishRide()
        {
            try
            {
                // False means the rider cancelled or no valid destination was found, and the
                // finish stops without an error.
                bool startIdentifyPlace = await IdentifyPlaceWhereFinishRide(_mainMapVM.ScooterSelected.Geometry.Coordinates[0]);
                
                if (startIdentifyPlace)
                {
                    var finalLocation = await _locationService.GetCurrentLocation(false);
                    if (finalLocation == null)
                    {
                        await DialogService.ShowAlertAsync("Tuvimos problemas para obtener tu ubicación. Intenta de nuevo y revisa que los Servicios de Ubicación estén en modo Alta Precisión.", "Tu ubicación", "OK");
                        return;
                    }

                    if (await FinishRideOnServer(finalLocation))
                    {
                        OnAfterFinishRideOnServer?.Invoke();
                        await UpdateViewAndSettingsAfterFinishRide();
                    }
                }
            }
            catch (HttpRequestException httpEx)
            {
                await LoggerService.SendReport(httpEx, "api-zalraria");
                await DialogService.ShowAlertAsync(httpEx.Message, "¡Ups!", "OK");
            }
            catch (InvalidOperationException)
            {
                _fullStation = _finalDestination;
                _mainMapVM.ShowVirtualStations(_fullStation.Properties.Id);
                _finalDestination = null;
                await DialogService.ShowAlertAsync("Aplica Bótalo sin costo dejando el scooter en alguno de los pines blancos cercanos a la estación. No olvides estacionar correctamente el scooter.", "Estación llena", "OK");
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                await LoggerService.SendReport(e, nameof(FinishRide));
                await DialogService.ShowAlertAsync("No pudimos completar esa petición.", "¡Ups!", "OK");
            }
        }

        /// <summary>
        /// Fills DestinationAddress, _destinationPolygon and DestinationStation for a location. The
        /// caller first resets DestinationAddress to empty, so a failed reverse-geocoding lookup
        /// leaves it empty and the method returns before looking for destinations.
        /// </summary>
        private async Task GetDestinations(ILocation finalLocation)
        {
            if (_mainMapVM.MapFeatures == null)
            {
                DialogService.ShowToast("No pudimos cargar toda la info del mapa.");
                return;
            }

            try
            {
                var reverseGeocodingResponse = await _mapboxService.GetAddressFromLocation(finalLocation);
                // A result with no features uses a fixed label instead of an address.
                string addressText = reverseGeocodingResponse.features.Count > 0
                    ? $"{reverseGeocodingResponse.features[0].text} {reverseGeocodingResponse.features[0].address}"
                    : "Zona Zalraria";
                DestinationAddress = addressText;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                await LoggerService.SendReport(e, nameof(GetDestinations));
            }

            if (string.IsNullOrEmpty(DestinationAddress))
            {
                DialogService.ShowToast("No pudimos obtener la dirección de destino. Intenta de nuevo.");
                return;
            }

            LoggerService.Trace($"Ride final location: {finalLocation.Latitude},{finalLocation.Longitude}", new LoggerData { Level = "info", Type = "manual" });

            // When the map has a service-area polygon, only that polygon is tested. Otherwise the
            // free-float polygons are refreshed and tested. The matching polygon's Id is then
            // resolved to its feature in MapFeatures.
            var polygonZE = _mainMapVM.GetServiceAreaPolygon();

            if (polygonZE != null)
            {
                //Polygon inside service area
                _destinationPolygon = _mainMapVM.MapFeatures.FirstOrDefault(x => x.Properties.Id ==
                                                                            PolygonHelper
                                                                                .GetContainingPolygonId(finalLocation,
                                                                                    new List<MapFeature>
                                                                                        {polygonZE}));
            }
            else
            {
                var polygons = await _mainMapVM.UpdateFreeFloatPolygonsAsync();
                _destinationPolygon = _mainMapVM.MapFeatures.FirstOrDefault(x => x.Properties.Id ==
                                                                            PolygonHelper
                                                                                .GetContainingPolygonId(finalLocation,
                                                                                    polygons));
            }

            // After a full-station refusal, only features whose ParentFeatureId is the refused
            // station are considered. If there are none, the same station is offered again.
            // _fullStation is then cleared, so this applies to one search only.
            if (_fullStation != null)
            {
                //generic asociated zone to station selected
                var polygonFilter = _mainMapVM.MapFeatures.Where(x =>
                    x.Properties.ParentFeatureId == _fullStation.Properties.Id);

                if (polygonFilter.Any())
                {
                    DestinationStation = MapFeatureHelper.GetClosestStationToLocation(polygonFilter, finalLocation, true);
                }
                else
                {
                    DestinationStation = _fullStation;
                }

                _fullStation = null;
            }
            else
            {
                DestinationStation =
                    MapFeatureHelper.GetClosestStationToLocation(_mainMapVM.MapFeatures, finalLocation);
            }
        }

        /// <summary>
        /// A new Command is built on every read. Its argument selects the destination kind.
        /// </summary>
        public ICommand PickDestinationCommand => new Command<string>(async (string arg) => await ExecutePickDestinationAsync(arg), arg => !TaskNotifier.IsRunning);

        /// <summary>
        /// "FreeFloatPolygon" selects the polygon and "Station" the station; any other value clears
        /// the choice. The finish is allowed only when a destination exists and the controller
        /// reports PoweredOff, so choosing while the scooter is still on keeps IsReadyToFinishRide
        /// false.
        /// </summary>
        async Task ExecutePickDestinationAsync(string destinationPicked) 
        {
            if (destinationPicked.Equals("FreeFloatPolygon"))
            {
                ShowPolygonPickedFrame = true;
                ShowStationPickedFrame = false;
                _finalDestination = _destinationPolygon;
            }
            else if (destinationPicked.Equals("Station"))
            {
                ShowStationPickedFrame = true;
                ShowPolygonPickedFrame = false;
                _finalDestination = _destinationStation;
            }
            else
            {
                _finalDestination = null;
            }
                
            if (_finalDestination != null && _scooterController.IgnitionState == IgnitionState.PoweredOff)
            {
                IsReadyToFinishRide = true;
                // Free-float polygons take their image from the cached docks, with the same
                // more-than-one-dock rule as ExecutePrepareToFinishRideAsync.
                if (_finalDestination.Type == MapFeatureType.FreeFloat)
                {
                    
                    var getLatestPolygons = await BlobCache.LocalMachine.GetObject<IEnumerable<ParkingDocks>>("parkingDocks")
                        .Catch(Observable.Return(new List<ParkingDocks>()));
                    var listPolygons = getLatestPolygons ?? new List<ParkingDocks>();

                    if (listPolygons.Any())
                    {
                        var selected = listPolygons.FirstOrDefault(x => x.Polygon.UniqueId.Equals(_finalDestination.UniqueId));
                        if (selected != null && selected.Docks.Count() > 1)
                        {
                            RecommendationImageSource = "parking_recommendations_with_docks";

                        }
                        else
                        {
                            RecommendationImageSource = "parking_recommendations_without_docks";
                        }
                    }
                    else
                    {
                        RecommendationImageSource = "parking_recommendations_without_docks";

                    }
                        
                }
                else if (_finalDestination.Type == MapFeatureType.ChargingStation || _finalDestination.Type == MapFeatureType.VirtualStation)
                {
                    if (_mainMapVM.ScooterSelected.Properties.ChargingEnabled == true)
                    {
                        RecommendationImageSource = "parking_recommendations_charging_station";

                    }
                    else
                    {
                        RecommendationImageSource = "parking_recommendations_without_docks";
                    }
                }
            }
            else
                IsReadyToFinishRide = false;
        }

        /// <summary>
        /// Finds the polygon and closest station for the location, then asks the rider to choose or
        /// confirm. It returns true only when _finalDestination ends up set. The reverse-geocoded
        /// address is used both as the polygon's label and to match the rider's choice.
        /// </summary>
        async Task<bool> IdentifyPlaceWhereFinishRide(ILocation finalLocation)
        {
            if (_mainMapVM.MapFeatures == null)
            {
                DialogService.ShowToast("No pudimos cargar toda la info del mapa.");
                return false;
            }
            var reverseGeocodingResponse = await _mapboxService.GetAddressFromLocation(finalLocation);
            string addressText = reverseGeocodingResponse.features.Count > 0 ? $"{reverseGeocodingResponse.features[0].text} {reverseGeocodingResponse.features[0].address}" : "Zona Zalraria";
            LoggerService.Trace($"Ride final location: {finalLocation.Latitude},{finalLocation.Longitude}", new LoggerData { Level = "info", Type = "manual" });

            var polygons = await _mainMapVM.UpdateFreeFloatPolygonsAsync();

            _destinationPolygon = _mainMapVM.MapFeatures.FirstOrDefault(x => x.Properties.Id ==
                                                                        PolygonHelper
                                                                            .GetContainingPolygonId(finalLocation,
                                                                                polygons));

            if (_fullStation != null)
            {
                //generic asociated zone to station selected
                var polygonFilter = _mainMapVM.MapFeatures.Where(x => x.Properties.ParentFeatureId == _fullStation.Properties.Id);

                if (polygonFilter.Any())
                {
                    DestinationStation = MapFeatureHelper.GetClosestStationToLocation(polygonFilter, finalLocation, true);
                }
                else
                {
                    DestinationStation = _fullStation;
                }

                _fullStation = null;

            }
            else
            {
                DestinationStation = MapFeatureHelper.GetClosestStationToLocation(_mainMapVM.MapFeatures, finalLocation);
            }

            //Verificar opciones

            if (DestinationStation != null && _destinationPolygon != null)
            {
                //Display 2 options - station or polygon
                var actionSelected = await DialogService.SelectActionAsync("¿En dónde estás dejando tu scooter?", "Terminar viaje", "Cancelar", new List<string> { $"{addressText}", $"Estación {DestinationStation.Properties.Name}" });
                
                // The selected option is matched by its exact text. Anything else, such as the
                // cancel option, returns false and finishes nothing.
                if (actionSelected.Equals($"Estación {DestinationStation.Properties.Name}"))
                {
                    _finalDestination = DestinationStation;
                    LoggerService.Trace($"User is in ZE/station, pick station {_finalDestination.Properties.Id}", new LoggerData { Level = "info", Type = "manual" });
                }
                else if (actionSelected.Equals(addressText))
                {
                    _finalDestination = _destinationPolygon;
                    LoggerService.Trace($"User is in ZE/station, pick ZE {_finalDestination.Properties.Id}", new LoggerData { Level = "info", Type = "manual" });
                }
                else
                {
                    return false;
                }
            }
            else if (DestinationStation != null && _destinationPolygon == null)
            {
                //Display 1 option - station
                var actionSelected = await DialogService.ShowConfirmAsync(
                    $"¿Estás terminando tu viaje en estación {DestinationStation.Properties.Name}?", "Terminar viaje", "Sí", "Cancelar");

                if (actionSelected)
                {
                    _finalDestination = DestinationStation;
                    LoggerService.Trace($"User is in station {_finalDestination.Properties.Id}", new LoggerData { Level = "info", Type = "manual" });
                }
                else
                {
                    return false;
                }
            }
            else if (DestinationStation == null && _destinationPolygon != null)
            {
                //Display 1 option - ze
                var actionSelected = await DialogService.ShowConfirmAsync(
                    $"¿Estás terminando tu viaje en {addressText}?", "Terminar viaje", "Sí", "Cancelar");

                if (actionSelected)
                {
                    _finalDestination = _destinationPolygon;
                    LoggerService.Trace($"User is in ZE {_finalDestination.Properties.Id}", new LoggerData { Level = "info", Type = "manual" });
                }
                else
                {
                    return false;
                }
            }

            // Reached when no destination was chosen above: the rider is told to move near a
            // station or into a zone and the finish stops.
            if (_finalDestination == null)
            {
                LoggerService.Trace($"User is outside ZE/station: {finalLocation.Latitude},{finalLocation.Longitude}", new LoggerData { Level = "warning", Type = "manual" });
                await DialogService.ShowAlertAsync("El scooter debe estar cerca de una estación o dentro de una Zona Zalraria para terminar tu viaje.", "", "OK");

                return false;
            }

            return true;

        }

        /// <summary>
        /// Sends the ignition change and maps the controller's response to follow-up actions. The
        /// state-changed handler is attached only while the command runs, so the map refreshes for
        /// changes that happen during it.
        /// </summary>
        async Task UpdateIgnitionStateAsync(IgnitionState newState)
        {
            _scooterController.IgnitionStateChanged += HandleIgnitionStateChanged;
            ResponseExecutionIgnition response;
            try
            {
                response = await _scooterController.ExecuteChangeIgnitionAsync(newState);
            }
            catch (BluetoothCommunicationException bleEx)
            {
                // No Bluetooth LE (or it is off): the phone's own message, then the manual confirmation.
                DialogService.ShowToast(bleEx.Message);
                // Handled like Inconsistency in the switch below.
                response = ResponseExecutionIgnition.BleException;
            }
            _scooterController.IgnitionStateChanged -= HandleIgnitionStateChanged;
            // Cleared after every attempt and set again only by the Inconsistency and BleException
            // cases. A successful retry therefore ends any earlier pending confirmation.
            HelpForNoIgnitionStateConfirmed = false;
            //Save local
            switch (response)
            {
                case ResponseExecutionIgnition.Success:
                case ResponseExecutionIgnition.Ok:
                case ResponseExecutionIgnition.OperationInProcess:
                case ResponseExecutionIgnition.Unavailable:
                    // A turn-off with the BLE connector on may then report again under its own
                    // event name.
                    await SendToEcometrics(newState == IgnitionState.PoweredOn ? EcometricsEventName.TurnOnScooter : EcometricsEventName.TurnOffScooterAndMakeStop, _ride.Id, _ride.Scooter.Properties.Id, _scooterController.IgnitionState == newState);
                    break;

                case ResponseExecutionIgnition.InvalidToken:
                    LoggerService.Trace($"Intento de conectar fallido", new LoggerData { Type = "on ride", Level = "warning", CustomData = new List<string> { $"Respuesta {response}" } });
                    // An invalid token logs the user out the same way the side menu does.
                    await LogOut();
                    break;

                case ResponseExecutionIgnition.PassiveAuth:
                    LoggerService.Trace($"Intento de conectar fallido", new LoggerData { Type = "on ride", Level = "warning", CustomData = new List<string> { $"Respuesta {response}" } });
                    break;

                case ResponseExecutionIgnition.ActiveAuthNoConfirmation:
                    //Try to authenticate
                    LoggerService.Trace($"Intento de conectar fallido", new LoggerData { Type = "on ride", Level = "warning", CustomData = new List<string> { $"Respuesta {response}" } });
                    break;

                case ResponseExecutionIgnition.RetryOperation:
                    //disconnect and retry
                    LoggerService.Trace($"Intento de conectar fallido", new LoggerData { Type = "on ride", Level = "warning", CustomData = new List<string> { $"Respuesta {response}" } });
                    break;

                case ResponseExecutionIgnition.Inconsistency:
                case ResponseExecutionIgnition.BleException:
                    // A BLE error or an unconfirmed change asks the user to confirm the scooter
                    // state by hand. The other failures are only logged.
                    HelpForNoIgnitionStateConfirmed = true;
                    await DisplayIgnitionInconsistencyAlertAsync();
                    break;
            }
        }

        // Same logout as the side menu's.
        Task LogOut() => Locator.Instance.Resolve<MenuViewModel>().ExecuteLogoutAsync();

        /// <summary>
        /// Reports an ignition event through the scooter controller, together with the phone's
        /// location and the ride Id. The value is sync_required while a confirmation is pending,
        /// otherwise success or failed. Only turn-on and stop events are also tracked in Firebase
        /// Analytics.
        /// </summary>
        async Task SendToEcometrics(EcometricsEventName eventName, int rideId, int scooterId, bool success, int attempts = 1)
        {
            var userLocation = await _locationService.GetCurrentLocation(false);

            try
            {
                var valueEvent = HelpForNoIgnitionStateConfirmed ? "sync_required" : (success ? "success" : "failed");

                switch (eventName)
                {
                    case EcometricsEventName.TurnOnScooter:
                        FirebaseAnalyticsService.TrackScooterTurnOn(valueEvent);
                        break;

                    case EcometricsEventName.TurnOffScooterAndMakeStop:
                        FirebaseAnalyticsService.TrackRideStop(valueEvent);
                        break;
                }

                var commad = new List<ScooterCommand>
                {
                    new ScooterCommand
                    {
                        CommandName = ScooterCommandName.TrackEcometricsEvent,
                        Data = new EcometricsEvent
                        {
                            Name = eventName,
                            Value = valueEvent,
                            Location = userLocation,
                            RideId = rideId
                        }
                    }
                };
                await _scooterController.ExecuteCommandsAsync(scooterId, commad);
            }
            catch (ServiceAuthenticationException e)
            {
                Console.WriteLine(e);
                // An authentication failure refreshes the token once and sends again. The first
                // call has attempts 1, so it refreshes and retries with 2. A second failure is
                // reported with the ride Id instead of being retried.
                if (attempts < 2)
                {
                    await GetTokenRefreshCommand();
                    attempts++;
                    await SendToEcometrics(eventName, rideId, scooterId, success, attempts);
                }
                else
                {
                    e.Data.Add("RideId", rideId);
                    await LoggerService.SendReport(e, "EcometricsEvent");
                }
            }
            catch (Exception e)
            {
                // Other errors are only reported, tagged with the ride Id, and never reach the
                // caller.
                e.Data.Add("RideId", rideId);
                await LoggerService.SendReport(e, "EcometricsEvent");
            }

        }

        /// <summary>
        /// Attached only during ignition commands. It updates ScooterOn, pulls the scooter's latest
        /// position and redraws the map without moving the scooter to the phone. It is async void,
        /// so all work sits in the try block and errors are reported instead of escaping.
        /// </summary>
        async void HandleIgnitionStateChanged(object sender, IgnitionStateEventArgs e)
        {
            try
            {
                ScooterOn = _scooterController.IgnitionState == IgnitionState.PoweredOn;

                if (_mainMapVM.ScooterSelected != null)
                {
                    var updated = await _scooterController.GetScooterGeometry(_mainMapVM.ScooterSelected.Properties.Id, false);
                    if (updated?.Geometry != null)
                        _mainMapVM.ScooterSelected.Geometry.Coordinates[0] = updated.Geometry.Coordinates[0];
                }

                await UpdateMapOnRide(false);
            }
            catch (Exception exception)
            {
                await LoggerService.SendReport(exception, "HandleIgnitionStateChanged");
            }
        }

        /// <summary>
        /// Redraws the ride on the map. While the scooter is on, updateLocation true makes the
        /// scooter follow the phone and centres the map on it; false centres between the phone and
        /// the scooter. While it is off, the phone's dot, the address and the distance to the
        /// scooter are shown. Returns early without a selected scooter or a phone location.
        /// </summary>
        public async Task UpdateMapOnRide(bool updateLocation = true)
        {
            if (_mainMapVM.ScooterSelected == null)
            {
                return;
            }

            var location = await _locationService.GetCurrentLocation(false);
            if (location == null)
            {
                return;
            }
            try
            {
                if (ScooterOn)
                {

                    if (updateLocation)
                    {
                        _mainMapVM.ScooterSelected.Geometry.Coordinates[0] = location;
                        _mainMapVM.CustomMap_MoveToRegion(location);
                    }
                    else
                    {
                        _mainMapVM.CustomMap_MoveToMidPoint(location,
                            _mainMapVM.ScooterSelected.Geometry.Coordinates[0]);
                    }

                    //Update scooter pin
                    MainThread.BeginInvokeOnMainThread(() =>
                    {

                        _mainMapVM.CustomMap_UpdatePins_Single(_mainMapVM.ScooterSelected,
                            MapFeaturePinStyle.ScooterBack);
                    });

                    _mainMapVM.ShowParkingDocksNearby();
                    
                    var address = await _locationService.GetAddressForMapFeature(_mainMapVM.ScooterSelected);

                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        _mainMapVM.DotLocationEnabled = false;
                        _mainMapVM.AddressForMapFeatureSelected = address;
                        _mainMapVM.DistanceToMapFeature = null;
                    });
                }
                else
                {
                    var addressStop = await _locationService.GetAddressForMapFeature(_mainMapVM.ScooterSelected);
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        _mainMapVM.CustomMap_UpdatePins_Single(_mainMapVM.ScooterSelected, MapFeaturePinStyle.ScooterBack);

                        _mainMapVM.DotLocationEnabled = true;
                        _mainMapVM.AddressForMapFeatureSelected = addressStop;
                        _mainMapVM.UpdateDistanceToMapFeature(location, _mainMapVM.ScooterSelected);
                    });
                    _mainMapVM.CustomMap_MoveToMidPoint(location, _mainMapVM.ScooterSelected.Geometry.Coordinates[0]);
                    _mainMapVM.HideParkingDocksNearby();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                await LoggerService.SendReport(e, "UpdateMapOnRide");
            }
        }

        /// <summary>
        /// Shows the time since the ride's StartDate as hours and minutes, so a ride of 1 h 5 min
        /// reads 01:05.
        /// </summary>
        void HandleRideTimerElapsed(object sender, ElapsedEventArgs e)
        {
            var startDate = _ride.StartDate;
            var duration = DateTime.Now.Subtract(startDate).Ceiling(1);
            RideTimerDisplay = $"{duration.ToString("hh\\:mm")}";
        }

        /// <summary>
        /// Ends the ride locally despite its name: it stops the timer, clears the ride, destination
        /// and finish state, detaches the location callback and resets the scooter controller.
        /// After it, code that reads _ride or _userStatus must not run until the next
        /// InitializeAsync.
        /// </summary>
        public void ReleaseRideTimer()
        {
            if (_rideTimer != null)
            {
                _rideTimer.Enabled = false;
                _rideTimer.Elapsed -= HandleRideTimerElapsed;
                _rideTimer = null;
            }

            _userStatus = null;
            _ride = null;
            RideTimerDisplay = string.Empty;
            _locationService.ActionOnPositionChanged = null;
            _finalDestination = null;
            _fullStation = null;
            _destinationStation = null;
            _destinationPolygon = null;
            FinishOnStationMode = false;
            FinishOnFreeFloatPolygonMode = false;
            RecommendationImageSource = string.Empty;
            ShowPolygonPickedFrame = false;
            ShowStationPickedFrame = false;
            IsReadyToFinishRide = false;
            DestinationAddress = string.Empty;

            if (_scooterController != null)
            {
                _scooterController.Reset();
            }
        }
        

        #region SeeHowUseLegCoverCommand

        /// <summary>
        /// Set by InitializeAsync from the scooter's LegCover property.
        /// </summary>
        bool _ButtonLegCoverVisibility;
        public bool ButtonLegCoverVisibility
        {
            get => _ButtonLegCoverVisibility;
            set => SetProperty(ref _ButtonLegCoverVisibility, value);
        }

        /// <summary>
        /// A new Command is built on every read. It is guarded only inside, by
        /// TaskNotifier.IsRunning, and has no CanExecute predicate.
        /// </summary>
        public ICommand SeeHowUseLegCoverCommand => new Command(async () =>
        {
            if (TaskNotifier.IsRunning)
                return;
            TaskNotifier.IsRunning = true;
            await SeeHowUseLegCoverAsync();
            TaskNotifier.IsRunning = false;
        });

        /// <summary>
        /// Shows the leg_cover image list. A failure is logged and the ride screen stays as it was.
        /// </summary>
        async Task SeeHowUseLegCoverAsync()
        {
            try
            {
                await _popupService.DisplayImageListFromMasterJson("leg_cover");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                await LoggerService.SendReport(ex, nameof(SeeHowUseLegCoverAsync));
            }


        }

        #endregion

        /// <summary>
        /// Stored in AppSettings as its int value by LatestIgnitionCommand. Renumbering these
        /// members would change what a saved pending command means after an update.
        /// </summary>
        public enum CommandInExecution
        {
            None = 0,
            TurnOn = 1,
            DoStop = 2,
            FinishRide = 3
        }
    }
}
