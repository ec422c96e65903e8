/*
 * Names the Firebase Analytics events and declares one tracking method per app milestone, from
 * sign-up and payment through booking, riding and rating.
 */
namespace Zalraria.Services.Firebase
{
    /// <summary>
    /// Values are snake_case event names. Each constant has a same-named Track method below, for
    /// example RideBegin and TrackRideBegin. The login, sign-up, payment-info and tutorial methods
    /// have no constant here.
    /// </summary>
    public static class AnalyticsEvents
    {
        public const string BookingCreate = "booking_create";
        public const string BookingCancel = "booking_cancel";
        public const string RideBegin = "ride_begin";
        public const string ScooterTurnOn = "scooter_turn_on";
        public const string RideStop = "ride_stop";
        public const string RideComplete = "ride_complete";
        public const string RatingSent = "rating_sent";
        public const string UploadId = "upload_id";
        public const string AddBirthdate = "add_birthdate";
        public const string SignUpComplete = "sign_up_complete";
        public const string SignUpSkip = "sign_up_skip";
        public const string FirstRide = "first_ride";
        public const string FifthRide = "fifth_ride";
    }

    /// <summary>
    /// Initialize takes no arguments. String parameters carry a method, result or step detail, and
    /// TrackRatingSent takes the rating as an int.
    /// </summary>
    public interface IFirebaseAnalyticsService
    {
        void Initialize();
        void TrackLogin();
        void TrackSignUp();
        void TrackAddBirthdate();
        void TrackAddPaymentInfo(string method);
        void TrackUploadId();
        void TrackTutorialBegin(string method);
        void TrackTutorialComplete(string method);
        void TrackSignUpComplete(string lastStep);
        void TrackSignUpSkip(string step);
        void TrackBookingCreate();
        void TrackBookingCancel(string method);
        void TrackRideBegin(string method);
        void TrackScooterTurnOn(string result);
        void TrackRideStop(string result);
        void TrackRideComplete();
        void TrackRatingSent(int rating);
        void TrackFirstRide();
        void TrackFifthRide();
    }
}
