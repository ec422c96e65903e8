/*
 * Compile-time constants for the external services the app calls: base addresses, access
 * credentials and two platform name strings. As const fields, their values are copied into each
 * caller when it is compiled.
 */
namespace Zalraria.Services {

    public static class ApiKeys {

        public const string SpreedlyEnvironmentKey = "YOUR_SPREEDLY_ENVIRONMENT_KEY";

        public const string SpreedlyConekta = "YOUR_SPREEDLY_CONEKTA_GATEWAY_TOKEN";

        public const string SpreedlyOpenPay = "YOUR_SPREEDLY_OPENPAY_GATEWAY_TOKEN";

        public const string SpreedlyNetPay = "YOUR_SPREEDLY_NETPAY_GATEWAY_TOKEN";

        public const string GoogleMapsiOSApiKey = "YOUR_GOOGLE_MAPS_IOS_API_KEY";

        /// <summary>
        /// This base address ends in a slash, while RaygunBaseUrl does not.
        /// </summary>
        public const string MapboxBaseUrl = "https://api.mapbox.com/";

        public const string MapboxAccessToken = "YOUR_MAPBOX_ACCESS_TOKEN";

        public const string MapboxUsername = "YOUR_MAPBOX_USERNAME";

        public const string NeutrinoApiBaseUrl = "https://neutrinoapi.com/";

        public const string NeutrinoApiUserId = "YOUR_NEUTRINO_API_USER_ID";

        public const string NeutrinoApiApiKey = "YOUR_NEUTRINO_API_KEY";

        public const string RaygunBaseUrl = "https://api.raygun.com";

        public const string RaygunApiKey = "YOUR_RAYGUN_API_KEY";

        public const string SpreedlyBaseUrl = "https://core.spreedly.com/";

        public const string SpreedlySecret = "YOUR_SPREEDLY_ACCESS_SECRET";

        /// <summary>
        /// Platform names given as plain strings for comparison or reporting.
        /// </summary>
        public const string AndroidPlatform = "Android";

        public const string iOSPlatform = "iOS";

    }

}
