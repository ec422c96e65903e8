/*
 * Base class for the onboarding screens. Its constructor resolves the connectivity and profile
 * services from the locator and reads the initial signup-finished state. CheckSignupCompleteness
 * marks one step as done, recomputes SignupCompleted and, when the whole flow is finished, sends
 * analytics and a Facebook event and shows a welcome toast. Its failures are shown, printed and
 * reported, never rethrown. It also provides shared commands for the legal menu and for the map,
 * and the map only opens when geolocation is enabled.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Zalraria.Helpers;
using Zalraria.Services.Connectivity;
using Zalraria.Services.Facebook;
using Zalraria.Services.Location;
using Zalraria.Services.Navigation;
using Zalraria.Services.Profile;
using Zalraria.ViewModels.Base;
using Xamarin.Forms;

namespace Zalraria.ViewModels.Onboarding
{
    public class OnboardingBaseViewModel : BaseViewModel
    {
        protected IConnectivityService _connectivityService;
        protected IProfileService ProfileService;

        public OnboardingBaseViewModel()
        {
            _connectivityService = Locator.Instance.Resolve<IConnectivityService>();
            ProfileService = Locator.Instance.Resolve<IProfileService>();
            // This holds the state at construction time and only changes when
            // CheckSignupCompleteness runs.
            SignupCompleted = OnboardingHelper.IsSignupFinished();
        }

        public Color Gray => Color.FromHex("#828282");
        public Color BlueCurious => Color.FromHex("00A7CE");

        /// <summary>Is the whole signup flow completed?</summary>
        private bool _signupCompleted;
        public bool SignupCompleted
        {
            get => _signupCompleted;
            set => SetProperty(ref _signupCompleted, value);

        }
    
        /// <summary>
        /// Marks a signup step as completed and checks the signup flow's completeness
        /// </summary>
        /// <param name="stepTag">Pass an official identifier for the step</param>
        protected async Task CheckSignupCompleteness(string stepTag)
        {
            try
            {
                // The return value is discarded here, but any exception it throws lands in the
                // catch below.
                OnboardingHelper.GetOrUpdateSignupAccount();

                OnboardingHelper.MarkStepAsCompleted(stepTag);
                SignupCompleted = OnboardingHelper.IsSignupFinished();
                
                // Analytics, the Facebook event and the toast happen only on the call that finds
                // every step complete.
                if (SignupCompleted)
                {
                    FirebaseAnalyticsService.TrackSignUpComplete(stepTag);
                    
                    // facebook initiate checkout custom event
                    var facebookService = Locator.Instance.Resolve<IFacebookService>();
                    facebookService.TrackEvent("InitiatedCheckout");
                    
                    DialogService.ShowToast("¡Bienvenido! :D");
                }
            }
            catch (Exception tEx)
            {
                // The exception is swallowed after it is reported, so callers continue as if the
                // step call returned normally.
                Console.WriteLine(tEx);
                DialogService.ShowToast("Error de conexión. Intenta de nuevo.");
                await LoggerService.SendReport(tEx);
            }
        }

        #region GoToLegal command

        ICommand _goToLegalCommand;
        public ICommand GoToLegalCommand => _goToLegalCommand ?? (_goToLegalCommand = new Command(async () => await ExecuteGoToLegalAsync()));

        private async Task ExecuteGoToLegalAsync()
        {
            // This only reads IsBusy and never sets it, so repeated taps while idle can each
            // navigate.
            if (IsBusy)
            {
                return;
            }
        
            await NavigationService.NavigateToAsync<OptionsViewModel>(MenuHelper.GetLegalMenu());
        }
        #endregion
        #region GoToMap command

        ICommand _goToMapCommand;
        public ICommand GoToMapCommand => _goToMapCommand ?? (_goToMapCommand = new Command(async () => await ExecuteGoToMapAsync()));

        /// <summary>
        /// Virtual so that derived screens can wrap the map navigation.
        /// </summary>
        public virtual async Task ExecuteGoToMapAsync()
        {
            if (IsBusy)
            {
                return;
            }

            bool canAccessLocation = await Locator.Instance.Resolve<ILocationService>().IsGeolocationEnabledAsync();
            // When location is unavailable, the user gets an alert and stays on the current page.
            if (!canAccessLocation)
            {
                await DialogService.ShowAlertAsync("Requerimos los permisos de Ubicación para mostrarte el mapa de scooters.", "¡Ups!", "Continuar");
                return;
            }
            
            await NavigationService.NavigateToAsync<MainViewModel>(new object());
        }
        #endregion
    }
}
