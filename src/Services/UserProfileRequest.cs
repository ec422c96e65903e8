/*
 * Collects a profile update: onboarding step, membership, card token and card details, device
 * fingerprint and image data. The card brand is normalized when it is assigned. A second class
 * maps a card lookup response whose JSON keys are hyphenated.
 */
namespace Zalraria.Services
{
    using Newtonsoft.Json;
    using Zalraria.Models.Onboarding;

    public class UserProfileRequest
    {
        /// <summary>
        /// Backing field for CardBrand; it holds the normalized text and stays null until the
        /// setter runs.
        /// </summary>
        private string cardBrand;

        public OnboardingStep OnboardingStep { get; set; }
        public string ClientId { get; set; }
        public int MembershipId { get; set; }
        public string CreditCardToken { get; set; }
        public string DeviceFingerprint { get; set; }
        public string CardType { get; set; }

        public string CardBrand 
        { 
            get 
            { 
                return this.cardBrand; 
            }
            set 
            {
                // Matching is exact and case-sensitive. "MASTERCARD" becomes "MASTER" and
                // "AMERICAN EXPRESS" becomes "AMERICAN_EXPRESS". Anything else, such as "VISA" or
                // "mastercard", is stored as given. Assigning null throws, because Equals is
                // called on the value.
                if(value.Equals("MASTERCARD"))
                    this.cardBrand = "MASTER";
                else if(value.Equals("AMERICAN EXPRESS"))
                    this.cardBrand = "AMERICAN_EXPRESS";
                else
                    this.cardBrand = value;
            }
        }
        public string CardExpMonth { get; set; }
        public string CardExpYear { get; set; }
        public string CardLastFourDigits { get; set; }
        public int TrainingEventId { get; set; }
        public string ImageData { get; set; }
        public string ImageType { get; set; }
    }

    public class NeutrinoApiResponse
    {
        public bool valid { get; set; }
        public string country { get; set; }

        /// <summary>
        /// Hyphenated keys can't be C# names, so each one is mapped by an attribute. Properties
        /// without an attribute use their own lower-case names.
        /// </summary>
        [JsonProperty(PropertyName = "country-code")]
        public string countryCode { get; set; }

        [JsonProperty(PropertyName = "card-type")]
        public string cardType { get; set; }

        [JsonProperty(PropertyName = "card-brand")]
        public string cardBrand { get; set; }

        [JsonProperty(PropertyName = "card-category")]
        public string cardCategory { get; set; }

        [JsonProperty(PropertyName = "issuer-phone")]
        public string issuerPhone { get; set; }
        public string issuer { get; set; }

        [JsonProperty(PropertyName = "issuer-website")]
        public string issuerWebsite { get; set; }
    }
}
