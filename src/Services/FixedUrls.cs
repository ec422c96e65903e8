/*
 * Central list of the fixed web addresses the app opens: help and legal pages, the website,
 * account pages, the support chat, PayPal account registration and the store pages for downloading
 * and reviewing the app.
 */
namespace Zalraria.Services
{
    public static class FixedUrls
    {
        public const string Help = "https://help.rideshare.example/";
        public const string Terms = "https://rideshare.example/contrato/";
        public const string Rules = "https://rideshare.example/reglas-de-uso/";
        public const string Privacy = "https://rideshare.example/aviso-de-privacidad/";
        public const string Website = "https://rideshare.example/";
        public const string MyBalance = "https://account.rideshare.example/mi-saldo/";
        public const string SupportChat = "https://account.rideshare.example/chat-de-soporte-desde-app";
        public const string RecordPaypalAccount = "https://account.rideshare.example/paypal_registrar_cuenta";
        public const string AppStoreAndroid = "https://play.google.com/store/apps/details?id=YOUR_PACKAGE_NAME";
        public const string AppStoreiOS = "itms-apps://itunes.apple.com/app/rideshare/idYOUR_APP_STORE_ID";
        public const string AppStoreReviewiOS = "itms-apps://itunes.apple.com/app/rideshare/idYOUR_APP_STORE_ID?action=write-review";
        /// <summary>
        /// Unlike the const entries above, these two are static fields, so they can be reassigned
        /// at run time and are not inlined into calling code.
        /// </summary>
        public static string Referrals = "https://account.rideshare.example/invitar/";
        public static string MyMembership = "https://account.rideshare.example/mi-membresia/";
    }
}
