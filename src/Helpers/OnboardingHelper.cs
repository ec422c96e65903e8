/*
 * Tracks the signup onboarding flow, which is stored as JSON strings in AppSettings.
 * OnboardingSteps holds the OnboardingList of remaining steps. A step is removed when marked
 * completed, and the setting is nulled once the list is empty; IsStepCompleted and
 * IsSignupFinished read a missing setting as done. GetOnboardingListFromKernel refreshes the
 * stored list from the profile service. Tags map to view-model types through GetOnboardingStep,
 * and NavigateToNextOnboardingStepAsync picks the step after the calling one, or goes to
 * MainViewModel when none remain. The signup account and a snapshot of the original step list are
 * also kept as JSON settings.
 */
using System;
using Zalraria.Models.Onboarding;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zalraria.ViewModels.Base;
using Zalraria.Services.Navigation;
using Zalraria.Services.Dialog;
using Zalraria.ViewModels;
using Zalraria.ViewModels.Onboarding;
using Zalraria.Services.Profile;
using Zalraria.Services.Logger;
using Newtonsoft.Json;

namespace Zalraria.Helpers
{
    public static class OnboardingHelper
    {
        /// <summary>
        /// Get the view model type for an onboarding step
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        private static Type GetOnboardingStep(string tag)
        {
            switch (tag)
            {
                case "datos":
                    return typeof(CreateAccountViewModel);
                case "forma_pago":
                    return typeof(AddCardViewModel);
                case "agregar_ids":
                    return typeof(AddIdsViewModel);

                case "induccion_virtual":
                    return typeof(TrainingVideoHubViewModel);

                // Any unmapped tag, including one sent by the server, routes to the map screen.
                default:
                    return typeof(MainMapViewModel);
            }
        }

        #region App Methods

        /// <summary>
        /// Determines whether onboarding step is completed
        /// </summary>
        /// <returns><c>true</c> if is step completed the specified tag; otherwise, <c>false</c>.</returns>
        /// <param name="tag">Tag.</param>
        public static bool IsStepCompleted(string tag)
        {
            // No stored list means no steps remain.
            if(string.IsNullOrEmpty(AppSettings.OnboardingSteps))
            {
                return true;
            }

            // A logged-in user with no signup account in progress counts every step as complete.
            if (!string.IsNullOrEmpty(AppSettings.AccessToken) && string.IsNullOrEmpty(AppSettings.SignupAccount))
            {
                return true;
            }

            var OnboardingSteps = GetAllSignupSteps();
            var step = OnboardingSteps.Sequence.Find(x => x.Tag == tag);

            // Completed means the tag is no longer in the remaining list.
            return (step == null);
        }

        /// <summary>
        /// Marks the step as completed to allow getting the next step!
        /// </summary>
        /// <param name="stepTag">Step tag.</param>
        public static void MarkStepAsCompleted(string stepTag)
        {
            var signupSteps = GetAllSignupSteps();

            // If no step has the tag, Find returns null, Remove finds nothing and the list is
            // unchanged.
            signupSteps.Sequence.Remove(signupSteps.Sequence.Find(x => x.Tag == stepTag));

            UpdateOnboardingSteps(signupSteps);

            // The emptied list is serialized first and then replaced by null, so an empty sequence
            // is stored as null.
            if (signupSteps.Sequence.Count == 0)
            {
                AppSettings.OnboardingSteps = null;
            }
        }

        /// <summary>
        /// Returns null both when the service returns null (the setting is then cleared) and on an
        /// exception (the setting is then left as it was and the error is logged).
        /// </summary>
        public static async Task<OnboardingList> GetOnboardingListFromKernel(bool onlyUserMissinSteps = false)
        {
            var profileService = Locator.Instance.Resolve<IProfileService>();
            var LoggerService = Locator.Instance.Resolve<ILoggerService>();

            try
            {
                var signupSteps = await profileService.GetCurrentOnboardingStepsList(onlyUserMissinSteps);

                if (signupSteps != null)
                {
                    UpdateOnboardingSteps(signupSteps);
                }
                else
                {
                    AppSettings.OnboardingSteps = null;
                }

                return signupSteps;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);

                await LoggerService.SendReport(ex, "GetCurrentOnboardingStepsList");
            }

            return null;
        }

        public static void UpdateOnboardingSteps(OnboardingList signupSteps)
        {
            AppSettings.OnboardingSteps = JsonConvert.SerializeObject(signupSteps);
        }

        public static string GetTrainingMethod()
        {
            var account = GetOrUpdateSignupAccount();

            return account.TrainingMethod;
        }

        public static Type GetNextOnboardingStepType()
        {                
            var OnboardingSteps = GetAllSignupSteps();

            // Returns null when there is no remaining step.
            if (OnboardingSteps == null || OnboardingSteps?.Sequence?.Count == 0)
            {
                return null;
            }

            return GetOnboardingStep(OnboardingSteps.Sequence[0].Tag);
        }

