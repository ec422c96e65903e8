/*
 * String constants in three static classes: an email validation pattern, help article addresses,
 * and message keys mixed with texts shown to users.
 */
namespace Zalraria.Services {

    public static class Constants {

        public const string EmailValidationRegex = "^(?(\")(\"[^\"]+?\"@)|(([0-9a-z]((\\.(?!\\.))|[-!#\\$%&'\\*\\+/=\\?\\^`\\{\\}\\|~\\w])*)(?<=[0-9a-z]_*)@))(?(\\[)(\\[(\\d{1,3}\\.){3}\\d{1,3}\\])|(([0-9a-z][-\\w]*[0-9a-z]*\\.)+[a-z0-9]{2,17}))$";

    }

    public static class HelpArticles {

        public const string PendingPayment = "https://help.scooters.example/article/560-cobro-pendiente";
        public const string Pricing = "https://help.scooters.example/article/572-planes-y-precios";

    }

    /// <summary>
    /// Mixes message keys with Spanish user-facing text. Subscribers match on the string value, so
    /// two keys with the same value would reach the same handlers.
    /// </summary>
    public static class MessageKeys {
        public const string Message = "WabbaDabbaLubLub";
        public const string Question = "GenericQuestion";
        public const string Error = "OhManSomethingIsWrong";
        public const string AlertErrorTitle = "¡Ups!";
        public const string AlertErrorMessage = "No pudimos completar esa petición.";
        public const string FatalErrorMessage = "Ocurrió un error en el servidor. Intenta de nuevo más tarde.";
        public const string DialogOK = "OK";
        public const string DialogCancel = "Cancelar";
        public const string DialogContinue = "Continuar";
        public const string FileErrorMessage = "No pudimos completar esa operación.";
        public const string CacheErrorMessage = "No pudimos descargar ese archivo.";
        public const string NavigateLogin = "NavigateLogin";
        public const string NavigateMainPage = "NavigateMainPage";
        public const string ReleaseTimer = "ReleaseTimer";
        public const string UpdateSelectedPin = "UpdateSelectedPin";
        public const string MapFeaturesLoaded = "MapFeaturesLoaded";
        public const string MapPolygonsLoaded = "MapPolygonsLoaded";
        /// <summary>
        /// The value differs from the field name, so use the constant rather than retyping the
        /// name.
        /// </summary>
        public const string RouteToScooterUpdated = "RouteToScooterLoaded";
        public const string CountrySelected = "CountrySelected";
        public const string WebViewGoBack = "WebViewGoBack";
        public const string WebViewGoForward = "WebViewGoForward";
        public const string UpdateMapCenter = "UpdateMapCenter";
        public const string BluetoothOff = "Dale ON al bluetooth de tu teléfono :)";
        public const string BluetoothError = "¡Ups! Activa y desactiva Modo Avión e intenta de nuevo.";
        public const string GPSCommunicationError = "¡Ups!, ocurrió un problema en la comunicación, intentelo nuevamente.";
        public const string ErrorLocationServicesDisabled = "Activa los Servicios de Ubicación para encontrar tu scooter más cercano.";
        public const string ErrorLocationPermissionRequired = "Requerimos los permisos de Ubicación para mostrarte el mapa de scooters.";
        public const string IOS_OnViewAppearing = "IOS_OnViewAppearing";
        public const string iOS_OnViewDisappearing = "iOS_OnViewDisappearing";
        public const string OnViewResuming = "OnViewResuming";
        public const string OnShowFileChooser = "OnShowFileChooser";
        public const string OnChatUrlUpdate = "OnChatUrlUpdate";
    }

}
