/*
 * Confirms a booked in-person training. InitializeAsync expects the chosen TrainingEvent as
 * navigation data and copies its start time, instructor and venue address into bound texts. It
 * also builds a prompt to watch the tutorial video, gendered from the account's profile when an
 * account exists. The commands open the video hub modally or go to the map through the base class
 * check.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Zalraria.Extensions.Onboarding;
using Zalraria.Helpers;
using Zalraria.Models;
using Zalraria.ViewModels.Base;
using Xamarin.Forms;

namespace Zalraria.ViewModels.Onboarding
{
    public class TrainingPersonalConfirmedViewModel : OnboardingBaseViewModel
    {
        public TrainingPersonalConfirmedViewModel()
        {
        }

        #region Properties

        string _timeText;
        public string TimeText
        {
            get => _timeText;
            set => SetProperty(ref _timeText, value);

        }
        string _instructorText;
        public string InstructorText
        {
            get => _instructorText;
            set => SetProperty(ref _instructorText, value);
        }
        public string _venueText;
        public string VenueText
        {
            get => _venueText;
            set => SetProperty(ref _venueText, value);
        }
        
        string _watchTheseVideosText;
        public string WatchTheseVideosText
        {
            get => _watchTheseVideosText;
            set => SetProperty(ref _watchTheseVideosText, value);
        }
        #endregion

        public override Task InitializeAsync(object navigationData)
        {
            // With any other type, "as" yields null and the next line throws, so callers must pass
            // a TrainingEvent.
            TrainingEvent trainingEvent = navigationData as TrainingEvent;

            TimeText = trainingEvent.GetDisplayStartTime();
            InstructorText = trainingEvent.Instructor;
            VenueText = trainingEvent.Venue.Address;

            var user = OnboardingHelper.GetOrUpdateSignupAccount();
            if (user != null)
            {
                // A Sex of "M" gives "preparado", and any other value gives "preparada". Profile
                // and Sex must be non-null here.
                WatchTheseVideosText = $"Antes de tu clase de manejo dale un vistazo al video tutorial para que llegues {(user.Profile.Sex.Equals("M") ? "preparado" : "preparada")} con tu instructor.";
            }
            else
            {
                // With no account there is nothing to gender, so a neutral text is used.
                WatchTheseVideosText = "Dale un vistazo al video tutorial que te ayudará a prepararte para tu clase de manejo.";
            }
            return Task.FromResult(true);
         }

        #region GoToOnlineTrainingCommand

        ICommand _goToOnlineTrainingCommand;
        public ICommand GoToOnlineTrainingCommand => _goToOnlineTrainingCommand ?? (_goToOnlineTrainingCommand = new Command(async () => await ExecuteGoToOnlineTrainingAsync()));

        private async Task ExecuteGoToOnlineTrainingAsync()
        {
            await NavigationService.NavigateToModalAsync<TrainingVideoHubViewModel>();
        }
        #endregion
        
        #region GoToMapCommand

        ICommand _goToMapCommand;
        /// <summary>
        /// This property and the base GoToMapCommand both reach the same base logic, since the
        /// override below only forwards to it.
        /// </summary>
        public ICommand _GoToMapCommand => _goToMapCommand ?? (_goToMapCommand = new Command(async () => await ExecuteGoToMapAsync()));
        
        public override async Task ExecuteGoToMapAsync()
        {
            await base.ExecuteGoToMapAsync();
        }
        #endregion
    }
}
