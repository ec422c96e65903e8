/*
 * Request and response shapes for account sign-up, plus the in-memory session. SignupData is the
 * payload: it carries the current step with mobile-validation, personal, payment, identification
 * and profile sections. ResponseCreateAccount wraps it with a success flag and an error message.
 * Two setters rewrite incoming values into other codes, so a value read back can differ from the
 * one assigned. UserEssentialInfo keeps the token, the id and profile pieces as static state, with
 * one copy for the whole app.
 */
using Newtonsoft.Json;
using Zalraria.Models.Mapbox;
using System;
using System.Collections.Generic;

namespace Zalraria.Models.Signup
{
    public class MobileValidationInfo
    {
        public string MobileNumber { get; set; }
        public string CountryCode { get; set; }
        public bool AcceptedTermsAndConditions { get; set; }
        public string VerificationCode { get; set; }
        public string Status { get; set; }
    }
    public class CreditCardData
    {
        /// <summary>
        /// Backs Brand, which stores a normalized code rather than the raw value.
        /// </summary>
        private string _brand;
        public string Token { get; set; }
        public string DeviceFingerprint { get; set; }
        public string Type { get; set; }
        public string Brand
        {
            get
            {
                return _brand;
            }
            // Matching is exact and case-sensitive. "MASTERCARD" is stored as "MASTER" and
            // "AMERICAN EXPRESS" as "AMERICAN_EXPRESS". Any other text, such as "VISA" or
            // "Mastercard", is kept unchanged. Json.NET sets the value through this setter, so
            // deserialized brands are rewritten too.
            set
            {
                if (value.Equals("MASTERCARD"))
                {
                    _brand = "MASTER";
                }
                else if (value.Equals("AMERICAN EXPRESS"))
                {
                    _brand = "AMERICAN_EXPRESS";
                }
                else
                {
                    _brand = value;
                }
            }
        }

        public string ExpirationMonth { get; set; }
        public string ExpirationYear { get; set; }
        public string LastFourDigits { get; set; }
    }
    public class OxxoPayData
    {
        public double Amount { get; set; }
        public string Reference { get; set; }
        public DateTime ExpirationDate { get; set; }
        public double Balance { get; set; }
    }
    /// <summary>
    /// Not the same type as Zalraria.Models.PaymentMethod. Here Type is a plain string.
    /// </summary>
    public class PaymentMethod
    {
        public string Type { get; set; }
        public CreditCardData CreditCard { get; set; }
        public OxxoPayData OxxoPay { get; set; }
    }
    public class IdentificationData
    {
        private string _documentType;
        public string DocumentType
        {
            get
            {
                return _documentType;
            }
            // Matching is exact and case-sensitive. "selfie" is stored as "proof_of_life" and
            // "license" as "driver_license". Other values, including "Selfie", are kept as given,
            // and the getter returns the stored form.
            set
            {
                if (value.Equals("selfie"))
                {
                    _documentType = "proof_of_life";
                }
                else if (value.Equals("license"))
                {
                    _documentType = "driver_license";
                }
                else
                {
                    _documentType = value;
                }
            }
        }
        public string ImageData { get; set; }
    }

    public class SignupStepList
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<SignupStep> Sequence;
    }

    public class SignupData
    {
        public string Step { get; set; }
        /// <summary>
        /// Serialized under "mobileValidationData" instead of the property name. PersonalInfo below
        /// maps to "personalData" the same way, so the JSON uses those keys.
        /// </summary>
        [JsonProperty(PropertyName = "mobileValidationData")]
        public MobileValidationInfo MobileValidation { get; set; }
        [JsonProperty(PropertyName = "personalData")]
        public PersonalInfo PersonalInfo { get; set; }
        public PaymentMethod PaymentMethod { get; set; }
        public IdentificationData IdentificationData { get; set; }
        /// <summary>
        /// Each SignupStep in this list carries its own Completed flag, while Step above is a
        /// separate plain string.
        /// </summary>
        public List<SignupStep> SignupSteps { get; set; }
        public string TokenAuth { get; set; }
        public ProfileInfo ProfileInfo { get; set; }
    }

    public class ResponseCreateAccount
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        public SignupData SignupData { get; set; }
    }


    public class UrgentNeedContact
    {
        public string FullName { get; set; }
        public string CountryCode { get; set; }
        public string PhoneNumber { get; set; }
    }

    public class PaypalInformation
    {
        public bool PayPalEnabled { get; set; }

        public string AccountPaypal { get; set; }

    }

    /// <summary>
    /// A list of cards next to a single entry for each other payment kind.
    /// </summary>
    public class PaymentMethods
    {
        public List<CreditCardData> Cards { get; set; }
        public OxxoPayData OxxoPay { get; set; }
        public PaypalInformation Paypal { get; set; }
    }

    /// <summary>
    /// Each identification image has both a Url field and a B64 field, and IdsValidated sits beside
    /// them.
    /// </summary>
    public class IdentificationInfo
    {
        public bool IdsValidated { get; set; }
        public string UrlSelfie { get; set; }
        public string B64Selfie { get; set; }
        public string UrlDriverLicense { get; set; }
        public string B64DriverLicense { get; set; }
    }

    public class ProfileInfo
    {
        public string ClientId { get; set; }
        public string MobileNumber { get; set; }
        public PersonalInfo PersonalData { get; set; }
        public UrgentNeedContact UrgentNeedContact { get; set; }
        public BillingInformation BillingInformation { get; set; }
        public IdentificationInfo IdentificationInfo { get; set; }
        public Membership Membership { get; set; }
        public RewardsCategoryValue RewardsCategoryValue {get; set;}

        public UserSettings UserSettings { get; set; }
    }

    public class SignupStep
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool Required { get; set; }
        public string Tag { get; set; }
        public bool Completed { get; set; }
    }

    public class PersonalInfo
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string InviteCode { get; set; }
        public string Sex { get; set; }
        public string MobileNumber { get; set; }
        public string CountryCode { get; set; }
        public string Birthdate { get; set; }
    }

    /// <summary>
    /// Has no members, so it serializes as an empty JSON object and ignores any incoming fields.
    /// </summary>
    public class BillingInformation
    {
    }

    /// <summary>
    /// The signed-in user's session data, kept in memory while the app runs.
    /// </summary>
    public static class UserEssentialInfo
    {
        public static string AccessToken { get; set; }
        public static string ClientId { get; set; }
        /// <summary>
        /// PersonalData and Membership start as new empty instances, so they are non-null until
        /// reassigned. AccessToken, ClientId, UserSettings and RewardsCategoryValue start as null.
        /// </summary>
        public static PersonalInfo PersonalData { get; set; } = new PersonalInfo();
        public static Membership Membership { get; set; } = new Membership();
        public static UserSettings UserSettings { get; set; }
        public static RewardsCategoryValue RewardsCategoryValue { get; set; }
    }
}
