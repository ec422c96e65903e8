/*
 * Completion screen shown after the virtual training. It tracks the tutorial completion and loads
 * the stored account so the title agrees with the user's sex. The main button is labelled by
 * whether the stored signup steps list has any entries. The two commands go either to the training
 * events list or to the next onboarding step chosen by OnboardingHelper.
 */
using Zalraria.Helpers;
using Zalraria.Models.Onboarding;
using Zalraria.ViewModels.Base;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Zalraria.ViewModels.Onboarding
{
    public class TrainingEndedViewModel : BaseViewModel
    {
        #region Backing Fields
        private SignupAccount _newUser;
        private OnboardingList _signupSteps;
        private List<int> _tutorialVideosRemaining;
        private string _btnRideOrCompleteSignupText;
        private string _startRidingText;
        #endregion

        public string BtnRideOrCompleteSignupText
        {
            get { return _btnRideOrCompleteSignupText; }
            set { SetProperty(ref _btnRideOrCompleteSignupText, value); }
        }

        public string StartRidingText
        {
            get { return _startRidingText; }
            set { SetProperty(ref _startRidingText, value); }
        }

        public override async Task InitializeAsync(object navigationData)
        {
            FirebaseAnalyticsService.TrackTutorialComplete("virtual");

            try
            {
                _newUser = OnboardingHelper.GetOrUpdateSignupAccount();
                // A Profile.Sex of "M" gives "listo", and any other value gives "lista". If
                // Profile or Sex is null, the exception is reported in catch, and Title and the
                // texts after it stay unset.
                var sexVal = _newUser.Profile.Sex.Equals("M") ? "listo" : "lista";
                Title = $"¡Ya estás {sexVal}!";
                StartRidingText = $"Si te sientes {sexVal} para salir a las calles, reserva tu primer scooter.";
                // This default label is replaced when the signup steps list has entries.
                BtnRideOrCompleteSignupText = "Quiero viajar ahora";
                _signupSteps = OnboardingHelper.GetAllSignupSteps();
                _tutorialVideosRemaining = JsonConvert.DeserializeObject<List<int>>(AppSettings.TrainingVideosRemaining);
                
                // Any non-empty sequence switches the label, whether or not its steps are
                // completed.
                if (_signupSteps != null && _signupSteps.Sequence.Count > 0)
                {
                    BtnRideOrCompleteSignupText = "Completar mi registro";
                }
            }
            catch (Exception ex)
            {
                await LoggerService.SendReport(ex);
            }

            await base.InitializeAsync(true);
        }


        public ICommand GoToTrainingEventsCommand => _goToTrainingEventsCommand ??
            (_goToTrainingEventsCommand = new Command(async () => await ExecuteGoToTrainingEventsCommandAsync()));
        ICommand _goToTrainingEventsCommand;

        private async Task ExecuteGoToTrainingEventsCommandAsync()
        {
            await NavigationService.NavigateToAsync<TrainingEventsViewModel>();
        }

        public ICommand FinishSignupCommand => _finishSignupCommand ?? (_finishSignupCommand = new Command(async () => await ExecuteFinishSignupCommand()));
        ICommand _finishSignupCommand;

        /// <summary>
        /// OnboardingHelper decides which step comes next. This method only awaits that navigation.
        /// </summary>
        private async Task ExecuteFinishSignupCommand()
        {
            await OnboardingHelper.NavigateToNextOnboardingStepAsync();
        }
    }
}
