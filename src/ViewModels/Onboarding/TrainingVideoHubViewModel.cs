/*
 * Hub for the six online training videos. Each time the view appears, it reads the list of video
 * indexes still unwatched and turns it into six completed flags plus an all-watched flag. Play
 * opens the player modally with the chosen index. Close pops this modal and falls back to the map
 * if popping fails. InitializeAsync turns on the online training mode flag and tracks a start
 * event. IsBusy and _isClosing keep a command from starting again while it is already running.
 */
using Zalraria.Helpers;
using Zalraria.Models;
using Zalraria.Models.Onboarding;
using Zalraria.Services.Facebook;
using Zalraria.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using Xamarin.Forms;

namespace Zalraria.ViewModels.Onboarding
{
    public class TrainingVideoHubViewModel : OnboardingBaseViewModel, IHandleViewAppearing
    {

        #region Backing Fields

        /// <summary>
        /// Indexes 0 to 5 stand for lessons one to six. The list is refreshed on every appearance
        /// of the view.
        /// </summary>
        private List<int> _tutorialVideosRemaining;
        private bool _lessonOneCompleted;
        private bool _lessonTwoCompleted;
        private bool _lessonThreeCompleted;
        private bool _lessonFourCompleted;
        private bool _lessonFiveCompleted;
        private bool _lessonSixCompleted;
        private bool _areAllVideosWatched;
        private bool _isCaching;
        private bool _isClosing;
        private SignupAccount _newUser { get; set; }

        #endregion

        public bool LessonOneCompleted
        {
            get { return _lessonOneCompleted; }
            set { SetProperty(ref _lessonOneCompleted, value); }
        }

        public bool LessonTwoCompleted
        {
            get { return _lessonTwoCompleted; }
            set { SetProperty(ref _lessonTwoCompleted, value); }
        }

        public bool LessonThreeCompleted
        {
            get { return _lessonThreeCompleted; }
            set { SetProperty(ref _lessonThreeCompleted, value); }
        }

        public bool LessonFourCompleted
        {
            get { return _lessonFourCompleted; }
            set { SetProperty(ref _lessonFourCompleted, value); }
        }

        public bool LessonFiveCompleted
        {
            get { return _lessonFiveCompleted; }
            set { SetProperty(ref _lessonFiveCompleted, value); }
        }

        public bool LessonSixCompleted
        {
            get { return _lessonSixCompleted; }
            set { SetProperty(ref _lessonSixCompleted, value); }
        }

        public bool AreAllVideosWatched
        {
            get { return _areAllVideosWatched; }
            set { SetProperty(ref _areAllVideosWatched, value); }
        }

        public bool IsCaching
        {
            get { return _isCaching; }
            set { SetProperty(ref _isCaching, value); }
        }

        /// <summary>
        /// The settings write sits inside try, so a failure is reported and initialization
        /// continues.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            try
            {
                AppSettings.OnlineTrainingModeActivated = true;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
                await LoggerService.SendReport(ex);
            }

            Locator.Instance.Resolve<IFacebookService>().TrackEvent("StartTrial");
            await base.InitializeAsync(true);
        }

        public void CheckLessonsCompleted()
        {
            _tutorialVideosRemaining = OnboardingHelper.GetTutorialVideosRemaining();
            // A lesson counts as completed when its index is absent from the remaining list. For
            // example, remaining [2, 5] sets lessons three and six to false and the other four to
            // true. An empty list marks every lesson done.
            LessonOneCompleted = !_tutorialVideosRemaining.Exists(x => x == 0);
            LessonTwoCompleted = !_tutorialVideosRemaining.Exists(x => x == 1);
            LessonThreeCompleted = !_tutorialVideosRemaining.Exists(x => x == 2);
            LessonFourCompleted = !_tutorialVideosRemaining.Exists(x => x == 3);
            LessonFiveCompleted = !_tutorialVideosRemaining.Exists(x => x == 4);
            LessonSixCompleted = !_tutorialVideosRemaining.Exists(x => x == 5);

            // This is true only when none of the indexes 0 to 5 remain. Other values in the list
            // do not affect it.
            AreAllVideosWatched = LessonOneCompleted && LessonTwoCompleted && LessonThreeCompleted
                && LessonFourCompleted && LessonFiveCompleted && LessonSixCompleted;
        }


        /// <summary>
        /// Each read of this property builds a new Command, and _isClosing is a field, so the guard
        /// survives across those instances. It is set for the whole close and cleared afterward.
        /// </summary>
        public ICommand CloseCommand => new Command(
            async () =>
            {
                _isClosing = true;
                await CloseAsync();
                _isClosing = false;
            },
            () => !_isClosing
        );

        private async Task CloseAsync()
        {
            try
            {
                // If popping the modal throws, the user is sent to the map through the base class
                // instead.
                await NavigationService.PopModalAsync();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
                await ExecuteGoToMapAsync();
            }
        }

        /// <summary>
        /// The parameter must be a short. The body checks IsBusy again and holds it during
        /// navigation, so a second tap is ignored until the player modal has been opened.
        /// </summary>
        public ICommand PlayVideoCommand => new Command<short>(
            async (short videoIndex) =>
            {
                if (IsBusy) { return; }

                IsBusy = true;
                await ExecutePlayVideoCommand(videoIndex);
                IsBusy = false;
            },
            (short videoIndex) => !IsBusy
        );

        private async Task ExecutePlayVideoCommand(short videoIndex)
        {
            // The video index becomes the player's navigation data.
            await NavigationService.NavigateToModalAsync<TrainingVideoPlayerViewModel>(videoIndex);
        }

        public ICommand GoToNextStepCommand => new Command(async () => await ExecuteGoToNextStepAsync());

        private async Task ExecuteGoToNextStepAsync()
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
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

        public ICommand SkipTutorialCommand => new Command(async () => await ExecuteSkipTutorialAsync());

        private async Task ExecuteSkipTutorialAsync()
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
                return;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
                DialogService.ShowToast("No pudimos continuar. Intenta de nuevo");
            }
            finally
            {
                IsBusy = false;
            }
        }


        #region Interface Implementation

        /// <summary>
        /// This runs on every appearance, so the lesson flags refresh when the user comes back from
        /// the player. It returns an already completed task.
        /// </summary>
        public Task OnViewAppearingAsync(VisualElement view)
        {
            CheckLessonsCompleted();
            return Task.FromResult<bool>(true);
        }
        #endregion
    }
}
