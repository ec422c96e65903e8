/*
 * Lets the user choose between in-person and online training. Initialization loads the signup
 * account into _newUser. Each command then writes the chosen TrainingMethod on that account,
 * passes it back to OnboardingHelper, and navigates: it pushes the event list for in-person
 * training, or opens the video hub modally for online training. Both commands are gated by
 * CanExecute and IsBusy, report failures, and clear IsBusy in finally.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Zalraria.Helpers;
using Zalraria.Models.Onboarding;
using Zalraria.Services;
using Zalraria.Services.Models;
using Zalraria.ViewModels.Base;
using Xamarin.Forms;

namespace Zalraria.ViewModels.Onboarding
{
    public class TrainingInfoViewModel : OnboardingBaseViewModel
    {
        /// <summary>
        /// Holds the account from initialization. If that lookup throws, it stays unset, and a
        /// command that writes TrainingMethod ends in the generic error alert.
        /// </summary>
        private SignupAccount _newUser { get; set; }
        public TrainingInfoViewModel()
        {
        }
        
        #region Initialize
        
        public override async Task InitializeAsync(object navigationData)
        {
            try
            {
                _newUser = OnboardingHelper.GetOrUpdateSignupAccount();
            }
            catch (Exception e)
            {
                // The failure is reported and initialization still completes.
                await LoggerService.SendReport(e);
            }
            await base.InitializeAsync(true);
        }
        #endregion
        
        #region GoToTrainingEvents command

        ICommand _goToTrainingEventsCommand;
        public ICommand GoToTrainingEventsCommand => _goToTrainingEventsCommand ?? 
                                                     (_goToTrainingEventsCommand = new Command(
                                                         async () => await ExecuteGoToTrainingEventsCommandAsync())
                                                     );

        private async Task ExecuteGoToTrainingEventsCommandAsync()
        {
            var canExecute = await CanExecute();
            if (!canExecute)
                return;
            
            try
            {
                IsBusy = true;

                // "personal" is recorded and tracked only while the virtual step is incomplete.
                // Otherwise the page navigates without changing the method.
                if (!OnboardingHelper.IsStepCompleted("induccion_virtual"))
                {
                    _newUser.TrainingMethod = "personal";
                    OnboardingHelper.GetOrUpdateSignupAccount(_newUser);
                    FirebaseAnalyticsService.TrackTutorialBegin("personal");
                }

                await NavigationService.NavigateToAsync<TrainingEventsViewModel>();
            }
            catch (HttpRequestException httpEx)
            {
                await DialogService.ShowAlertAsync(httpEx.Message, "¡Ups!", "OK");
                await LoggerService.SendReport(httpEx);
            }
            catch (Exception ex)
            {
                await DialogService.ShowAlertAsync("No pudimos completar esa petición.", "¡Ups!", "OK");
                await LoggerService.SendReport(ex);
            }
            finally
            {
                IsBusy = false;
            }

        }

        #endregion
        
        #region GoToOnlineTraining command

        ICommand _goToOnlineTrainingCommand;
        public ICommand GoToOnlineTrainingCommand => _goToOnlineTrainingCommand ?? 
                                                     (_goToOnlineTrainingCommand = new Command(
                                                         async () => await ExecuteGoToOnlineTrainingCommandAsync()
                                                     ));

        private async Task ExecuteGoToOnlineTrainingCommandAsync()
        {
            var canExecute = await CanExecute();
            if (!canExecute)
                return;

            try
            {
                IsBusy = true;
                
                var signupSteps = OnboardingHelper.GetAllSignupSteps();

                // With six or more tutorial videos remaining, the start of a virtual tutorial is
                // tracked. With five or fewer it is not.
                if (OnboardingHelper.GetTutorialVideosRemaining().Count >= 6)
                {
                    var step = signupSteps.Sequence.Find(x => x.Tag == "induccion_virtual");

                    var body = new TrainingActionRequest
                    {
                        ClientId = AppSettings.ClientId,
                        Action = "pick",
                        TrainingType = "virtual",
                        OnboardingStep = step
                    };
                    
                    FirebaseAnalyticsService.TrackTutorialBegin("virtual");
                }
                // The method is set to "virtual" and the online mode flag is set whatever the
                // remaining count, before the hub opens.
                _newUser.TrainingMethod = "virtual";
                OnboardingHelper.GetOrUpdateSignupAccount(_newUser);
                AppSettings.OnlineTrainingModeActivated = true;
                
                // This opens modally, unlike the in-person path, which pushes a page.
                await NavigationService.NavigateToModalAsync<TrainingVideoHubViewModel>();
                
            }
            catch (HttpRequestException httpEx)
            {
                await DialogService.ShowAlertAsync(httpEx.Message, "¡Ups!", "OK");
                await LoggerService.SendReport(httpEx);
            }
            catch (Exception ex)
            {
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
