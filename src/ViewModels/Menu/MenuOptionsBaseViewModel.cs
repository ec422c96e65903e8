/*
 * Base for menu page view models. It resolves the profile service when constructed and offers a
 * check that sends users with unfinished signup to their next step.
 */
using System.Threading.Tasks;
using Zalraria.Helpers.Signup;
using Zalraria.Services.Profile;
using Zalraria.ViewModels.Base;

namespace Zalraria.ViewModels.Menu
{
    public class MenuOptionsBaseViewModel : BaseViewModel
    {
        public IProfileService ProfileService;
        
        /// <summary>
        /// Runs at construction, so Locator.Build must already have run.
        /// </summary>
        public MenuOptionsBaseViewModel() 
            => ProfileService = Locator.Instance.Resolve<IProfileService>();

        /// <summary>
        /// True means an alert was shown and navigation started, so callers should stop their own
        /// setup.
        /// </summary>
        public async Task<bool> RedirectToOnboarding()
        {
            var nextStepType = SignupHelper.GetNextSignupStepType();
            
            if (nextStepType != null)
            {
                await DialogService.ShowAlertAsync("Debes completar tu registro para continuar", "¡Ups!", "OK");
                await NavigationService.NavigateToAsync(nextStepType);
                
                return true;
            }

            return false;
        }
    }
}
