/*
 * Drives the signup progress bar: the step sequence is read once at construction, and
 * GoToSignupStepCommand maps "StepOne" to the second entry and any other string to the third.
 * Navigation is skipped while busy, when the target step is already completed, or when it matches
 * the current step tag. Otherwise the page type for the tag is resolved and pushed.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Zalraria.Helpers;
using Zalraria.Models.Onboarding;
using Zalraria.Services.Navigation;
using Zalraria.ViewModels;
using Zalraria.ViewModels.Base;
using Xamarin.Forms;

namespace Zalraria.ViewModels.Onboarding
{
    public class SignupProgressBarViewModel : OnboardingBaseViewModel
    {
        string _currentStepTag;
        string _stepOne;
        string _stepTwo;

        bool _showProgressBar;
        
        OnboardingList _onboardingList;

        public SignupProgressBarViewModel()
        {
            // Sequence needs at least three entries, because indices 1 and 2 are read when
            // navigating.
            _onboardingList = OnboardingHelper.GetStepsListOriginal();
        }
        
        public string StepOne
        {
            get => _stepOne;
            set => SetProperty(ref _stepOne, value);
        }

        public string StepTwo
        {
            get => _stepTwo;
            set => SetProperty(ref _stepTwo, value);
        }
        
        /// <summary>
        /// True only when an account exists and the "datos" step is marked complete. It is
        /// recomputed on each read and raises no change notice of its own.
        /// </summary>
        public bool IsAccountStepCompleted 
            => OnboardingHelper.GetOrUpdateSignupAccount() != null && OnboardingHelper.IsStepCompleted("datos");

        public bool IsStepOneCompleted
        {
            get
            {
                return false;
            }
        }

        public bool IsStepTwoCompleted
        {
            get
            {
                return false;
            }
        }
        
        public bool ShowProgressBar
        {
            get => _showProgressBar;
            set => SetProperty(ref _showProgressBar, value);
        }

        /// <summary>
        /// Returns a finished task without calling the base initialization.
        /// </summary>
        public override Task InitializeAsync(object navigationData)
        {
            return Task.FromResult(true);
        }

        public ICommand GoToSignupStepCommand => new Command<string>(
            async (string tag) => await ExecuteGoToSignupStepAsync(tag)
            );

        private async Task ExecuteGoToSignupStepAsync(string step)
        {
            if (IsBusy)
            {
                return;
            }

            // one or two, but never "Datos" (Account)
            string tag; 
            // "StepOne" gives Sequence[1]. "StepTwo", or any other string, gives Sequence[2].
            // Index 0 is never chosen here.
            if (step == nameof(StepOne))
            {
                tag = _onboardingList.Sequence[1].Tag;
            }
            else
            {
                tag = _onboardingList.Sequence[2].Tag;
            }

            if (OnboardingHelper.IsStepCompleted(tag))
            {
                return;
            }
            
            // do not navigate if user is already in desired step (page)
            if (_currentStepTag == tag)
            {
                return;
            }

            Type nextStep = OnboardingHelper.GetOnboardingStepTypeFromTag(tag);
            // A null type means no page is mapped to the tag, so nothing happens.
            if (nextStep != null)
            {
                await Locator.Instance.Resolve<INavigationService>()
                    .NavigateToAsync(nextStep);
            }
        }
    }
}
