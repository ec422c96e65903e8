/*
 * Wraps the app's profile, onboarding, payment-card, membership and app-version calls as typed
 * methods over an injected request service. Each method builds a relative endpoint path and its
 * arguments, either a query string, a JObject or a request model, and awaits a single GET, POST or
 * PUT, returning the deserialized result where there is one. Most calls identify the user with the
 * shared AppSettings.ClientId value rather than a parameter, so that setting must be filled in
 * before they run. Several methods hit the same profile endpoint and differ only in the params
 * value that picks the section returned. The one local computation is a dotted version comparison
 * used to decide whether the installed app is behind the latest published version.
 */
using Zalraria.Helpers;
using Zalraria.Helpers.Signup;
using Zalraria.Models;
using Zalraria.Models.Onboarding;
using Zalraria.Services.DeviceInfo;
using Zalraria.Services.Logger;
using Zalraria.Services.Models;
using Zalraria.Services.Request;
using Zalraria.Services.Spreedly;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Zalraria.Services.Profile
{
    /// <summary>
    /// Holds no state of its own beyond the three injected services, so one instance can be shared
    /// across callers; per-user context comes from AppSettings at each call.
    /// </summary>
    public class ProfileService : IProfileService
    {
        private readonly ILoggerService _loggerService;
        private readonly IRequestService _requestService;
        /// <summary>
        /// Used two ways: passed whole as the device payload in UpdateDeviceInfo, and read for
        /// AppVersionName when comparing versions.
        /// </summary>
        private readonly IDeviceInfoService _deviceInfoService;

        public ProfileService(ILoggerService loggerService, IRequestService requestService, IDeviceInfoService deviceInfoService)
        {
            _loggerService = loggerService;
            _requestService = requestService;
            _deviceInfoService = deviceInfoService;
        }

        public async Task<UserStatus> GetStatus()
        {
            var url = "clientes/get_status.json";

            // ConfigureAwait(false) lets the continuation run off the caller's context; the awaits
            // without it resume on the captured context.
            var status = await _requestService.GetAsync<UserStatus>(url).ConfigureAwait(false);

            return status;
        }

        public async Task<UserSettings> GetUserSettings()
        {
            var url = "clientes/get_user_settings.json";

            var userSettings = await _requestService.GetAsync<UserSettings>(url).ConfigureAwait(false);
            // Hands the fetched settings to SignupHelper before returning, so that helper's copy
            // reflects the latest fetch; the call runs on whatever thread resumed after the
            // ConfigureAwait(false) await.
            SignupHelper.SetUserSettings(userSettings);
            return userSettings;
        }

        public async Task SaveTourCompleted()
        {
            var url = "clientes/save_tour_completed.json";

            // Sent with API-key authentication, like the other calls that pass
            // AuthMethodType.ApiKey explicitly; calls without that argument use the request
            // service's default method.
            var parameters = new JObject() { { "clientId", AppSettings.ClientId } };

            await _requestService.PostAsync(url, parameters, AuthMethodType.ApiKey);
        }

        public async Task<User> GetUser()
        {
            var url = "clientes/get_user_profile.json";
            // The params value chooses which part of the profile the server fills in;
            // GetUserProfile, GetPaymentMethods, GetEcocashHistory, GetRideHistory and
            // GetMembershipDetails hit the same endpoint with profile, payments, ecocash, rides
            // and membership, all returning a User.
            var parameters = $"params=user&clientId={AppSettings.ClientId}";

            var user = await _requestService.GetAsync<User>(url, parameters);

            return user;
        }

        public async Task<User> GetUserProfile()
        {
            var url = "clientes/get_user_profile.json";
            var parameters = $"params=profile&clientId={AppSettings.ClientId}";

            var user = await _requestService.GetAsync<User>(url, parameters);

            return user;
        }

        public async Task<User> GetPaymentMethods()
        {
            var url = "clientes/get_user_profile.json";
            var parameters = $"params=payments&clientId={AppSettings.ClientId}";

            var user = await _requestService.GetAsync<User>(url, parameters);

            return user;
        }

        public async Task<User> GetEcocashHistory()
        {
            var url = "clientes/get_user_profile.json";
            var parameters = $"params=ecocash&clientId={AppSettings.ClientId}";

            var user = await _requestService.GetAsync<User>(url, parameters);

            return user;
        }

        public async Task<User> GetRideHistory()
        {
            var url = "clientes/get_user_profile.json";
            var parameters = $"params=rides&clientId={AppSettings.ClientId}";

            var user = await _requestService.GetAsync<User>(url, parameters);

            return user;
        }

        public async Task<Zalraria.Models.Ride> GetRideDetails(int rideId)
        {
            var url = "clientes/get_ride_details.json";
            // Unlike the profile sections, ride details come from their own endpoint, keyed by
            // both ride id and client id.
            var parameters = $"rideId={rideId}&clientId={AppSettings.ClientId}";

            var ride = await _requestService.GetAsync<Zalraria.Models.Ride>(url, parameters);

            return ride;
        }

        public async Task<User> GetMembershipDetails()
        {
            var url = "clientes/get_user_profile.json";
            var parameters = $"params=membership&clientId={AppSettings.ClientId}";

            var userProfile = await _requestService.GetAsync<User>(url, parameters);

            return userProfile;
        }

        public async Task UpdateDeviceInfo()
        {
            string url = "clientes/update_app_version.json";

            // The device info service object itself is placed in the request, so whatever public
            // members it exposes are serialized into the body.
            var updateDeviceInfoParameters = new DeviceInfoRequest()
            {
                ClientId = AppSettings.ClientId,
                DeviceInfo = _deviceInfoService
            };

            await _requestService.PostAsync(url, updateDeviceInfoParameters);
        }

        public async Task RegisterTrainingAction(TrainingActionRequest request)
        {
            string url = "clientes/register_training_action.json";

            await _requestService.PostAsync(url, request);
        }

        /// <summary>
        /// onboardingStep defaults to null, so the same upload serves both the onboarding flow and
        /// later profile edits.
        /// </summary>
        public async Task UploadIdentificationPhoto(string idType, string base64Image, OnboardingStep onboardingStep = null)
        {
            var requestParameters = new UserProfileRequest()
            {
                ClientId = AppSettings.ClientId,
                ImageType = idType,
                ImageData = base64Image,
                OnboardingStep = onboardingStep
            };
            string url = "archivos/upload_user_id_photo.json";

            await _requestService.PostAsync(url, requestParameters);
        }

        public async Task<AccountResponse> SignUp(SignupAccount profile)
        {
            var url = "clientes/sign_up.json";

            // Sign-up uses the two-type PostAsync overload so the server's reply is read back as
            // an AccountResponse, and it authenticates by API key since no client session exists
            // yet.
            var response = await _requestService.PostAsync<SignupAccount, AccountResponse>(url, profile, AuthMethodType.ApiKey);

            return response;
        }

        public async Task<IEnumerable<Membership>> GetMemberships()
        {
            string url = "membresias/get.json";

            var response = await _requestService.GetAsync<IEnumerable<Membership>>(url);

            return response;
        }

        /// <summary>
        /// Uses PUT, and records the onboarding step alongside the chosen membership id.
        /// </summary>
        public async Task UpdateSelectedMembershipAsync(int membershipId, OnboardingStep onboardingStep)
        {
            var requestParameters = new UserProfileRequest()
            {
                ClientId = AppSettings.ClientId,
                MembershipId = membershipId,
                OnboardingStep = onboardingStep
            };
            string url = "clientes/update_membership.json";

            await _requestService.PutAsync(url, requestParameters);
        }

        public async Task<NeutrinoApiResponse> GetCardMetadata(string firstSixDigits)
        {
            // Targets an outside bin-lookup service: the base address is passed as the last
            // GetAsync argument, replacing the app's own API base. The caller supplies the leading
            // card digits as text, inserted as given.
            var parameters = $"user-id=YOUR_NEUTRINO_USER_ID&api-key=YOUR_NEUTRINO_API_KEY&bin-number={firstSixDigits}";

            var response = await _requestService.GetAsync<NeutrinoApiResponse>("bin-lookup", parameters, AuthMethodType.ApiKey, "https://neutrinoapi.com/");

            return response;
        }

        public async Task<IEnumerable<TrainingEvent>> GetTrainingEvents()
        {
            string url = "eventos/get.json";

            var response = await _requestService.GetAsync<IEnumerable<TrainingEvent>>(url);

            return response;
        }

        public async Task<OnboardingList> GetCurrentOnboardingStepsList(bool onlyUserMissingSteps = false)
        {
            string url = "clientes/get_user_onboarding_steps.json";

            // With onlyUserMissingSteps false the query is empty and no client id is sent, so the
            // full step list is requested; with true the client id is added, for example
            // clientId=42, to narrow it to that user.
            var parameters = string.Empty;
            if (onlyUserMissingSteps)
            {
                parameters = $"clientId={AppSettings.ClientId}";
            }

            var response = await _requestService.GetAsync<OnboardingList>(url, parameters, AuthMethodType.ApiKey);

            return response;
        }

        public async Task AcceptLegalAgreement()
        {
            string url = "clientes/accept_legal_agreement.json";
            var requestParameters = new UpdateDeviceInfoRequest()
            {
                clientId = AppSettings.ClientId
            };

            await _requestService.PostAsync(url, requestParameters);
        }

        /// <summary>
        /// Expects card to be a tokenized payment method and cardMetadata to come from
        /// GetCardMetadata, so that lookup must finish first. Token, fingerprint, expiry and last
        /// four digits come from card; type and brand come from the metadata. This onboarding
        /// variant POSTs and records the step.
        /// </summary>
        public async Task AddCreditCardAsync(SpreedlyTransactionResponse.PaymentMethod card, NeutrinoApiResponse cardMetadata, OnboardingStep onboardingStep)
        {
            var requestParameters = new UserProfileRequest()
            {
                ClientId = AppSettings.ClientId,
                CreditCardToken = card.token,
                DeviceFingerprint = card.fingerprint,
                CardType = cardMetadata.cardType,
                CardBrand = cardMetadata.cardBrand,
                CardExpMonth = card.month,
                CardExpYear = card.year,
                CardLastFourDigits = card.last_four_digits,
                OnboardingStep = onboardingStep
            };

            string url = "clientes/add_credit_card.json";

            await _requestService.PostAsync(url, requestParameters);
        }

        /// <summary>
        /// Same card fields as AddCreditCardAsync but without an onboarding step, sent by PUT to
        /// the profile endpoint for adding cards after onboarding.
        /// </summary>
        public async Task AddProfileCreditCard(SpreedlyTransactionResponse.PaymentMethod card, NeutrinoApiResponse cardMetadata)
        {
            var requestParameters = new UserProfileRequest()
            {
                ClientId = AppSettings.ClientId,
                CreditCardToken = card.token,
                DeviceFingerprint = card.fingerprint,
                CardType = cardMetadata.cardType,
                CardBrand = cardMetadata.cardBrand,
                CardExpMonth = card.month,
                CardExpYear = card.year,
                CardLastFourDigits = card.last_four_digits
            };

            string url = "clientes/add_profile_credit_card.json";

            await _requestService.PutAsync(url, requestParameters);
        }

        public async Task GetVerificationCode()
        {
            string url = "clientes/send_verification_code.json";
            // Only asks the server to send a code; VerifyPhoneNumber then submits the code the
            // user received, so the two are called in that order.
            var parameters = new JObject { { "clientId", AppSettings.ClientId } };

            await _requestService.PutAsync(url, parameters);
        }

        public async Task VerifyPhoneNumber(string code)
        {
            string url = "clientes/verify_phone_number.json";
            var parameters = new JObject { { "clientId", AppSettings.ClientId },
                                           { "code", code }
                                         };
            await _requestService.PutAsync(url, parameters);
        }

        public async Task<User> UpdateUserProfile(User user)
        {
            string url = "clientes/update_user_profile.json";
            // The whole User is serialized with JToken.FromObject and nested under "user", with
            // "param" set to "profile"; no client id is added here, so any identity must travel
            // inside the user object or the request headers.
            var parameters = new JObject { { "param", "profile" }, { "user", JToken.FromObject(user) } };

            var updatedUser = await _requestService.PutAsync<JObject, User>(url, parameters);

            return updatedUser;
        }

        public async Task UpdateUserPassword(string password, string passwordConfirmation)
        {
            string url = "clientes/update_user_password.json";
            // Keys are sent exactly as written, including their capitalization, which differs from
            // the camelCase clientId used elsewhere in this class.
            var parameters = new JObject { { "ClientId", AppSettings.ClientId }, { "Password", password }, { "cPassword", passwordConfirmation } };

            await _requestService.PutAsync(url, parameters);
        }

        public async Task ChangeDefaultCard(string cardId)
        {
            string url = "clientes/change_default_card.json";
            var parameters = new JObject { { "clientId", AppSettings.ClientId }, { "creditCardId", cardId } };

            await _requestService.PutAsync(url, parameters);
        }

        public async Task<AppVersionResponse> GetAppVersionByChannel(ChannelAppUser channelUser)
        {
            string url = "clientes/get_latest_app_version.json";

            // The enum name is lowercased for the query, so ChannelAppUser.Stable becomes
            // channel=stable.
            var channel = channelUser.ToString().ToLower();
            var parameters = $"channel={channel}";

            var response = await _requestService.GetAsync<AppVersionResponse>(url, parameters, AuthMethodType.ApiKey);

            return response;
        }

        /// <summary>
        /// Compares dotted versions numerically, so 2.10 counts as newer than 2.9. Both strings
        /// need at least two segments or the index lookups throw, and int.Parse throws on any
        /// segment that is not a plain integer. Major is checked first, then minor; the third
        /// segment decides only when both sides have one. Example: installed 2.3.1, latest 2.4.0:
        /// majors equal, minor 3 &lt; 4, so true. Installed 2.4.5, latest 2.4: latest has no third
        /// segment, so false.
        /// </summary>
        private bool NeedUpdateApp(string latestVersion)
        {
            var latestVr = latestVersion.Split('.').Select(int.Parse).ToList();
            var currentVr = _deviceInfoService.AppVersionName.Split('.').Select(int.Parse).ToList();

            var isAvailable = false;

            if (currentVr[0] < latestVr[0])
            {
                isAvailable = true;
            }
            else if (currentVr[0] > latestVr[0])
            {
                isAvailable = false;
            }
            else if (currentVr[1] < latestVr[1])
            {
                isAvailable = true;
            }
            else if (currentVr[1] > latestVr[1])
            {
                isAvailable = false;
            }
            else if (currentVr.Count > 2 && latestVr.Count > 2 && currentVr[2] < latestVr[2])
            {
                isAvailable = true;
            }

            return isAvailable;
        }

        public async Task<bool> CheckNeedAppUpdate()
        {
            // Always asks about the stable channel, and reads version from the response, so the
            // response itself must not be null.
            var appVersion = await GetAppVersionByChannel(ChannelAppUser.Stable);

            // An empty or blank version means there is nothing to compare against, so no update is
            // reported rather than letting the parse fail.
            if (string.IsNullOrWhiteSpace(appVersion.version))
            {
                return false;
            }

            return NeedUpdateApp(appVersion.version);
        }

        public async Task DeleteCreditCard(string cardId)
        {
            string url = "clientes/delete_credit_card.json";
            // Uses PUT with the same clientId and creditCardId body shape as ChangeDefaultCard,
            // differing only in endpoint.
            var parameters = new JObject { { "clientId", AppSettings.ClientId }, { "creditCardId", cardId } };

            await _requestService.PutAsync(url, parameters);
        }

        public async Task ApprovePendingPayment()
        {
            string url = "pagos/approve_pending_payment.json";
            var parameters = new JObject { { "clientId", AppSettings.ClientId } };

            await _requestService.PostAsync(url, parameters);
        }

        public async Task RedeemPromocode(string promocode)
        {
            string url = "clientes/redeem_code.json";
            // Only the code is sent, with no client id; the typed PromocodeResponse reply is read
            // but not returned, so callers learn only whether the call completed.
            var parameters = new JObject { { "code", promocode } };

            var result = await _requestService.PutAsync<JObject, PromocodeResponse>(url, parameters);
        }

        public async Task SendRecoverMail(string email)
        {
            string url = "clientes/recover_password.json";
            var parameters = new JObject { { "email", email } };

            // API-key authentication, since password recovery runs for a user who cannot sign in;
            // the account is identified by email alone.
            await _requestService.PostAsync<JObject>(url, parameters, AuthMethodType.ApiKey);
        }

        public async Task SaveDuploPopup()
        {
            string url = "clientes/save_show_duplo_popup.json";
            var parameters = new JObject { { "clientId", AppSettings.ClientId } };

            await _requestService.PostAsync<JObject>(url, parameters);
        }
    }
}
