/*
 * Backs the post-ride feedback screen, where the rider gives a star rating, flags incident types
 * with descriptions, and sends them for the current ride. InitializeAsync must run first: it takes
 * the user status and ride from MainMapViewModel, which sending and resetting later depend on.
 * Toggling an incident type adds or removes an Incident in the shared _rideFeedback, and text
 * changes copy descriptions into it. After every star change, toggle or text change,
 * ValidateFeedbackFormat recomputes IsFeedbackReadyToSend. Sending rates the ride and then either
 * shows an app-store review prompt or closes the modal and resets the main map to a Ready status.
 */
using Zalraria.Helpers;
using Zalraria.Models;
using Zalraria.Models.Signup;
using Zalraria.Services;
using Zalraria.Services.Logger;
using Zalraria.Services.Models;
using Zalraria.ViewModels.Base;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Zalraria.ViewModels
{
    public class RideFeedbackExtendedViewModel : BaseViewModel
    {
        private Services.Ride.IRideService _rideService;
        private Services.Feedback.IFeedbackService _feedbackService;
        private MainMapViewModel _mainMapViewModel;
        /// <summary>
        /// Holds the incidents being reported, at most one per type while the toggles stay in step.
        /// It is created once in the constructor and updated in place by the add, remove and update
        /// helpers below.
        /// </summary>
        private RideFeedback _rideFeedback;
        private UserStatus _userStatus;
        private Models.Ride _ride;
        /// <summary>
        /// Re-entrancy guard for CloseModalAsync. It is true only while the modal is being popped,
        /// so a second close tap during that await is ignored.
        /// </summary>
        private bool _closingPage;

        private bool _isFeedbackReadyToSend;
        private bool _isReadyToReviewApp;

        private int _starsRating;
        private bool _wetHelmets;

        private string _feedbackTiresMessage;
        private string _feedbackBrakesMessage;
        private string _feedbackHelmetMessage;
        private string _feedbackLightsMessage;
        private string _feedbackRearboxMessage;
        private string _feedbackAppMessage;
        private string _feedbackOtherMessage;

        private bool _hasFrameTireSelected;
        private bool _hasFrameBrakesSelected;
        private bool _hasFrameHelmetSelected;
        private bool _hasFrameLightsSelected;
        private bool _hasFrameRearboxSelected;
        private bool _hasFrameAppSelected;
        private bool _hasFrameOtherSeleted;

        private bool _showReportExtended;
        /// <summary>
        /// Starts true. While it is false, ChangeWetHelmetsCommand does nothing.
        /// </summary>
        private bool _showWetHelmetsFeedback = true;

        private bool _isValidTiresText;
        private bool _isValidBrakesText;
        private bool _isValidHelmetText;
        private bool _isValidLightsText;
        private bool _isValidRearboxText;
        private bool _isValidAppText;
        private bool _isValidOtherText;

        private ICommand _showReportExtendedCommand;
        private ICommand _selectIncidentTypeCommand;
        private ICommand _sendFeedbackCommand;

        public RideFeedbackExtendedViewModel(Services.Ride.IRideService rideService, 
            Services.Feedback.IFeedbackService feedbackService,
            MainMapViewModel mainMapViewModel)
        {
            _rideService = rideService;
            _feedbackService = feedbackService;
            _mainMapViewModel = mainMapViewModel;
            _rideFeedback = new RideFeedback();
        }

        public override Task InitializeAsync(object navigationData)
        {
            NotificationService.ClearNotifications();

            // _ride comes from this status, so a null status throws here rather than later.
            _userStatus = _mainMapViewModel.GetUserStatus();
            _ride = _userStatus.Ride;

            // The StarsRating assignment two lines down runs ValidateFeedbackFormat and overrides
            // this value. With no incidents and 0 stars, the send flag ends up false.
            IsFeedbackReadyToSend = true;
            IsReadyToReviewApp = false;
            StarsRating = 0;
            Title = "¿Qué tal tu viaje?";

            // No asynchronous work is done, so a completed task is returned.
            return Task.FromResult(true);
        }

        public bool IsFeedbackReadyToSend
        {
            get { return _isFeedbackReadyToSend; }
            set { SetProperty(ref _isFeedbackReadyToSend, value);}
        }

        public bool IsReadyToReviewApp
        {
            get { return _isReadyToReviewApp; }
            set { SetProperty(ref _isReadyToReviewApp, value);}
        }

        public int StarsRating 
        { 
            get { return _starsRating; }
            set
            {
                // Revalidates on every change. For example, 4 stars with a Tires incident whose
                // description is still blank gives IsFeedbackReadyToSend = false.
                SetProperty(ref _starsRating, value);
                ValidateFeedbackFormat();
            }
        }

        /// <summary>
        /// When true, ValidateFeedbackFormat no longer requires a Helmet description, and sending
        /// appends a wet-helmets note to the Helmet incident if there is one.
        /// </summary>
        public bool WetHelmets
        {
            get { return _wetHelmets; }
            set { SetProperty(ref _wetHelmets, value); }
        }

        public bool ShowWetHelmetsFeedback
        {
            get { return _showWetHelmetsFeedback; }
            set { SetProperty(ref _showWetHelmetsFeedback, value); }
        }

        public string FeedbackTiresMessage
        {
            get { return _feedbackTiresMessage; }
            set { SetProperty(ref _feedbackTiresMessage, value); }
        }

        public string FeedbackBrakesMessage
        {
            get { return _feedbackBrakesMessage; }
            set { SetProperty(ref _feedbackBrakesMessage, value); }
        }

        public string FeedbackHelmetMessage
        {
            get { return _feedbackHelmetMessage; }
            set { SetProperty(ref _feedbackHelmetMessage, value); }
        }

        public string FeedbackLightsMessage
        {
            get { return _feedbackLightsMessage; }
            set { SetProperty(ref _feedbackLightsMessage, value); }
        }

        public string FeedbackRearboxMessage
        {
            get { return _feedbackRearboxMessage; }
            set { SetProperty(ref _feedbackRearboxMessage, value); }
        }

        public string FeedbackAppMessage
        {
            get { return _feedbackAppMessage; }
            set { SetProperty(ref _feedbackAppMessage, value); }
        }

        public string FeedbackOtherMessage
        {
            get { return _feedbackOtherMessage; }
            set { SetProperty(ref _feedbackOtherMessage, value); }
        }

        public bool HasFrameTireSelected
        {
            get { return _hasFrameTireSelected; }
            set { SetProperty(ref _hasFrameTireSelected, value); }
        }

        public bool HasFrameBrakesSelected
        {
            get { return _hasFrameBrakesSelected; }
            set { SetProperty(ref _hasFrameBrakesSelected, value); }
        }

        public bool HasFrameHelmetSelected
        {
            get { return _hasFrameHelmetSelected; }
            set { SetProperty(ref _hasFrameHelmetSelected, value); }
        }

        public bool HasFrameLightsSelected
        {
            get { return _hasFrameLightsSelected; }
            set { SetProperty(ref _hasFrameLightsSelected, value); }
        }

        public bool HasFrameRearboxSelected
        {
            get { return _hasFrameRearboxSelected; }
            set { SetProperty(ref _hasFrameRearboxSelected, value); }
        }

        public bool HasFrameAppSelected
        {
            get { return _hasFrameAppSelected; }
            set { SetProperty(ref _hasFrameAppSelected, value); }
        }

        public bool HasFrameOtherSelected
        {
            get { return _hasFrameOtherSeleted; }
            set { SetProperty(ref _hasFrameOtherSeleted, value); }
        }

        public bool ShowReportExtended
        {
            get { return _showReportExtended; }
            set { SetProperty(ref _showReportExtended, value); }
        }

        /// <summary>
        /// The IsValid*Text flags are set only by the matching text-changed handlers, from whether
        /// the editor text is non-empty. They do not feed IsFeedbackReadyToSend.
        /// </summary>
        public bool IsValidTiresText
        {
            get { return _isValidTiresText; }
            set { SetProperty(ref _isValidTiresText, value); }
        }

        public bool IsValidBrakesText
        {
            get { return _isValidBrakesText; }
            set { SetProperty(ref _isValidBrakesText, value); }
        }

        public bool IsValidHelmetText
        {
            get { return _isValidHelmetText; }
            set { SetProperty(ref _isValidHelmetText, value); }
        }

        public bool IsValidLightsText
        {
            get { return _isValidLightsText; }
            set { SetProperty(ref _isValidLightsText, value); }
        }

        public bool IsValidRearboxText
        {
            get { return _isValidRearboxText; }
            set { SetProperty(ref _isValidRearboxText, value); }
        }

        public bool IsValidAppText
        {
            get { return _isValidAppText; }
            set { SetProperty(ref _isValidAppText, value); }
        }

        public bool IsValidOtherText
        {
            get { return _isValidOtherText; }
            set { SetProperty(ref _isValidOtherText, value); }
        }

        // COMMANDS

        public ICommand ShowReportExtendedCommand => _showReportExtendedCommand ?? (_showReportExtendedCommand = new Command(() => ExecuteShowReportExtended()));

        private void ExecuteShowReportExtended()
        {
            // Only opens the extended report. NavigateAndReset sets it back to false. While it is
            // false, sending clears FeedbackOtherMessage.
            ShowReportExtended = true;
        }

        /// <summary>
        /// Lazily created and cached. The command parameter must be a string naming an
        /// IncidentType.
        /// </summary>
        public ICommand SelectIncidentTypeCommand => _selectIncidentTypeCommand ?? (_selectIncidentTypeCommand = new Command<object>(ExecuteSelectIncidentType));

        private void ExecuteSelectIncidentType(object type)
        {
            // A null parameter is ignored without revalidating.
            if (type == null)
                return;

            // The parameter is cast to string, so a non-string parameter throws here.
            var incidentType = NotificationData.ParseEnum<IncidentType>((string) type);
            // Each case flips that type's selection. A value outside these cases changes nothing
            // but is still revalidated below.
            switch (incidentType)
            {
                case IncidentType.Tires:
                    TiresSelected();
                    break;
                case IncidentType.Brakes:
                    BrakesSelected();
                    break;
                case IncidentType.Helmet:
                    HelmetSelected();
                    break;
                case IncidentType.Rearbox:
                    RearboxSelected();
                    break;
                case IncidentType.Lights:
                    LightsSelected();
                    break; 
                case IncidentType.App:
                    AppSelected();
                    break;
                case IncidentType.Other:
                    OtherSelected();
                    break;
            }

            // A newly added incident has no description, so selecting any type usually turns
            // IsFeedbackReadyToSend off until its text is typed. For example, 5 stars plus Tires
            // selected gives false. Helmet with WetHelmets on is exempt.
            ValidateFeedbackFormat();
        }

        // SEND

        public ICommand SendFeedbackCommand => _sendFeedbackCommand ?? (_sendFeedbackCommand = new Command(async () => await ExecuteSendFeedbackAsync(), () => !TaskNotifier.IsRunning));

        /// <summary>
        /// Sends the rating and incidents. On success it either switches the screen to the review
        /// prompt or closes and resets. Each failure branch re-enables sending.
        /// </summary>
        private async Task ExecuteSendFeedbackAsync()
        {
            try
            {
                IsBusy = true;
                // The SendFeedbackCommand can-execute predicate reads this flag. The finally block
                // clears it on every exit, including the early returns.
                TaskNotifier.IsRunning = true;
                LoggerService.Trace("Send feedback", new LoggerData { Level = "debug", Type = "navigation" });

                // If the base check fails, the method returns early. IsFeedbackReadyToSend keeps
                // its value and only the busy flags are cleared.
                if (!await CanExecuteRide())
                    return;

                // Turned off while the request is in flight. Every catch branch turns it back on,
                // and the success path leaves it off.
                IsFeedbackReadyToSend = false;

                // Needs InitializeAsync to have set _ride. If it is null, the
                // NullReferenceException lands in the general catch and shows the generic alert.
                _rideFeedback.TripId = _ride.Id;
                _rideFeedback.Rating = _starsRating;

                // Only the bound text is cleared here. An Other description already copied into
                // _rideFeedback by UpdateIncident stays as it is.
                if (!ShowReportExtended || string.IsNullOrEmpty(FeedbackOtherMessage))
                    FeedbackOtherMessage = string.Empty;

                // The note is added only when a Helmet incident exists. With an empty description
                // it becomes "Cascos se dejan mojados". With "Roto" it becomes "Roto. Cascos se
                // dejan mojados".
                if (WetHelmets)
                {
                    var existentHelmet = _rideFeedback.Incidents?.FirstOrDefault(f => f.Type == IncidentType.Helmet);
                    if (existentHelmet != null)
                    {
                        if (string.IsNullOrEmpty(existentHelmet.Description))
                            existentHelmet.Description = "Cascos se dejan mojados";
                        else
                            existentHelmet.Description += ". Cascos se dejan mojados";
                    }
                }

                // Tracked before the request, so it is recorded even when RateRide throws.
                FirebaseAnalyticsService.TrackRatingSent(_starsRating);
                await _rideService.RateRide(_rideFeedback);

                // True for no incidents, or for a single incident that is Other or sent with
                // WetHelmets on. For example, [Other] gives true, [Helmet] with WetHelmets gives
                // true, and [Tires] with WetHelmets off gives false.
                var hasOnlyDefaultFeedback = !_rideFeedback.Incidents.Any() || (_rideFeedback.Incidents.Count == 1 && (_rideFeedback.Incidents.First().Type == IncidentType.Other || WetHelmets));


                // The review prompt appears on at most three 5-star sends in total. With a stored
                // count of 2 it is shown and the count becomes 3, so later sends skip it. The
                // return leaves the modal open; OpenAppStoreCommand or CloseModalCommand closes
                // it.
                if (AppSettings.ReviewOnAppStoreAskCount < 3 && StarsRating == 5 && hasOnlyDefaultFeedback)
                {
                    Title = "¿Estás disfrutando la app?";
                    AppSettings.ReviewOnAppStoreAskCount++;
                    IsReadyToReviewApp = true;
                    return;
                }

                // Ratings 1 to 4 get the "keep working" toast. 0, or 5 without the prompt, gets
                // the thank-you toast.
                if (StarsRating > 0 && StarsRating < 5)
                    DialogService.ShowToast("Seguimos trabajando para ganarnos tus 5 estrellas ;)", 2500);
                else
                    DialogService.ShowToast("Muchas gracias por tu feedback :)", 2500);

                // CloseModalAsync increments RideCount, and NavigateAndReset then passes that
                // count to the map.
                await CloseModalAsync();
                await NavigateAndReset();
            }
            catch (Services.Request.Exceptions.ServiceAuthenticationException)
            {
                // After an authentication failure, stored settings are wiped and the app goes back
                // to the home screen.
                AppSettings.Clear();
                await NavigationService.NavigateToAsync<HomeViewModel>();
                IsFeedbackReadyToSend = true;
            }
            catch (HttpRequestException httpEx)
            {
                // HTTP failures are reported with a tag, and the exception message is shown to the
                // rider as is.
                await LoggerService.SendReport(httpEx, new[] { "api-zalraria" });

                await DialogService.ShowAlertAsync(httpEx.Message, "¡Ups!", "OK");
                IsFeedbackReadyToSend = true;
            }
            catch (Exception ex)
            {
                // Any other failure shows a generic message. The exception goes to the console and
                // the report service.
                System.Console.WriteLine(ex);
                await DialogService.ShowAlertAsync("No pudimos completar esa petición.", "¡Ups!", "OK");
                await LoggerService.SendReport(ex);
                IsFeedbackReadyToSend = true;
            }
            finally
            {
                // Runs after every exit path, including the early return and the review-prompt
                // return.
                IsBusy = false;
                TaskNotifier.IsRunning = false;
            }
        }

        /// <summary>
        /// Unlike the cached commands above, this getter builds a new Command on every read.
        /// </summary>
        public ICommand OpenAppStoreCommand => new Command(async () => await ExecuteOpenAppStoreAsync());

        /// <summary>
        /// Reached from the review prompt. It tries to open the store, records the ask, then closes
        /// and resets like a normal send.
        /// </summary>
        private async Task ExecuteOpenAppStoreAsync()
        {
            TaskNotifier.IsRunning = true;

            if (await BrowserHelper.OpenAppStore(false))
            {
                DialogService.ShowToast("Redireccionando a Play Store...", 2500);
                // Setting the count to 3 stops further prompts (the send check needs less than 3)
                // and lets SaveAskedToReviewOnAppStore pass its count check. If the store did not
                // open, the count is left as it was.
                AppSettings.ReviewOnAppStoreAskCount = 3;
            }

            TaskNotifier.IsRunning = false;

            SaveAskedToReviewOnAppStore();
            await CloseModalAsync();
            await NavigateAndReset();
        }

        public ICommand CloseModalCommand => new Command(async () => await ExecuteCloseModalCommand());

        private async Task ExecuteCloseModalCommand()
        {
            // Ignores the tap while a close is already in progress.
            if (_closingPage)
                return;

            await CloseModalAsync();
            await NavigateAndReset();
        }

        /// <summary>
        /// Tells the server once that the rider was asked to review. It is skipped when the local
        /// setting is already true or fewer than three asks have happened.
        /// </summary>
        private void SaveAskedToReviewOnAppStore()
        {
            if (UserEssentialInfo.UserSettings.AskedToReviewOnAppStore)
                return;

            if (AppSettings.ReviewOnAppStoreAskCount < 3) 
                return;

            // The call runs in the background and is not awaited, so closing continues at once.
            // Its exceptions are caught and reported inside the task.
            Task.Run(async () =>
            {
                try
                {
                    await _rideService.SaveAskedToReviewOnAppStore();
                    // The flag is set only after the server call succeeds, so a failure leaves it
                    // false and a later call tries again.
                    UserEssentialInfo.UserSettings.AskedToReviewOnAppStore = true;
                }
                catch (Exception e)
                {
                    System.Console.WriteLine(e);
                    await LoggerService.SendReport(e, new[]{"SaveAskedToReviewOnAppStore"});
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Pops the feedback modal and counts the finished ride. The guard flag stops overlapping
        /// closes.
        /// </summary>
        private async Task CloseModalAsync()
        {
            if (_closingPage)
                return;

            _closingPage = true;

            // Only a status that exists with a count of zero or more is incremented. For example,
            // 0 becomes 1 and tracks the first ride, 4 becomes 5 and tracks the fifth, and 6
            // becomes 7 with nothing tracked.
            if (_userStatus != null && _userStatus.RideCount >= 0)
            {
                _userStatus.RideCount++;
                if (_userStatus.RideCount == 1)
                    Locator.Instance.Resolve<Zalraria.Services.Firebase.IFirebaseAnalyticsService>().TrackFirstRide();
                if (_userStatus.RideCount == 5)
                    Locator.Instance.Resolve<Zalraria.Services.Firebase.IFirebaseAnalyticsService>().TrackFifthRide();
            }

            // Each close also tries to record the review ask, whichever path led here.
            SaveAskedToReviewOnAppStore();
            await NavigationService.PopModalAsync();
            // Reset only after the pop completes. If PopModalAsync throws, the flag stays true.
            _closingPage = false;
        }

        private async Task NavigateAndReset()
        {
            // The map is reset with a fresh Ready status that carries the rider's profile and the
            // RideCount just increased in CloseModalAsync. This must run after CloseModalAsync and
            // before _userStatus is cleared below, or the count is lost and _userStatus is null here.
            await _mainMapViewModel.InitializeAsync(new UserStatus()
            {
                status = AvailableStatus.Ready,
                RideCount = _userStatus.RideCount,
                UserProfile = _userStatus.UserProfile
            });

            // Setting StarsRating to 0 revalidates, which turns sending off. _userStatus and _ride
            // are null afterwards, so sending again needs a fresh InitializeAsync.
            ShowReportExtended = false;
            StarsRating = 0;
            _userStatus = null;
            _ride = null;
        }

        public ICommand OtherTextChangedCommand => new Command<object>(ExecuteOtherTextChanged);

        /// <summary>
        /// The parameter decides IsValidOtherText only. The stored description comes from
        /// FeedbackOtherMessage, that is, whatever the binding has already written.
        /// </summary>
        private void ExecuteOtherTextChanged(object text)
        {
            if (text == null)
                return;

            var editorText = (string)text;
            IsValidOtherText = editorText.Length > 0;

            // UpdateIncident does nothing when Other is not selected, so typing in an unselected
            // editor adds no incident.
            ValidateFeedbackFormat(new Incident()
            {
                Type = IncidentType.Other,
                Description = FeedbackOtherMessage
            });
        }

        public ICommand TiresTextChangedCommand => new Command<object>(ExecuteTiresTextChanged);

        private void ExecuteTiresTextChanged(object text)
        {
            // Same steps as ExecuteOtherTextChanged, for the Tires editor and incident.
            if (text == null)
                return;
            var editorText = (string)text;
            IsValidTiresText = editorText.Length > 0;
            ValidateFeedbackFormat(new Incident()
            {
                Type = IncidentType.Tires,
                Description = FeedbackTiresMessage
            });
        }

        public ICommand BrakesTextChangedCommand => new Command<object>(ExecuteBrakesTextChanged);

        private void ExecuteBrakesTextChanged(object editorText)
        {
            // Same steps as ExecuteOtherTextChanged, for the Brakes editor and incident.
            if (editorText == null)
                return;

            var text = (string)editorText;
            IsValidBrakesText = text.Length > 0;
            ValidateFeedbackFormat(new Incident()
            {
                Type = IncidentType.Brakes,
                Description = FeedbackBrakesMessage
            });
        }

        public ICommand HelmetTextChangedCommand => new Command<object>(ExecuteHelmetTextChanged);

        private void ExecuteHelmetTextChanged(object text)
        {
            // Same steps as ExecuteOtherTextChanged, for the Helmet editor and incident.
            if (text == null)
                return;
            var editorText = (string)text;
            IsValidHelmetText = editorText.Length > 0;
            ValidateFeedbackFormat(new Incident()
            {
                Type = IncidentType.Helmet,
                Description = FeedbackHelmetMessage
            });
        }

        public ICommand LightsTextChangedCommand => new Command<object>(ExecuteLightsTextChanged);

        private void ExecuteLightsTextChanged(object text)
        {
            // Same steps as ExecuteOtherTextChanged, for the Lights editor and incident.
            if (text == null)
                return;

            var editorText = (string)text;
            IsValidLightsText = editorText.Length > 0;
            ValidateFeedbackFormat(new Incident()
            {
                Type = IncidentType.Lights,
                Description = FeedbackLightsMessage
            });
        }

        public ICommand RearboxTextChangedCommand => new Command<object>(ExecuteRearboxTextChanged);

        private void ExecuteRearboxTextChanged(object text)
        {
            // Same steps as ExecuteOtherTextChanged, for the Rearbox editor and incident.
            if (text == null)
                return;
            var editorText = (string) text;
            IsValidRearboxText = editorText.Length > 0;
            ValidateFeedbackFormat(new Incident()
            {
                Type = IncidentType.Rearbox,
                Description = FeedbackRearboxMessage
            });
        }

        public ICommand AppTextChangedCommand => new Command<object>(ExecuteAppTextChanged);

        private void ExecuteAppTextChanged(object text)
        {
            // Same steps as ExecuteOtherTextChanged, for the App editor and incident.
            if (text == null)
                return;

            var editorText = (string)text;
            IsValidAppText = editorText.Length > 0;
            ValidateFeedbackFormat(new Incident()
            {
                Type = IncidentType.App,
                Description = FeedbackAppMessage
            });
        }

        public ICommand ChangeWetHelmetsCommand => new Command(ExecuteChangeWetHelmetsCommand);

        private void ExecuteChangeWetHelmetsCommand()
        {
            if (!ShowWetHelmetsFeedback)
                return;

            // WetHelmets and the Helmet selection flip together. If Helmet was already selected,
            // turning WetHelmets on deselects it, which clears the Helmet text and removes its
            // incident.
            WetHelmets = !WetHelmets;
            HelmetSelected();
            // No ValidateFeedbackFormat call follows, so IsFeedbackReadyToSend keeps its value
            // until the next star, toggle or text change.
            ForceBindablePropsRefresh();
        }

        // CASES

        private void TiresSelected()
        {
            // Each *Selected method flips its flag and keeps _rideFeedback in step: it adds the
            // incident when the flag turns on and removes it when the flag turns off.
            HasFrameTireSelected = !HasFrameTireSelected;

            if (HasFrameTireSelected)
                AddIncidentToRequest(IncidentType.Tires);
            else
            {
                // Clearing the text on deselect means a reselected type starts empty and needs a
                // new description.
                FeedbackTiresMessage = string.Empty;
                RemoveIncidentFromRequest(IncidentType.Tires);
            }
        }

        private void BrakesSelected()
        {
            // Same pattern as TiresSelected, for Brakes.
            HasFrameBrakesSelected = !HasFrameBrakesSelected;

            if (HasFrameBrakesSelected)
                AddIncidentToRequest(IncidentType.Brakes);
            else
            {
                FeedbackBrakesMessage = string.Empty;
                RemoveIncidentFromRequest(IncidentType.Brakes);
            }
        }

        private void HelmetSelected()
        {
            // Same pattern as TiresSelected, for Helmet. ExecuteChangeWetHelmetsCommand also calls
            // this.
            HasFrameHelmetSelected = !HasFrameHelmetSelected;

            if (HasFrameHelmetSelected)
                AddIncidentToRequest(IncidentType.Helmet);
            else
            {
                FeedbackHelmetMessage = string.Empty;
                RemoveIncidentFromRequest(IncidentType.Helmet);
            }
        }

        private void RearboxSelected()
        {
            // Same pattern as TiresSelected, for Rearbox.
            HasFrameRearboxSelected = !HasFrameRearboxSelected;

            if (HasFrameRearboxSelected)
                AddIncidentToRequest(IncidentType.Rearbox);
            else
            {
                FeedbackRearboxMessage = string.Empty;
                RemoveIncidentFromRequest(IncidentType.Rearbox);
            }
        }

        private void LightsSelected()
        {
            // Same pattern as TiresSelected, for Lights.
            HasFrameLightsSelected = !HasFrameLightsSelected;

            if (HasFrameLightsSelected)
                AddIncidentToRequest(IncidentType.Lights);
            else
            {
                FeedbackLightsMessage = string.Empty;
                RemoveIncidentFromRequest(IncidentType.Lights);
            }
        }

        private void AppSelected()
        {
            // Same pattern as TiresSelected, for App.
            HasFrameAppSelected = !HasFrameAppSelected;

            if (HasFrameAppSelected)
                AddIncidentToRequest(IncidentType.App);
            else
            {
                FeedbackAppMessage = string.Empty;
                RemoveIncidentFromRequest(IncidentType.App);
            }
        }

        private void OtherSelected()
        {
            // Same pattern as TiresSelected, for Other.
            HasFrameOtherSelected = !HasFrameOtherSelected;

            if (HasFrameOtherSelected)
                AddIncidentToRequest(IncidentType.Other);
            else
            {
                FeedbackOtherMessage = string.Empty;
                RemoveIncidentFromRequest(IncidentType.Other);
            }
        }

        // REMOVING AND ADDING INCIDENT TO FEEDBACK OBJECT

        private void RemoveIncidentFromRequest(IncidentType formType)
        {
            // Find returns the first incident of the type, so only one entry is removed. A missing
            // one is ignored.
            var incident = _rideFeedback.Incidents.Find(x => formType == x.Type);

            if (incident != null)
                _rideFeedback.Incidents.Remove(incident);
        }

        private void AddIncidentToRequest(IncidentType formType)
        {
            // There is no duplicate check. The alternating toggle in the *Selected methods is what
            // keeps this to one incident per type.
            _rideFeedback.Incidents.Add(new Incident() { Type = formType });
        }

        private void UpdateIncident(IncidentType formType, string description)
        {
            // A description is stored only for a type that is currently selected.
            var incident = _rideFeedback.Incidents.Find(x => formType == x.Type);

            if (incident == null) return;

            incident.Description = description;
        }

        //  FORMS VALIDATION

        private void ValidateFeedbackFormat(Incident incident = null)
        {
            // Starts valid and fails on the first incident that still needs a description. With no
            // incidents, only the star rating decides.
            var framesFieldIsValid = true;

            // The incoming description is written first so the loop below sees it.
            if (incident != null)
                UpdateIncident(incident.Type, incident.Description);

            foreach (var frame in _rideFeedback.Incidents)
            {
                // With WetHelmets on, the Helmet incident needs no typed description, since
                // sending adds the note itself.
                if (WetHelmets && frame.Type == IncidentType.Helmet)
                    continue;
                // Null, empty or whitespace-only descriptions all count as missing.
                if (String.IsNullOrWhiteSpace(frame.Description))
                {
                    framesFieldIsValid = false;
                    break;
                }
            }

            // For example, 3 stars with Brakes described as "ruido" gives true, 0 stars gives
            // false, and 5 stars with an empty Lights description gives false.
            IsFeedbackReadyToSend = framesFieldIsValid && StarsRating > 0;
        }
    }
}
