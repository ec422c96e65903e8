/*
 * Lets a new user choose how to take the driving training: an in-person session or the online
 * video lessons. InitializeAsync loads the stored SignupAccount. Each command checks CanExecute
 * and holds IsBusy while it navigates modally to the chosen flow. The in-person path records
 * "personal" as the training method unless the virtual-training step is already complete. The
 * online path sets the online mode flag in AppSettings before it opens the video hub.
 */
using Zalraria.Helpers;
using Zalraria.Models;
using Zalraria.Models.Onboarding;
using Zalraria.Services.Facebook;
using Zalraria.ViewModels.Base;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Zalraria.ViewModels.Onboarding
{
    public class TrainingDetailsViewModel : OnboardingBaseViewModel
    {
        #region Backing Fields

        private string _onlineTrainingButtonText;

        #endregion

        /// <summary>
        /// This holds the account read in InitializeAsync. If that read throws, the error is
        /// reported and the field keeps its previous value.
        /// </summary>
        private SignupAccount _newUser { get; set; }

        public string OnlineTrainingButtonText
        {
            get { return _onlineTrainingButtonText; }
            set { SetProperty(ref _onlineTrainingButtonText, value); }
        }

        public override async Task InitializeAsync(object navigationData)
        {
            // The label is set before the account load, so the button has text even when the load
            // fails.
            OnlineTrainingButtonText = "Tomar clase de manejo en línea";
            try
            {
                _newUser = OnboardingHelper.GetOrUpdateSignupAccount();
            }
            catch (Exception ex)
            {
                await LoggerService.SendReport(ex);
            }
            await base.InitializeAsync(true);
        }


        #region Command Definition

        public ICommand GoToTrainingEventsCommand => _goToTrainingEventsCommand ??
            (_goToTrainingEventsCommand = new Command(async () => await ExecuteGoToTrainingEventsCommandAsync()));
        ICommand _goToTrainingEventsCommand;

        private async Task ExecuteGoToTrainingEventsCommandAsync()
        {
            var canExecute = await CanExecute();
            if (!canExecute)
            {
                return;
            }

            try
            {
                IsBusy = true;

                // The stored method is overwritten and saved back only while "induccion_virtual"
                // is not completed. A user who finished the virtual training keeps the method
                // already stored.
                var isVirtualTrainingCompleted = OnboardingHelper.IsStepCompleted("induccion_virtual");

                if (!isVirtualTrainingCompleted)
                {
                    _newUser.TrainingMethod = "personal";
                    OnboardingHelper.GetOrUpdateSignupAccount(_newUser);
                }

                await NavigationService.NavigateToModalAsync<TrainingEventsViewModel>();

            }
            catch (System.Net.Http.HttpRequestException httpEx)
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

        public ICommand GoToOnlineTrainingCommand => _goToOnlineTrainingCommand ??
            (_goToOnlineTrainingCommand = new Command(async () => await ExecuteGoToOnlineTrainingCommandAsync()));
        ICommand _goToOnlineTrainingCommand;

        private async Task ExecuteGoToOnlineTrainingCommandAsync()
        {
            var canExecute = await CanExecute();
            if (!canExecute)
            {
                return;
            }

            try
            {
                IsBusy = true;

                // The button shows a loading label while the command runs. The finally block
                // restores the label.
                OnlineTrainingButtonText = "Cargando...";

                var allSteps = OnboardingHelper.GetAllSignupSteps();

                // The flag is set before navigating. The video hub sets it again in its own
                // InitializeAsync.
                AppSettings.OnlineTrainingModeActivated = true;
                await NavigationService.NavigateToModalAsync<TrainingVideoHubViewModel>();
            }
            catch (System.Net.Http.HttpRequestException httpEx)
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
                // Restore the button text in case the page isn't reloaded.
                OnlineTrainingButtonText = "Tomar clase de manejo en línea";
                IsBusy = false;
            }
        }

        #endregion
    }
}
