/*
 * Declares the account and profile API. It covers user status, settings and history reads,
 * onboarding steps, memberships, identity photo upload, and payment cards with their metadata. It
 * also covers phone verification, password and profile updates, promo codes, and app-version
 * checks by release channel. Several writes also take an OnboardingStep.
 */
using Zalraria.Models;
using Zalraria.Models.Onboarding;
using Zalraria.Services.Models;
using Zalraria.Services.Spreedly;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zalraria.Services.Profile
{
    /// <summary>
    /// Release channel passed to GetAppVersionByChannel. Beta is 0, Stable 1 and Latest 2, so an
    /// unset value means Beta.
    /// </summary>
    public enum ChannelAppUser
    {
        Beta, Stable, Latest
    }

    public interface IProfileService
    {
        Task<UserStatus> GetStatus();
        Task<UserSettings> GetUserSettings();
        Task SaveTourCompleted();
        Task<User> GetUser();
        Task<User> GetUserProfile();
        Task<User> GetPaymentMethods();
        Task<User> GetEcocashHistory();
        Task<User> GetRideHistory();
        /// <summary>
        /// Fully qualified because, inside Zalraria.Services, the name Ride would resolve to the
        /// Zalraria.Services.Ride namespace before reaching the model type.
        /// </summary>
        Task<Zalraria.Models.Ride> GetRideDetails(int rideId);
        Task<User> GetMembershipDetails();
        Task UpdateDeviceInfo();
        Task RegisterTrainingAction(TrainingActionRequest request);
        Task UploadIdentificationPhoto(string idType, string base64Image, OnboardingStep onboardingStep = null);
        Task<AccountResponse> SignUp(SignupAccount profile);
        Task<IEnumerable<Membership>> GetMemberships();
        Task UpdateSelectedMembershipAsync(int membershipId, OnboardingStep onboardingStep);
        /// <summary>
        /// Takes only the first six card digits, not the full number.
        /// </summary>
        Task<NeutrinoApiResponse> GetCardMetadata(string firstSixDigits);
        Task<IEnumerable<TrainingEvent>> GetTrainingEvents();
        Task<OnboardingList> GetCurrentOnboardingStepsList(bool onlyUserMissingSteps = false);
        Task AcceptLegalAgreement();
        /// <summary>
        /// Onboarding variant; AddProfileCreditCard takes the same card and metadata without an
        /// OnboardingStep.
        /// </summary>
        Task AddCreditCardAsync(SpreedlyTransactionResponse.PaymentMethod card, NeutrinoApiResponse cardMetadata, OnboardingStep onboardingStep);
        Task RedeemPromocode(string promocode);
        Task AddProfileCreditCard(SpreedlyTransactionResponse.PaymentMethod card, NeutrinoApiResponse cardMetadata);
        Task GetVerificationCode();
        Task VerifyPhoneNumber(string code);
        Task<User> UpdateUserProfile(User user);
        Task UpdateUserPassword(string password, string passwordConfirmation);
        Task ChangeDefaultCard(string cardId);
        Task DeleteCreditCard(string cardId);
        Task ApprovePendingPayment();
        Task<AppVersionResponse> GetAppVersionByChannel(ChannelAppUser channelUser);
        Task<bool> CheckNeedAppUpdate();
        Task SendRecoverMail(string email);
        Task SaveDuploPopup();
    }
}
