// Stands in for the Android head's FirebaseAnalyticsService (src/Droid/Services/Firebase): prints
// each analytics event with its parameters instead of sending it to Firebase.
using System;
using Zalraria.Services.Firebase;

namespace Zalraria.Platform.Services
{
    public class FirebaseAnalyticsService : IFirebaseAnalyticsService
    {
        string _userId;

        void Log(string name, string param = null, object value = null) =>
            Console.WriteLine($"[analytics] {name}{(param == null ? "" : $" {param}={value}")}{(_userId == null ? "" : $" (usuario {_userId})")}");

        public void Initialize() => _userId = string.IsNullOrEmpty(AppSettings.ClientId) ? null : AppSettings.ClientId;
        public void TrackLogin() => Log("login");
        public void TrackSignUp() => Log("sign_up");
        public void TrackAddBirthdate() => Log("add_birthdate");
        public void TrackAddPaymentInfo(string method) => Log("add_payment_info", "method", method);
        public void TrackUploadId() => Log("upload_id");
        public void TrackTutorialBegin(string method) => Log("tutorial_begin", "method", method);
        public void TrackTutorialComplete(string method) => Log("tutorial_complete", "method", method);
        public void TrackSignUpComplete(string lastStep) => Log("sign_up_complete", "last_step", lastStep);
        public void TrackSignUpSkip(string step) => Log("sign_up_skip", "step", step);
        public void TrackBookingCreate() => Log("booking_create");
        public void TrackBookingCancel(string method) => Log("booking_cancel", "method", method);
        public void TrackRideBegin(string method) => Log("ride_begin", "method", method);
        public void TrackScooterTurnOn(string result) => Log("scooter_turn_on", "result", result);
        public void TrackRideStop(string result) => Log("ride_stop", "result", result);
        public void TrackRideComplete() => Log("ride_complete");
        public void TrackRatingSent(int rating) => Log("rating_sent", "value", rating);
        public void TrackFirstRide() => Log("first_ride");
        public void TrackFifthRide() => Log("fifth_ride");
    }
}