        public static async Task NavigateToNextOnboardingStepAsync(string callingStep = "")
        {
            var navigationService = Locator.Instance.Resolve<INavigationService>();
            var dialogService = Locator.Instance.Resolve<IDialogService>();

            var OnboardingSteps = GetAllSignupSteps();

            // With nothing left, the in-progress signup account is cleared before going to the
            // main screen.
            if (OnboardingSteps == null || OnboardingSteps.Sequence == null || OnboardingSteps.Sequence.Count == 0)
            {
                AppSettings.SignupAccount = null;
                await navigationService.NavigateToAsync<MainViewModel>(new object());
                return;
            }
            else if (OnboardingSteps.Sequence.Count == 1 && callingStep.Equals(OnboardingSteps.Sequence[0].Tag))
            {
                await navigationService.NavigateToAsync<MainViewModel>(new object());
                return;
            }

            var currentTagIndex = OnboardingSteps.Sequence.FindIndex(x => x.Tag.Equals(callingStep)); // Find index of calling step

            if (currentTagIndex > -1)
            {
                // The last step wraps to the first remaining one: with [datos, forma_pago,
                // agregar_ids] and callingStep "agregar_ids", index 2 ≥ 2 leads to datos.
                if (currentTagIndex >= OnboardingSteps.Sequence.Count - 1)
                {
                    await navigationService.NavigateToAsync(GetOnboardingStep(OnboardingSteps.Sequence[0].Tag));

                    return;
                }
                else
                {
                    var viewModelType = GetOnboardingStep(OnboardingSteps.Sequence[currentTagIndex + 1].Tag);
                    await navigationService.NavigateToAsync(viewModelType);
                    return;
                }
            }

            // The calling step is not in the list (already removed, or ""), so this navigates to
            // the first remaining step.
            await navigationService.NavigateToAsync(GetNextOnboardingStepType());
        }

        public static OnboardingList GetAllSignupSteps()
        {
            var OnboardingSteps = JsonConvert.DeserializeObject<OnboardingList>(AppSettings.OnboardingSteps);

            return OnboardingSteps;
        }

        /// <summary>
        /// Dual purpose: with no argument it reads the stored account; with an account it stores it
        /// and returns null.
        /// </summary>
        public static SignupAccount GetOrUpdateSignupAccount(SignupAccount account = null)
        {
            if (account == null)
            {
                account = JsonConvert.DeserializeObject<SignupAccount>(AppSettings.SignupAccount);

                return account;
            }
            else
            {
                AppSettings.SignupAccount = JsonConvert.SerializeObject(account);
            }

            return null;
        }

        public static OnboardingStep GetOnboardingStepFromTag(string Tag)
        {
            var OnboardingSteps = GetAllSignupSteps();
            if (OnboardingSteps == null)
            {
                return null;
            }

            return OnboardingSteps.Sequence.Find(x => x.Tag == Tag);
        }

        public static Type GetOnboardingStepTypeFromTag(string tag)
        {
            return GetOnboardingStep(tag);
        }

        public static OnboardingList GetDefaultOnboardingStepsList()
        {
            // Local default sequence; only "datos" has Required = 1.
            var steps = new OnboardingList
            {
                Id = 1,
                Name = "default_copy.local",
                Sequence = new List<OnboardingStep>
                {
                    new OnboardingStep { Id = 1, Name = "Ingresa tus datos", Tag = "datos", Required = 1 },
                    new OnboardingStep { Id = 42, Name = "Tu forma de pago", Tag = "forma_pago", Required = 0 },
                    new OnboardingStep { Id = 32, Name = "Agrega tu licencia", Tag = "agregar_ids", Required = 0 }
                }
            };

            return steps;
        }

        public static List<int> GetTutorialVideosRemaining()
        {
            // Only an exactly empty string is seeded with videos 1 to 5; the list is then read
            // back from the setting.
            if(AppSettings.TrainingVideosRemaining == "")
            {
                AppSettings.TrainingVideosRemaining = "[1,2,3,4,5]";
            }

            return JsonConvert.DeserializeObject<List<int>>(AppSettings.TrainingVideosRemaining);
        }

        public static bool IsSignupFinished()
        {
            // Signup is finished only with an access token and no stored remaining steps.
            if(string.IsNullOrEmpty(AppSettings.AccessToken))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(AppSettings.OnboardingSteps))
            {
                return false;
            }

            return true;
        }

        public static bool IsNumberVerified()
        {
            return AppSettings.NumberVerified;
        }

        public static string GetTitleForStep(string tag)
        {
            // An unknown tag leaves title null, which is returned.
            OnboardingStepTitleForApp.Titles.TryGetValue(tag, out var title);
            return title;
        }

        public static OnboardingList GetStepsListOriginal()
        {
            // The first call snapshots the current remaining steps as the original list; later
            // calls keep that snapshot.
            if(string.IsNullOrWhiteSpace(AppSettings.OnboardingStepsOriginal))
            {
                AppSettings.OnboardingStepsOriginal = AppSettings.OnboardingSteps;
            }

            return JsonConvert.DeserializeObject<OnboardingList>(AppSettings.OnboardingStepsOriginal);
        }

        #endregion
    }
}
