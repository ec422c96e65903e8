/*
 * Detail view for one in-person training event, which arrives as navigation data. It shows the
 * event's start time, instructor and venue address, and lets the user confirm the event.
 * Confirming sends a "schedule" action with the stored client id, then opens the confirmation
 * modal with the same event. The other two commands open the online video hub or close this modal,
 * and closing is ignored while a confirmation is running.
 */
using Zalraria.Extensions.Onboarding;
using Zalraria.Helpers;
using Zalraria.Models;
using Zalraria.Services;
using Zalraria.Services.Facebook;
using Zalraria.Services.Models;
using Zalraria.ViewModels.Base;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Zalraria.ViewModels.Onboarding
{
    public class TrainingEventDetailsViewModel : OnboardingBaseViewModel
    {
        #region Backing Fields

        private string _timeText;
        private string _instructorText;
        public string _venueText;

        #endregion

        public TrainingEvent Event { get; set; }

        public string TimeText
        {
            get { return _timeText; }
            set { SetProperty(ref _timeText, value); }
        }

        public string InstructorText
        {
            get { return _instructorText; }
            set { SetProperty(ref _instructorText, value); }
        }

        public string VenueText
        {
            get { return _venueText; }
            set { SetProperty(ref _venueText, value); }
        }

        public override async Task InitializeAsync(object navigationData)
        {
            // The navigation argument must be a TrainingEvent, because the as-cast yields null for
            // anything else.
            Event = navigationData as TrainingEvent;

            // The start time is formatted by an extension method on TrainingEvent.
            TimeText = Event.GetDisplayStartTime();
            InstructorText = Event.Instructor;
            VenueText = Event.Venue.Address;

            await base.InitializeAsync(true);
        }


        #region Command Definition

        public ICommand ConfirmTrainingCommand => _confirmTrainingCommand ?? (_confirmTrainingCommand = new Command(async () => await ExecuteConfirmTrainingCommandAsync()));
        ICommand _confirmTrainingCommand;

        private async Task ExecuteConfirmTrainingCommandAsync()
        {
            var canExecute = await CanExecute();
            if (!canExecute) { return; }

            try {

                IsBusy = true;

                var defaultSteps = OnboardingHelper.GetDefaultOnboardingStepsList();
                var step = defaultSteps.Sequence[1];
                // The request pairs the "personal" training type with this event's id. ClientId is
                // the value stored in AppSettings at sign-up. The step attached is a fixed object
                // tagged "induccion_virtual" with Required set to 0.
                var actionRequest = new TrainingActionRequest
                {
                    ClientId = AppSettings.ClientId,
                    Action = "schedule",
                    TrainingType = "personal",
                    EventId = Event.id,
                    OnboardingStep = new Zalraria.Models.Onboarding.OnboardingStep()
                    {
                        Id = 18,
                        Name = "Agenda tu induccion",
                        Tag = "induccion_virtual",
                        Required = 0
                    }

                };
                // The confirmation modal opens only after the registration call returns. If the
                // call throws, the user stays here and sees an alert.
                await ProfileService.RegisterTrainingAction(actionRequest);

                await NavigationService.NavigateToModalAsync<TrainingPersonalConfirmedViewModel>(Event);
            }
            catch (System.Net.Http.HttpRequestException httpEx)
            {
                System.Console.WriteLine(httpEx);
                await DialogService.ShowAlertAsync(httpEx.Message, "¡Ups!", "OK");
                await LoggerService.SendReport(httpEx);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
                await DialogService.ShowAlertAsync("No pudimos completar esa petición.", "¡Ups!", "OK");
                await LoggerService.SendReport(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public ICommand GoToOnlineTrainingCommand => _goToOnlineTrainingCommand ?? (_goToOnlineTrainingCommand = new Command(async () => await ExecuteGoToOnlineTrainingAsync()));
        ICommand _goToOnlineTrainingCommand;

        private async Task ExecuteGoToOnlineTrainingAsync()
        {
            await NavigationService.NavigateToModalAsync<TrainingVideoHubViewModel>();
        }


        public ICommand CloseModalCommand => _closeModalCommand ?? (_closeModalCommand = new Command(async () => await ExecuteCloseModalAsync()));
        ICommand _closeModalCommand;

        private async Task ExecuteCloseModalAsync()
        {
            // Closing is skipped while a confirmation holds IsBusy, so the modal cannot be popped
            // in the middle of the request.
            if (IsBusy)
                return;

            await NavigationService.PopModalAsync();
        }

        #endregion
    }
}
