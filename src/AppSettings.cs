/*
 * Persists app and user state as key/value pairs through Plugin.Settings' CrossSettings.Current,
 * exposing each entry as a static property. Each getter calls GetValueOrDefault with a fallback,
 * and each setter calls AddOrUpdateValue. The class keeps no copy of its own, so a write is seen
 * by the next read from anywhere in the app. Fallbacks come from three places: the const block at
 * the end, a few mutable static fields, or literals inside the getters. Clear empties the store,
 * after which every stored property returns its fallback again.
 */
using System;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace Zalraria
{
    /// <summary>
    /// Keys are plain string literals repeated in each getter and setter. Changing a key string in
    /// one place, or in both, leaves previously saved values under the old key, and the getter then
    /// returns its fallback.
    /// </summary>
    public static class AppSettings
    {
        //EL Keys de settings sera la clave de un diccionario para settings de autenticacion, projecion, etc
        public const string KeyAccessToken = "access_token_181229";

        //EL diccionario es para modificar cosas muy especificas (como la token y para verificar que es la token correspondiente)

        private static ISettings Settings => CrossSettings.Current;

        #region SETTINGS

        // AQUI deberia de estar todo lo que tiene que ver con settings y app config, NO debe de estar lo relacionado con la logica

        #region AUTH
        //El setting tiene un key y un valor defaultedt
        

        /// <summary>
        /// Productos,autenticaicon,api
        /// </summary>
        public static string AccessToken
        {
            // With no stored token this returns DefaultAccessToken, an empty string, so an unset
            // token reads as "" rather than null.
            get => Settings.GetValueOrDefault(KeyAccessToken, DefaultAccessToken);
            // AddOrUpdateValue overwrites whatever token was stored before under the same key.
            set => Settings.AddOrUpdateValue(KeyAccessToken, value);
        }

        /// <summary>
        /// ClientId, Email, FirstName and LastName each fall back to an empty-string const. An
        /// unset profile field therefore reads as "", and each lives under its own key.
        /// </summary>
        public static string ClientId
        {
            get => Settings.GetValueOrDefault("ClientId", DefaultClientId);
            set => Settings.AddOrUpdateValue("ClientId", value);
        }

        public static string Email
        {
            get => Settings.GetValueOrDefault("Email", DefaultEmail);
            set => Settings.AddOrUpdateValue("Email", value);
        }

        public static string FirstName
        {
            get => Settings.GetValueOrDefault("FirstName", DefaultFirstName);
            set => Settings.AddOrUpdateValue("FirstName", value);
        }

        public static string LastName
        {
            get => Settings.GetValueOrDefault("LastName", DefaultLastName);
            set => Settings.AddOrUpdateValue("LastName", value);
        }

        /// <summary>
        /// The flag is persisted, so once set it survives restarts until it is set again or Clear
        /// runs; with nothing stored it reads as DefaultUseFakeServices, false.
        /// </summary>
        public static bool UseFakeServices
        {
            get => Settings.GetValueOrDefault("UseFakeServices", DefaultUseFakeServices);
            set => Settings.AddOrUpdateValue("UseFakeServices", value);
        }

        /// <summary>
        /// Stored under the key AllFreeFloatPolygons with DefaultAllFreePolygons, an empty string,
        /// as fallback. The class treats the value as one opaque string and parses nothing.
        /// </summary>
        public static string AllFreeFloatPolygons
        {
            get => Settings.GetValueOrDefault("AllFreeFloatPolygons", DefaultAllFreePolygons);
            set => Settings.AddOrUpdateValue("AllFreeFloatPolygons", value);
        }

        public static string FreeFloatOverlay
        {
            get => Settings.GetValueOrDefault("FreeFloatOverlay", DefaultFreeFloatOverlay);
            set => Settings.AddOrUpdateValue("FreeFloatOverlay", value);
        }

        public static string BreadcrumbList
        {
            get => Settings.GetValueOrDefault("BreadcrumbList", DefaultBreadcrumbList);
            set => Settings.AddOrUpdateValue("BreadcrumbList", value);
        }

        /// <summary>
        /// Falls back to DefaultBookingLimit. For example, a fresh install reads 10; after
        /// BookingLimit = 5 it reads 5; after Clear it reads 10 again.
        /// </summary>
        public static int BookingLimit
        {
            get => Settings.GetValueOrDefault("BookingLimit", DefaultBookingLimit);
            set => Settings.AddOrUpdateValue("BookingLimit", value);
        }



        /// <summary>
        /// Unset ignition status reads as DefaultScooterIgnitionStatus, 2, not 0, so code that
        /// tests for zero will not see an unset value as zero.
        /// </summary>
        public static int ScooterIgnitionStatus
        {
            get => Settings.GetValueOrDefault("ScooterIgnitionStatus", DefaultScooterIgnitionStatus);
            set => Settings.AddOrUpdateValue("ScooterIgnitionStatus", value);
        }

        /// <summary>
        /// Fallback is the literal false in the getter, not one of the consts below.
        /// </summary>
        public static bool NoIgnitionStateConfirmed
        {
            get => Settings.GetValueOrDefault("NoIgnitionStateConfirmed", false);
            set => Settings.AddOrUpdateValue("NoIgnitionStateConfirmed", value);
        }

        /// <summary>
        /// Fallback is DefautlLatestIgnitionCommand, 0, which differs from the fallback of 2 used
        /// by ScooterIgnitionStatus.
        /// </summary>
        public static int LatestIgnitionCommand
        {
            get => Settings.GetValueOrDefault("LatestIgnitionCommand", DefautlLatestIgnitionCommand);
            set => Settings.AddOrUpdateValue("LatestIgnitionCommand", value);
        }

        /// <summary>
        /// OnboardingSteps and OnboardingStepsOriginal share DefaultOnboardingSteps but use
        /// separate keys, so writing one leaves the other unchanged.
        /// </summary>
        public static string OnboardingSteps
        {
            get => Settings.GetValueOrDefault("OnboardingSteps", DefaultOnboardingSteps);
            set => Settings.AddOrUpdateValue("OnboardingSteps", value);
        }

        public static string OnboardingStepsOriginal //Para los steps de register
        {
            get => Settings.GetValueOrDefault("OnboardingStepsOriginal", DefaultOnboardingSteps);
            set => Settings.AddOrUpdateValue("OnboardingStepsOriginal", value);
        }

        public static bool OnlineTrainingModeActivated
        {
            get => Settings.GetValueOrDefault("OnlineTrainingModeActivated", DefaultOnlineTrainingModeActivated);
            set => Settings.AddOrUpdateValue("OnlineTrainingModeActivated", value);
        }

        /// <summary>
        /// Kept as a string with an empty default; any list or number format inside it is set by
        /// the code that writes it.
        /// </summary>
        public static string TrainingVideosRemaining
        {
            get => Settings.GetValueOrDefault("TrainingVideosRemaining", DefaultTrainingVideosRemaining);
            set => Settings.AddOrUpdateValue("TrainingVideosRemaining", value);
        }

        public static string SignupAccount
        {
            get => Settings.GetValueOrDefault("SignupAccount", DefaultSignupAccount);
            set => Settings.AddOrUpdateValue("SignupAccount", value);
        }

        #endregion AUTH

        /// <summary>
        /// Public, mutable and initialized once with DateTime.Now when the class's static fields
        /// are initialized. It is not evaluated on each read, and other code may reassign it to
        /// change the fallback.
        /// </summary>
        public static DateTime DefaultJoinedDate = DateTime.Now;

        /// <summary>
        /// Until a date is written, reads return the time captured in DefaultJoinedDate for the
        /// current process, so the value can differ from one app run to the next.
        /// </summary>
        public static DateTime JoinedDate
        {
            get => Settings.GetValueOrDefault("JoinedDate", DefaultJoinedDate);
            set => Settings.AddOrUpdateValue("JoinedDate", value);
        }

        /// <summary>
        /// NumberVerified and PhoneNumber are separate keys. Writing a new phone number does not
        /// reset this flag.
        /// </summary>
        public static bool NumberVerified
        {
            get => Settings.GetValueOrDefault("NumberVerified", false);
            set => Settings.AddOrUpdateValue("NumberVerified", value);
        }

        public static string PhoneNumber
        {
            get => Settings.GetValueOrDefault("PhoneNumber", string.Empty);
            set => Settings.AddOrUpdateValue("PhoneNumber", value);
        }

        public static bool FirstTourCompleted
        {
            get => Settings.GetValueOrDefault("FirstTourCompleted", false);
            set => Settings.AddOrUpdateValue("FirstTourCompleted", value);
        }

        /// <summary>
        /// Both last-query dates are strings that default to "", so the first read after install or
        /// Clear gives an empty string, and any date parsing happens in the callers.
        /// </summary>
        public static string StationsDateLastQuery
        {
            get => Settings.GetValueOrDefault("StationsDateLastQuery", "");
            set => Settings.AddOrUpdateValue("StationsDateLastQuery", value);
        }

        public static string PolygonsDateLastQuery
        {
            get => Settings.GetValueOrDefault("PolygonsDateLastQuery", "");
            set => Settings.AddOrUpdateValue("PolygonsDateLastQuery", value);
        }

        

        /// <summary>
        /// Stays true across restarts once set; only an explicit write of false or Clear brings it
        /// back to false.
        /// </summary>
        public static bool FirebaseTokenAlreadySent
        {
            get => Settings.GetValueOrDefault("FirebaseTokenAlreadySent", false);
            set => Settings.AddOrUpdateValue("FirebaseTokenAlreadySent", value);
        }

        public static string InviteCode
        {
            get => Settings.GetValueOrDefault("InviteCode", string.Empty);
            set => Settings.AddOrUpdateValue("InviteCode", value);
        }

        // Estado anterior
        public static string DefaultPreviousStatus = string.Empty;

        /// <summary>
        /// DefaultPreviousStatus is read at every get, so reassigning that field changes what an
        /// unset PreviousStatus returns.
        /// </summary>
        public static string PreviousStatus
        {
            get => Settings.GetValueOrDefault("PreviousStatus", DefaultPreviousStatus);
            set => Settings.AddOrUpdateValue("PreviousStatus", value);
        }

        public static bool TourOnRideCompleted
        {
            get => Settings.GetValueOrDefault("TourOnRideCompleted", false);
            set => Settings.AddOrUpdateValue("TourOnRideCompleted", value);
        }

        /// <summary>
        /// Defaults to 0. Raising the count takes a get followed by a set; no member here combines
        /// the two steps.
        /// </summary>
        public static int CountDuploRides
        {
            get => Settings.GetValueOrDefault("CountDuploRides", 0);
            set => Settings.AddOrUpdateValue("CountDuploRides", value);
        }

        public static bool CanUseDuplo
        {
            get => Settings.GetValueOrDefault("CanUseDuplo", false);
            set => Settings.AddOrUpdateValue("CanUseDuplo", value);
        }

        // SE RECIBE EN EL HOME PAGE VIEWMODEL CUANDO SE CONSULTAN LOS PARÁMETROS DINÁMICOS
        // ENTRE 0 a 2
        public static int OnRideActualTelematics
        {
            // Falls back to 2, the top of the 0 to 2 range noted above. The setter stores whatever
            // int it is given without checking that range.
            get => Settings.GetValueOrDefault("OnRideActualTelematics", DefaultOnRideActualTelematics);
            set => Settings.AddOrUpdateValue("OnRideActualTelematics", value);
        }

        /// <summary>
        /// FirebaseTopicsDateUpdate and DuploLaunchingDate are strings that default to
        /// string.Empty; their date format is set by whoever writes them.
        /// </summary>
        public static string FirebaseTopicsDateUpdate
        {
            get => Settings.GetValueOrDefault("FirebaseTopicsDateUpdate", string.Empty);
            set => Settings.AddOrUpdateValue("FirebaseTopicsDateUpdate", value);
        }

        public static string DuploLaunchingDate
        {
            get => Settings.GetValueOrDefault("DuploLaunchingDate", string.Empty);
            set => Settings.AddOrUpdateValue("DuploLaunchingDate", value);
        }

        // Es el tipo de notificacion que se esta recibiendo segun los del POST request
        public static string NotificationReceivedType
        {
            // The NotificationReceived entries are six separate keys, each written on its own.
            // Resetting what one notification left behind means setting each of them.
            get => Settings.GetValueOrDefault("NotificationReceivedType", string.Empty);
            set => Settings.AddOrUpdateValue("NotificationReceivedType", value);
        }

        public static string NotificationReceivedPropierties
        {
            get => Settings.GetValueOrDefault("NotificationReceivedPropierties", string.Empty);
            set => Settings.AddOrUpdateValue("NotificationReceivedPropierties", value);
        }

        public static string NotificationReceivedViewModel
        {
            get => Settings.GetValueOrDefault("NotificationReceivedViewModel", string.Empty);
            set => Settings.AddOrUpdateValue("NotificationReceivedViewModel", value);
        }

        public static string NotificationReceivedWebViewTitle
        {
            get => Settings.GetValueOrDefault("NotificationReceivedWebViewTitle", string.Empty);
            set => Settings.AddOrUpdateValue("NotificationReceivedWebViewTitle", value);
        }

        public static string NotificationReceivedWebViewUrl
        {
            get => Settings.GetValueOrDefault("NotificationReceivedWebViewUrl", string.Empty);
            set => Settings.AddOrUpdateValue("NotificationReceivedWebViewUrl", value);
        }

        // CustomerJourneyMapId
        public static string NotificationReceivedCustomerJourneyMapId
        {
            get => Settings.GetValueOrDefault("NotificationReceivedCustomerJourneyMapId", string.Empty);
            set => Settings.AddOrUpdateValue("NotificationReceivedCustomerJourneyMapId", value);
        }

        /// <summary>
        /// Defaults to false and persists, so it stays true after a restart until something sets it
        /// back.
        /// </summary>
        public static bool ViewFromNotification
        {
            get => Settings.GetValueOrDefault("ViewFromNotification", false);
            set => Settings.AddOrUpdateValue("ViewFromNotification", value);
        }

        /// <summary>
        /// The ask count and the AskedToReviewOnAppStore flag are independent keys. The count
        /// starts at 0 and nothing here updates the flag when the count changes.
        /// </summary>
        public static int ReviewOnAppStoreAskCount
        {
            get => Settings.GetValueOrDefault("ReviewOnAppStoreAskCount", 0);
            set => Settings.AddOrUpdateValue("ReviewOnAppStoreAskCount", value);
        }

        public static bool AskedToReviewOnAppStore
        {
            get => Settings.GetValueOrDefault("AskedToReviewOnAppStore", false);
            set => Settings.AddOrUpdateValue("AskedToReviewOnAppStore", value);
        }

        // Sirve para que suceda un evento hasta que la vista esta cargando
        // y se situa en el foreground
        public static bool TriggerOnViewResuming
        {
            // Because it is persisted, a true value survives a restart and stays until it is
            // written false or Clear runs.
            get => Settings.GetValueOrDefault("TriggerOnViewResuming", false);
            set => Settings.AddOrUpdateValue("TriggerOnViewResuming", value);
        }

        /// <summary>
        /// Separate counters for the station and ZE photo screens, each defaulting to 0.
        /// </summary>
        public static int TimesShownDescriptionAtTakePhotoInStation
        {
            get => Settings.GetValueOrDefault("TimesShownDescriptionAtTakePhotoInStation", 0);
            set => Settings.AddOrUpdateValue("TimesShownDescriptionAtTakePhotoInStation", value);
        }

        public static int TimesShownDescriptionAtTakePhotoInZE
        {
            get => Settings.GetValueOrDefault("TimesShownDescriptionAtTakePhotoInZE", 0);
            set => Settings.AddOrUpdateValue("TimesShownDescriptionAtTakePhotoInZE", value);
        }

        //Separados por coma, si se sabe que hubo 1+ viaje
        public static string DestinationsWithAtLeastOneRide
        {
            // Held as one string. Adding a destination means reading it, appending with a comma
            // and writing the whole string back; the value is empty when unset.
            get => Settings.GetValueOrDefault("DestinationsWithAtLeastOneRide", string.Empty);
            set => Settings.AddOrUpdateValue("DestinationsWithAtLeastOneRide", value);
        }

        /// <summary>
        /// LocalRewards and LastRewardsUpdate are opaque strings with an empty default.
        /// </summary>
        public static string LocalRewards
        {
            get => Settings.GetValueOrDefault("LocalRewards", string.Empty);
            set => Settings.AddOrUpdateValue("LocalRewards", value);
        }

        public static string LastRewardsUpdate
        {
            get => Settings.GetValueOrDefault("LastRewardsUpdate", string.Empty);
            set => Settings.AddOrUpdateValue("LastRewardsUpdate", value);
        }

        public static int CountRidesToShowButtonHowToUse
        {
            get => Settings.GetValueOrDefault("CountRidesToShowButtonHowToUse", 0);
            set => Settings.AddOrUpdateValue("CountRidesToShowButtonHowToUse", value);
        }

        /// <summary>
        /// The iOS and Android foreground flags are separate keys. Nothing in this class chooses
        /// one of them by platform.
        /// </summary>
        public static bool OpenAppInForegroundOnlyiOS
        {
            get => Settings.GetValueOrDefault("OpenAppInForegroundOnlyiOS", false);
            set => Settings.AddOrUpdateValue("OpenAppInForegroundOnlyiOS", value);
        }

        public static bool AppEnterInForegroundOnlyAndroid
        {
            get => Settings.GetValueOrDefault("AppEnterInForegroundOnlyAndroid", false);
            set => Settings.AddOrUpdateValue("AppEnterInForegroundOnlyAndroid", value);
        }

        /// <summary>
        /// The literal "" used here and in SignupStepList gives the same empty fallback as
        /// string.Empty.
        /// </summary>
        public static string PromoCodeReceived
        {
            get => Settings.GetValueOrDefault("PromoCodeReceived", "");
            set => Settings.AddOrUpdateValue("PromoCodeReceived", value);
        }

        public static string SignupStepList
        {
            get => Settings.GetValueOrDefault("SignupStepList", "");
            set => Settings.AddOrUpdateValue("SignupStepList", value);
        }

        public static string RewardsCategoryValue
        {
            // The fallback is null, so unlike most string settings here an unset value reads as
            // null, not "".
            get => Settings.GetValueOrDefault("RewardsCategoryValue", null);
            set => Settings.AddOrUpdateValue("RewardsCategoryValue", value);
        }

        public static bool ActivateRewardsFeature
        {
            get => Settings.GetValueOrDefault("ActivateRewardsFeature", false);
            set => Settings.AddOrUpdateValue("ActivateRewardsFeature", value);
        }

        public static bool ShouldTrackPushNotificationsFeature
        {
            get => Settings.GetValueOrDefault("ShouldTrackPushNotificationsFeature", false);
            set => Settings.AddOrUpdateValue("ShouldTrackPushNotificationsFeature", value);
        }

        public static bool UpdateDeviceInfoAlReadySent
        {
            get => Settings.GetValueOrDefault("UpdateDeviceInfoAlReadySent", false);
            set => Settings.AddOrUpdateValue("UpdateDeviceInfoAlReadySent", value);
        }

        /// <summary>
        /// Mutable static fallback for Sex; with no stored value, Sex returns whatever this field
        /// holds at the time of the read, initially "M".
        /// </summary>
        public static string DefaultSex = "M";

        public static string Sex
        {
            get => Settings.GetValueOrDefault("Sex", DefaultSex);
            set => Settings.AddOrUpdateValue("Sex", value);
        }

        /// <summary>
        /// Both camera-view flags default to true, so when nothing is stored they read as enabled,
        /// unlike the other flags in this class.
        /// </summary>
        public static bool FeatureCameraViewEnabled_Global
        {
            get => Settings.GetValueOrDefault("FeatureCameraViewEnabled_Global", true);
            set => Settings.AddOrUpdateValue("FeatureCameraViewEnabled_Global", value);
        }

        public static bool FeatureCameraViewEnabled_User
        {
            get => Settings.GetValueOrDefault("FeatureCameraViewEnabled_User", true);
            set => Settings.AddOrUpdateValue("FeatureCameraViewEnabled_User", value);
        }

        public static string ViewActiveName
        {
            get => Settings.GetValueOrDefault("ViewActiveName", string.Empty);
            set => Settings.AddOrUpdateValue("ViewActiveName", value);
        }

        /// <summary>
        /// Plain in-memory auto-property, not written to the store. It is lost on restart and left
        /// untouched by Clear, while ViewActiveName is persisted.
        /// </summary>
        public static object ViewActiveObject { get; set; }
        public static bool CrossMediaActive
        {
            get => Settings.GetValueOrDefault("CrossMediaActive", false);
            set => Settings.AddOrUpdateValue("CrossMediaActive", value);
        }

        // Esto es por si el usuario tenia la card y ya se quito
        // y el ActivatePromotion en el home hay que accionarle el visiblity de false
        public static bool ShouldRemoveProMembershipReferences
        {
            // Defaults to false; as a stored flag it persists across restarts until it is reset.
            get => Settings.GetValueOrDefault("ShouldRemoveProMembershipReferences", false);
            set => Settings.AddOrUpdateValue("ShouldRemoveProMembershipReferences", value);
        }

        #endregion SETTINGS

        #region PUBLIC METHODS

        /// <summary>
        /// The configured flags live in the same store as everything else, so Clear sets both back
        /// to false along with the user data.
        /// </summary>
        public static bool AppGlobalSettingsConfigured
        {
            get => Settings.GetValueOrDefault("AppGlobalSettingsConfigured", false);
            set => Settings.AddOrUpdateValue("AppGlobalSettingsConfigured", value);
        }

        public static bool UserSettingsConfigured
        {
            get => Settings.GetValueOrDefault("UserSettingsConfigured", false);
            set => Settings.AddOrUpdateValue("UserSettingsConfigured", value);
        }

        /// <summary>
        /// Empties the plugin's store, including the access token and both configured flags.
        /// ViewActiveObject and the mutable Default fields are not in the store and keep their
        /// values.
        /// </summary>
        public static void Clear() => Settings.Clear();

        #endregion PUBLIC METHODS

        #region DEFAULT VALUES

        /// <summary>
        /// These are consts, so their values are compiled into any code that uses them; other
        /// assemblies must be rebuilt to see a change.
        /// </summary>
        public const string DefaultAccessToken = "";
        public const string DefaultClientId = "";
        public const string DefaultEmail = "";
        public const string DefaultFirstName = "";
        public const string DefaultLastName = "";
        public const bool DefaultUseFakeServices = false;
        public const string DefaultAllFreePolygons = "";
        public const string DefaultFreeFloatOverlay = "";
        public const string DefaultBreadcrumbList = "";

        /// <summary>
        /// Unlike the empty or false defaults above, these ints are nonzero: 10 bookings, ignition
        /// status 2 and telematics 2.
        /// </summary>
        public const int DefaultBookingLimit = 10;
        public const int DefaultScooterIgnitionStatus = 2;
        public const int DefautlLatestIgnitionCommand = 0;
        public const int DefaultOnRideActualTelematics = 2;
        public const string DefaultOnboardingSteps = "";
        public const bool DefaultOnlineTrainingModeActivated = false;
        public const string DefaultTrainingVideosRemaining = "";
        public const string DefaultSignupAccount = "";

        #endregion DEFAULT VALUES
    }
}
