/*
 * Drives the scooter-booking phase of the map screen. InitializeAsync takes a UserStatus, copies
 * the booked scooter and station into the shared MainMapViewModel, and starts a countdown whose
 * length comes from the booking's start time. Each tick may lower a minutes label, and when the
 * countdown completes, or has already run out on entry, the booking is cancelled as a timeout.
 * Users cancel through a two-tap command. Cancelling and ResetBookingResources both release the
 * timer and clear the booking fields, and the shared TaskNotifier flags stop a manual cancel while
 * another task is running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Zalraria.Extensions;
using Zalraria.Models;
using Zalraria.Services.Location;
using Zalraria.Services.Logger;
using Zalraria.Services.Notification;
using Zalraria.Services.Profile;
using Zalraria.Services.Ride;
using Zalraria.Utils;
using Zalraria.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace Zalraria.ViewModels
{
    public class BookingViewModel : BaseViewModel
    {
        #region Private

        private ILocationService _locationService;
        private IRideService _rideService;
        private IProfileService _profileService;
        private INotificationService _notificacionService;
        private Booking _booking;
        private UserStatus _userStatus;
        /// <summary>
        /// Created lazily and given its handlers once. It is set back to null whenever it is
        /// released.
        /// </summary>
        private TimerPlus _bookingTimer;
        /// <summary>
        /// Counts cancel taps. The first tap only asks for confirmation and the second performs the
        /// cancellation, and the count returns to zero after each attempt or dismissal.
        /// </summary>
        private int _tapCountOnCancelBooking;
        /// <summary>
        /// Minutes currently shown in the label. Ticks only ever lower it.
        /// </summary>
        private int _currentTimeRemaining;

        /// <summary>
        /// Resolved from the locator on every access rather than stored.
        /// </summary>
        MainMapViewModel _mainMapVM => Zalraria.ViewModels.Base.Locator.Instance.Resolve<MainMapViewModel>();

        #endregion

        #region Constructor

        public BookingViewModel(ILocationService locationService, IRideService rideService, IProfileService profileService, INotificationService notificationService)
        {
            _locationService = locationService;
            _rideService = rideService;
            _profileService = profileService;
            _notificacionService = notificationService;
        }

        #endregion

        #region Properties

        public string _bookingTimerDisplay;
        public string BookingTimerDisplay
		{
			get { return _bookingTimerDisplay; }
			set { SetProperty(ref _bookingTimerDisplay, value); }
		}

        private bool _askForBookingCancellationConfirmation;
        public bool AskForBookingCancellationConfirmation
		{
			get { return _askForBookingCancellationConfirmation; }
			set { SetProperty(ref _askForBookingCancellationConfirmation, value); }
		}

        #endregion

        #region Methods

        public async override Task InitializeAsync(object navigationData)
        {
            // navigationData must be a UserStatus. Any other value leaves _userStatus null, and
            // the next line then throws.
            _userStatus = navigationData as UserStatus;
            _booking = _userStatus.Booking;
            _tapCountOnCancelBooking = 0;
            AskForBookingCancellationConfirmation = false;
            // Starts at the full limit, so the first tick that lands below it updates the label.
            _currentTimeRemaining = AppSettings.BookingLimit;
            BookingTimerDisplay = $"Reservación vence en {_currentTimeRemaining} min";

            var bookingStation = _mainMapVM.MapFeatures?.FirstOrDefault(x => x.UniqueId.Equals(_booking?.FromStation.UniqueId));
            if (bookingStation == null)
            {
                LoggerService.Trace($"bookingStation is null, MapFeatures Count: {_mainMapVM.MapFeatures?.Count()}", new LoggerData() { Level = "debug", Type = "manual" });
            }
            else
            {
                LoggerService.Trace($"booking UniqueId: {_booking.FromStation.UniqueId}", new LoggerData() { Level = "debug", Type = "manual" });
            }

            // The lookup above only logs when no matching station is found; the pin is copied
            // only when the station is present in MapFeatures.
            if (bookingStation != null)
            {
                _booking.FromStation.Pin = bookingStation.Pin;
            }
            _mainMapVM.ScooterSelected = _booking.Scooter;
            _mainMapVM.FromStation = _booking.FromStation;

            // The remaining seconds are the limit in seconds minus the elapsed time. For example,
            // with a 15-minute limit and 200.4 s since FromDate, 900 − 200.4 = 699.6, which rounds
            // up to 700. Math.Abs makes a FromDate in the future count as elapsed time too.
            var timerLimit = (AppSettings.BookingLimit * 60) - Math.Abs(DateTime.Now.Subtract(_booking.FromDate).TotalSeconds);
            // A zero or negative value means the booking expired while the screen was not active,
            // so it is cancelled as a timeout instead.
            if (timerLimit > 0)
            {
                timerLimit = Math.Ceiling(timerLimit);
                _mainMapVM.UpdateCurrentRideView(RideViews.ScooterBooked);

                #region Booking Timer

                var remainingRangeKm = _booking.Scooter.Properties.Range;
                if (remainingRangeKm < 5)
                {
                    NotificationService.Notify("Zalraria", $"Ojo, a tu scooter le quedan menos de 5 km de batería, revisa que te alcance hasta tu destino.");
                }

                // The timer is reused across bookings. Subscribing only when it is created keeps
                // the handlers from being attached twice.
                if (_bookingTimer == null)
                {
                    _bookingTimer = new TimerPlus();
                    _bookingTimer.Ticked += BookingTimerTicked;
                    _bookingTimer.Completed += HandleBookingTimerElapsed;
                }
                _bookingTimer.StartUpdating(timerLimit);
                // Called once directly so the label reflects the remaining time immediately
                // instead of after the first tick.
                BookingTimerTicked();

                #endregion

                _mainMapVM.Title = "Tu scooter te espera";
                await _mainMapVM.FindMyScooterAsync();
                var location = await _locationService.GetCurrentLocation();
                // The first coordinate of the scooter's geometry serves as the route destination.
                var bookedScooter = _booking?.Scooter?.Geometry.Coordinates[0];

                if (location != null && bookedScooter != null)
                {
                    // Route drawing runs in the background without being awaited, so
                    // initialization carries on while it draws.
                    Task.Run(async () => {
                        await _mainMapVM.CustomMap_DrawRoute(location, bookedScooter);
                    });
                }

                var address = await _locationService.GetAddressForMapFeature(_booking.Scooter);
                // Map pin and address updates are posted to the main thread. The cast requires
                // every pin's Tag to be a MapFeatureType; all free-float and parked pins plus the
                // station pin are replaced by the booked scooter's pin.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    var allPins = _mainMapVM.Pins.Where(p => (MapFeatureType)p.Tag == MapFeatureType.FreeFloat || (MapFeatureType)p.Tag == MapFeatureType.Parked).ToList();
                    _mainMapVM.CustomMap_RemovePins(allPins);
                    _mainMapVM.CustomMap_RemovePin(_booking.FromStation);
                    _mainMapVM.CustomMap_AddPin(_booking.Scooter, MapFeaturePinStyle.Default);
                    _mainMapVM.AddressForMapFeatureSelected = address;
                    _mainMapVM.UpdateDistanceToMapFeature(location, _booking.Scooter);
                });
            }
            else
            {
                // The timeout path skips the two-tap confirmation.
                await ExecuteCancelBookingAsync(false);
            }
        }

        #endregion

        #region Commands

        ICommand _cancelBookingCommand;
        /// <summary>
        /// Built once and cached. Its can-execute check reads TaskNotifier.IsCancelingBooking.
        /// </summary>
        public ICommand CancelBookingCommand =>
            _cancelBookingCommand ?? (_cancelBookingCommand = new Command(async () => await ExecuteCancelBookingAsync(true), () => !TaskNotifier.IsCancelingBooking));

        /// <summary>
        /// Manual requests pass through the tap-count confirmation first, while timeout requests go
        /// straight to the service call, analytics and map reset.
        /// </summary>
        private async Task ExecuteCancelBookingAsync(bool userRequested = false)
        {
            // Only manual requests are dropped while another task is running. A timeout
            // cancellation proceeds regardless.
            if (TaskNotifier.IsRunning && userRequested) return;
            TaskNotifier.IsCancelingBooking = true;
            TaskNotifier.IsRunning = true;
            IsBusy = true;

            if (userRequested)
            {
                _tapCountOnCancelBooking++;

                // On the first tap the flags are lowered again here, because this return happens
                // before the try/finally block that normally resets them.
                if (_tapCountOnCancelBooking < 2)
                {
                    AskForBookingCancellationConfirmation = true;
                    TaskNotifier.IsCancelingBooking = false;
                    TaskNotifier.IsRunning = false;
                    IsBusy = false;
                    return;
                }
            }

            try
            {
                // When this returns false the method exits, and the finally block still clears the
                // busy flags and tap count.
                var isPossible = await CanExecuteRide();
                if (!isPossible) return;

                if (userRequested)
                {
                    FirebaseAnalyticsService.TrackBookingCancel("manual");
                    LoggerService.Trace("Cancel booking", new LoggerData() { Level = "debug", Type = "navigation" });
                }
                else
                {
                    FirebaseAnalyticsService.TrackBookingCancel("timeout");
                    LoggerService.Trace("Cancel booking", new LoggerData() { Level = "debug", Type = "manual" });
                }

                await _rideService.CancelBooking(_booking.Id);

                // The scooter is captured now because ResetBookingResources nulls _booking before
                // the main-thread lambda may run.
                var scooterCopy = _booking?.Scooter;
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    _mainMapVM.CustomMap_RemovePin(scooterCopy);
                });

                _notificacionService.ClearNotifications();
                // Marks the user Ready, then reinitializes the main map from the status it
                // reports.
                _mainMapVM.AssignGlobalStatus(AvailableStatus.Ready);
                await _mainMapVM.InitializeAsync(_mainMapVM.GetUserStatus());
                ResetBookingResources();
                DialogService.ShowToast("Listo. Ya puedes seleccionar otro scooter :)", 2500);
            }
            catch (HttpRequestException httpEx)
            {
                Console.WriteLine(httpEx);
                await LoggerService.SendReport(httpEx, new string[] { "api-zalraria" });
                await DialogService.ShowAlertAsync(httpEx.Message, "¡Ups!", "OK");
                return;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                await LoggerService.SendReport(ex, new string[] { "CancelBooking" });
                await DialogService.ShowAlertAsync("No pudimos completar esa petición.", "¡Ups!", "OK");
                return;
            }
            finally
            {
                // Runs after success, early return and each caught error, so a failed cancel still
                // leaves the command usable and the confirmation hidden.
                _tapCountOnCancelBooking = 0;
                AskForBookingCancellationConfirmation = false;
                IsBusy = false;
                TaskNotifier.IsCancelingBooking = false;
                TaskNotifier.IsRunning = false;
            }
        }

        /// <summary>
        /// Dismisses a pending confirmation so the next cancel tap starts counting from one again.
        /// </summary>
        public void HandleBookingCancellationConfirmation()
        {
            if (AskForBookingCancellationConfirmation)
            {
                AskForBookingCancellationConfirmation = false;
                _tapCountOnCancelBooking = 0;
            }
        }

        /// <summary>
        /// Declared async void because it handles a timer event. The timer is released first so no
        /// further ticks or completions arrive.
        /// </summary>
        private async void HandleBookingTimerElapsed()
        {
            ReleaseBookingTimer();

            // The booking fields are already null when ResetBookingResources ran before completion
            // fired. In that case the method reports in the background and shows a toast instead
            // of cancelling.
            if (_booking == null || _userStatus == null)
            {
                Task.Run(async () =>
                {
                    LoggerService.Trace("BookingTimerNull", new LoggerData()
                    {
                        Level = "info",
                        Type = "manual",
                        CustomData = new List<string>() {
            				$"_userStatus null = {_userStatus == null}",
            				$"_booking null = {_booking == null}"
            			}
                    });
                    await LoggerService.SendReport(new Exception("Booking timer elapsed after timer released"), new string[] { "BookingTimerNull" });
                });
                DialogService.ShowToast("Ocurrió un error. Da tap en \"Actualizar\" para continuar.", 2500);
                return;
            }

            await ExecuteCancelBookingAsync(false);
        }

        private void BookingTimerTicked()
        {
            Console.WriteLine($"Booking remaining: {_bookingTimer.RemainTime}");
            // RemainTime is treated as seconds. Minutes is only the minutes component of the
            // resulting TimeSpan.
            var timeDisplay = TimeSpan.FromSeconds(_bookingTimer.RemainTime).Ceiling(1);
            // The label only counts down. If it shows 15 and a tick yields 11, it becomes 11, and
            // a later tick yielding 12 leaves it at 11.
            if (timeDisplay.Minutes < _currentTimeRemaining)
            {
                _currentTimeRemaining = timeDisplay.Minutes;
				BookingTimerDisplay = $"Reservación vence en {_currentTimeRemaining} min";
            }
        }

        /// <summary>
        /// With fromExternalVM set, the booked scooter's pin is also removed from the map.
        /// </summary>
        public void ResetBookingResources(bool fromExternalVM = false, bool restarting = false)
        {
            ReleaseBookingTimer();
            if (fromExternalVM)
            {
                var scooterCopy = _booking?.Scooter;
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    _mainMapVM.CustomMap_RemovePin(scooterCopy);
                });

            }

            // The status is read before the background task starts. The clear-route flag is true
            // only when a status exists and it is not Booking.
            var latestStatus = _mainMapVM.GetUserStatus();
            Task.Run(async () =>
            {
                await _mainMapVM.CustomMap_ClearRoute(latestStatus != null && latestStatus.status != AvailableStatus.Booking);
            });

            // Clearing these makes a completion that arrives late take the error branch in
            // HandleBookingTimerElapsed.
            _userStatus = null;
            _booking = null;
            BookingTimerDisplay = string.Empty;
            _tapCountOnCancelBooking = 0;
            AskForBookingCancellationConfirmation = false;
        }

        private void ReleaseBookingTimer()
        {
            // Stopping the timer and detaching both handlers keeps a released timer from calling
            // back into this view model.
            if (_bookingTimer != null)
            {
                _bookingTimer.StopUpdating();
                _bookingTimer.Ticked -= BookingTimerTicked;
                _bookingTimer.Completed -= HandleBookingTimerElapsed;
                _bookingTimer = null;
            }
            LoggerService.Trace("Booking timer released", new LoggerData() { Level = "info", Type = "manual" });
        }

        #endregion
    }
}
