/*
 * Base class for the signup-step view models. It holds the profile service that derived steps can
 * use, and a routine that records a finished step and moves the user on. A derived view model
 * calls CheckSignupCompleteness with its step tag once its data is saved. That call marks the step
 * done. When no steps remain, it also fires completion tracking and shows a welcome toast. It then
 * navigates to the next step and removes the last back-stack entry.
 */
using Zalraria.Helpers.Signup;
using Zalraria.Services.Facebook;
using Zalraria.Services.Profile;
using Zalraria.ViewModels.Base;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Zalraria.ViewModels.Signup
{
    public class SignupBaseViewModel : BaseViewModel
    {
        protected IProfileService _profileService;

        public SignupBaseViewModel()
           :base()
        {
            _profileService = Locator.Instance.Resolve<IProfileService>();
        }

        #region [ Overrides ]
        public override Task InitializeAsync(object navigationData)
        {
            return base.InitializeAsync(navigationData);
        }

        #endregion

        #region [ Methods ]

        /// <summary>
        /// Every failure in marking, tracking or navigation is caught here and reported, so callers
        /// never receive an exception from this method.
        /// </summary>
        protected async Task CheckSignupCompleteness(string stepTag)
        {
            try
            {
                SignupHelper.MarkStepAsCompleted(stepTag);
                
                if (SignupHelper.IsSignupFinished())
                {
                    // Track events
                    FirebaseAnalyticsService.TrackSignUpComplete(stepTag);

                    Locator.Instance.Resolve<IFacebookService>()
                        .TrackEvent("InitiatedCheckout");

                    this.DialogService.ShowToast("¡Bienvenido! :D", 2500);
                }

                await SignupHelper.NavigateToNextSignupStepAsync(stepTag);
                await NavigationService.RemoveLastFromBackStackAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                DialogService.ShowToast("Error de conexión. Intenta de nuevo.", 2500);
                await LoggerService.SendReport(ex);
            }
        }
        #endregion

        #region [ Commands ]

        public ICommand ReturnPreviuosVersionAppCommand => new Command(async () => {
            await ExecuteReturnPreviuosVersionAppAsync();
        });

        #endregion

        #region [ Methods to Navigate]

        // Go back to old version app of Zalraria
        private async Task ExecuteReturnPreviuosVersionAppAsync() {
            // Navigates to the splash view model with no navigation data.
            await NavigationService.NavigateToAsync<SplashScreenViewModel>();
        }

        #endregion


    }
}
