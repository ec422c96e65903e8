/*
 * Tracks a list of signup steps and sends the user to the view model for the next incomplete step.
 * The list is mirrored between a static StepList and a JSON string in AppSettings.SignupStepList.
 * Most readers call ReadSignupStepsFromSettings first, which deserializes only when StepList is
 * null unless forced. Writers go through UpdateSignupStepsInSettings, which saves and then
 * re-reads. Once no step is incomplete, IsSignupFinished clears both copies. Other methods copy
 * profile, user and global settings between UserEssentialInfo and AppSettings, and store the
 * signup account as JSON.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zalraria.Models;
using Zalraria.Models.Signup;
using Zalraria.Services.Navigation;
using Zalraria.ViewModels;
using Zalraria.ViewModels.Base;
using Zalraria.ViewModels.Signup;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace Zalraria.Helpers.Signup
{
    /// <summary>
    /// String values for a signup status; the class holds only constants.
    /// </summary>
    public class SignupStatus
    {
        public const string New = "REGISTER_NEW";
        public const string Basic = "REGISTER_BASIC";
        public const string Incomplete = "REGISTER_INCOMPLETE";
        public const string Complete = "REGISTER_COMPLETED";
    }

    public static class SignupHelper
    {
        public static List<SignupStep> StepList;

        /// <summary>
        /// Unknown tags, including null, fall back to MainMapViewModel.
        /// </summary>
        static Type GetSignupStepType(string stepTag)
        {
            switch (stepTag)
            {
                case "datos":
                    return typeof(SignupBasicDataViewModel);

                case "actualizar_perfil":
                    return typeof(SignupBirthdateViewModel);

                case "forma_pago":
                    return typeof(SignupPaymentMethodsViewModel);

                case "agregar_ids":
                    return typeof(SignupDriversLicenseViewModel);

                default:
                    return typeof(MainMapViewModel);
            }
        }

        public static bool IsStepCompleted(string stepTag)
        {
            ReadSignupStepsFromSettings();
            // When no steps are stored, every step counts as completed.
            if (StepList == null)
                return true;

            var step = StepList.Find((x) => { return x.Tag == stepTag; });
            return step.Completed;
        }

        public static void MarkStepAsCompleted(string stepTag)
        {
            // Does nothing while no steps are loaded; otherwise the change is saved straight to
            // settings.
            if (StepList != null)
            {
                var step = StepList.Find((item) => { return item.Tag == stepTag; });
                step.Completed = true;
                UpdateSignupStepsInSettings(StepList);
            }
        }

        public static void UpdateSignupStepsInSettings(List<SignupStep> signupSteps)
        {
            // A null or empty list clears both the saved JSON and the cache.
            if (signupSteps == null || signupSteps.Count == 0)
            {
                AppSettings.SignupStepList = null;
                StepList = null;
                return;
            }

            // After saving, StepList is replaced by a fresh deserialized copy, so it is a
            // different list from the one passed in.
            AppSettings.SignupStepList = JsonConvert.SerializeObject(signupSteps);
            ReadSignupStepsFromSettings(true);
        }

        public static void ReadSignupStepsFromSettings(bool forceReading = false)
        {
            // Without forceReading, an existing cache wins over newer values in settings.
            if (StepList == null || forceReading)
                StepList = JsonConvert.DeserializeObject<List<SignupStep>>(AppSettings.SignupStepList);
        }

        public static Type GetNextSignupStepType()
        {
            ReadSignupStepsFromSettings();
            if (StepList == null || StepList.Count == 0)
                return null;

            // Steps are checked in list order, so the first incomplete one is the next step.
            var nextStep = StepList.Find((item) => { return item.Completed == false; });
            if (nextStep == null)
                return null;

            var nextStepType = GetSignupStepType(nextStep.Tag);
            return nextStepType;
        }

        public static async Task NavigateToNextSignupStepAsync(string callingStep = "")
        {
            ReadSignupStepsFromSettings();

            var navigationService = Locator.Instance.Resolve<INavigationService>();
            var dialogService = Locator.Instance.Resolve<Services.Dialog.IDialogService>();

            if (!IsSignupFinished())
            {
                // An empty, null or unknown callingStep gives an index of -1.
                var index = StepList.FindIndex((item) => { return item.Tag.Equals(callingStep); });
                // If no last step tag was passed as parameter, navigate to first step not completed
                if (index == -1)
                {
                    await navigationService.NavigateToAsync(GetNextSignupStepType());
                    return;
                }

                // The search starts after the calling step, so incomplete steps before it are
                // passed over. For steps datos (done), actualizar_perfil and forma_pago, calling
                // from datos opens SignupBirthdateViewModel. Calling from forma_pago, the last
                // step, ends at MainViewModel.
                if (index < StepList.Count - 1)
                {
                    var nextStepIndex = StepList.FindIndex(index + 1, (item) => { return !item.Completed; });
                    if (nextStepIndex > -1)
                    {
                        await navigationService.NavigateToAsync(GetSignupStepType(StepList[nextStepIndex].Tag));
                        return;
                    }
                }
            }

            // Reached when signup is finished, when the calling step is the last one, or when no
            // step after it is incomplete.
            await navigationService.NavigateToAsync<MainViewModel>(new object());
        }

        public static SignupStep GetSignupStepFromTag(string stepTag)
        {
            ReadSignupStepsFromSettings();
            var step = StepList?.Find((item) => { return item.Tag == stepTag; });
            return step;
        }

        public static Type GetSignupStepTypeFromTag(string stepTag)
        {
            return GetSignupStepType(stepTag);
        }

        public static bool IsSignupFinished()
        {
            ReadSignupStepsFromSettings();
            // A missing list also yields no incomplete step, so it counts as finished.
            var nextStep = StepList?.Find((item) => { return item.Completed == false; });
            var isFinished = nextStep == null;
            // Finishing wipes the stored steps, so later calls see a null StepList.
            if (isFinished)
                UpdateSignupStepsInSettings(null);

            return isFinished;
        }

        public static void UpdateEssentialSettings(SignupData signupData)
        {
            // Each value is written both to UserEssentialInfo and to AppSettings.
            UserEssentialInfo.AccessToken = signupData.TokenAuth;
            UserEssentialInfo.ClientId = signupData.ProfileInfo?.ClientId;
            UserEssentialInfo.PersonalData = signupData.PersonalInfo;
            UserEssentialInfo.Membership = signupData.ProfileInfo?.Membership;

            AppSettings.AccessToken = signupData.TokenAuth;
            AppSettings.ClientId = signupData.ProfileInfo?.ClientId;
            AppSettings.FirstName = signupData.PersonalInfo?.FirstName;
            AppSettings.LastName = signupData.PersonalInfo?.LastName;
            AppSettings.Email = signupData.PersonalInfo?.Email;
            // Without a membership the default booking limit applies, and a null invite code is
            // stored as an empty string.
            AppSettings.BookingLimit = signupData.ProfileInfo?.Membership != null ? signupData.ProfileInfo.Membership.BookingLimit : AppSettings.DefaultBookingLimit;
            AppSettings.InviteCode = signupData.PersonalInfo?.InviteCode != null ? signupData.PersonalInfo?.InviteCode : string.Empty;

            // SetUserSettings reads the members of its argument directly, so
            // ProfileInfo.UserSettings must be present here.
            SetUserSettings(signupData.ProfileInfo?.UserSettings);
        }

        public static void SetUserSettings(UserSettings userSettings)
        {
            UserEssentialInfo.UserSettings = userSettings;

            /* Settings from API */

            AppSettings.NumberVerified = userSettings.NumberVerified;

            AppSettings.FirstTourCompleted = userSettings.TourCompleted;
            AppSettings.TourOnRideCompleted = userSettings.TourOnRideCompleted;

            /* Configs */
            AppSettings.CountDuploRides = userSettings.CountDuploRides;
            AppSettings.CanUseDuplo = userSettings.CanUseDuplo;

            AppSettings.AskedToReviewOnAppStore = userSettings.AskedToReviewOnAppStore;
            // Once the user has been asked, the ask count is set to 3; otherwise the stored count
            // is kept.
            AppSettings.ReviewOnAppStoreAskCount = userSettings.AskedToReviewOnAppStore ? 3 : AppSettings.ReviewOnAppStoreAskCount;

            AppSettings.FeatureCameraViewEnabled_User = userSettings.FeatureCameraViewEnabledUser;

            AppSettings.UserSettingsConfigured = true;

            // A missing rewards value becomes an empty object. The call below turns a null Rides
            // into 0 through Convert.ToInt32.
            UserEssentialInfo.RewardsCategoryValue = userSettings.RewardsCategoryValue ?? new RewardsCategoryValue();

            Locator.Instance.Resolve<Services.IRewardsService>().VerifyRewards(userSettings.UpdateRewards, Convert.ToInt32(userSettings.RewardsCategoryValue?.Rides));
        }

        public static void SetAppGlobalSettings(AppGlobalSettings appGlobalSettings)
        {
            AppSettings.ActivateRewardsFeature = appGlobalSettings.ShowFeatureRewards;
            AppSettings.ShouldTrackPushNotificationsFeature = appGlobalSettings.ShouldTrackPushNotificationsFeature;
            AppSettings.FeatureCameraViewEnabled_Global = appGlobalSettings.FeatureCameraViewEnabledGlobal;
            AppSettings.ShouldRemoveProMembershipReferences = appGlobalSettings.ShouldRemoveProMembershipReferences;
            // The configured flag is set only after every global value has been copied.
            AppSettings.AppGlobalSettingsConfigured = true;
        }

        public static void GetSettingsEssentialInformation()
        {
            // Loads the stored values back into UserEssentialInfo, the reverse of
            // UpdateEssentialSettings. PersonalData and Membership must already exist, because
            // their members are assigned directly.
            UserEssentialInfo.AccessToken = AppSettings.AccessToken;
            UserEssentialInfo.ClientId = AppSettings.ClientId;

            /* PersonalData */

            UserEssentialInfo.PersonalData.FirstName = AppSettings.FirstName;
            UserEssentialInfo.PersonalData.LastName = AppSettings.LastName;
            UserEssentialInfo.PersonalData.Email = AppSettings.Email;
            UserEssentialInfo.Membership.BookingLimit = AppSettings.BookingLimit;
            UserEssentialInfo.PersonalData.InviteCode = AppSettings.InviteCode;

            if (UserEssentialInfo.RewardsCategoryValue == null)
                UserEssentialInfo.RewardsCategoryValue = new RewardsCategoryValue();

            // Forced, so the step cache matches settings even if it was already loaded.
            ReadSignupStepsFromSettings(true);
        }

        /// <summary>
        /// With no argument, the stored account is deserialized and returned. With an account, it
        /// is saved as JSON and null is returned.
        /// </summary>
        public static Models.Onboarding.SignupAccount GetOrUpdateSignupAccount(Models.Onboarding.SignupAccount account = null)
        {
            /* Get */
            if (account == null)
                return JsonConvert.DeserializeObject<Models.Onboarding.SignupAccount>(AppSettings.SignupAccount);


            /* Set */
            AppSettings.SignupAccount = JsonConvert.SerializeObject(account);
            return null;
        }
    }
}
