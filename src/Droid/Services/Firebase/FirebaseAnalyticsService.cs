/*
 * Sends analytics events to Firebase Analytics under fixed event names. Initialize must run before
 * any Track method, because the analytics instance is assigned only there. It also sets the user
 * ID when a client ID is stored in settings. Parameterless events pass a null bundle. The rest
 * wrap their single argument in a Bundle under one key, such as "method", "result", "step",
 * "last_step" or "value".
 */
using System;
using Zalraria.Services.Firebase;
using Firebase.Analytics;

namespace Zalraria.Droid.Services.Firebase
{
    public class FirebaseAnalyticsService : IFirebaseAnalyticsService
    {
        /// <summary>
        /// Stays null until Initialize runs; any Track call made before that throws
        /// NullReferenceException.
        /// </summary>
        FirebaseAnalytics _firebaseAnalytics;
        public FirebaseAnalyticsService()
        {

        }

        /// <summary>
        /// Can be called again, for example after sign-in, to attach the newly stored client ID.
        /// When ClientId is empty, no user ID is set or cleared.
        /// </summary>
        public void Initialize()
        {
            _firebaseAnalytics = FirebaseAnalytics.GetInstance(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity);
            if (!String.IsNullOrEmpty(AppSettings.ClientId))
            {
                _firebaseAnalytics.SetUserId(AppSettings.ClientId);
            }
        }

        public void TrackLogin()
        {
            // A null bundle logs the event with no custom parameters.
            _firebaseAnalytics.LogEvent("login", null);
        }

        public void TrackSignUp()
        {
            _firebaseAnalytics.LogEvent("sign_up", null);
        }

        /// <summary>
        /// For example, TrackAddPaymentInfo("card") logs add_payment_info with method = "card".
        /// </summary>
        public void TrackAddPaymentInfo(string method)
        {
            var bundle = new Android.OS.Bundle();
            bundle.PutString("method", method);
            _firebaseAnalytics.LogEvent("add_payment_info", bundle);
        }

        public void TrackAddBirthdate()
        {
            _firebaseAnalytics.LogEvent("add_birthdate", null);
        }

        public void TrackUploadId()
        {
            _firebaseAnalytics.LogEvent("upload_id", null);
        }

        public void TrackTutorialBegin(string method)
        {
            var bundle = new Android.OS.Bundle();
            bundle.PutString("method", method);
            _firebaseAnalytics.LogEvent("tutorial_begin", bundle);
        }

        public void TrackTutorialComplete(string method)
        {
            var bundle = new Android.OS.Bundle();
            bundle.PutString("method", method);
            _firebaseAnalytics.LogEvent("tutorial_complete", bundle);
        }

        /// <summary>
        /// Uses the key "last_step" rather than "method", so reports for this event must group on
        /// that key.
        /// </summary>
        public void TrackSignUpComplete(string lastStep)
        {
            var bundle = new Android.OS.Bundle();
            bundle.PutString("last_step", lastStep);
            _firebaseAnalytics.LogEvent("sign_up_complete", bundle);
        }

        /// <summary>
        /// The skipped step is sent under the key "step".
        /// </summary>
        public void TrackSignUpSkip(string step)
        {
            var bundle = new Android.OS.Bundle();
            bundle.PutString("step", step);
            _firebaseAnalytics.LogEvent("sign_up_skip", bundle);
        }

        public void TrackBookingCreate()
        {
            _firebaseAnalytics.LogEvent("booking_create", null);
        }

        public void TrackBookingCancel(string method)
        {
            var bundle = new Android.OS.Bundle();
            bundle.PutString("method", method);
            _firebaseAnalytics.LogEvent("booking_cancel", bundle);
        }

        public void TrackRideBegin(string method)
        {
            var bundle = new Android.OS.Bundle();
            bundle.PutString("method", method);
            _firebaseAnalytics.LogEvent("ride_begin", bundle);
        }

        /// <summary>
        /// The result string is sent as-is under "result"; ride_stop below uses the same key.
        /// </summary>
        public void TrackScooterTurnOn(string result)
        {
            var bundle = new Android.OS.Bundle();
            bundle.PutString("result", result);
            _firebaseAnalytics.LogEvent("scooter_turn_on", bundle);
        }

        public void TrackRideStop(string result)
        {
            var bundle = new Android.OS.Bundle();
            bundle.PutString("result", result);
            _firebaseAnalytics.LogEvent("ride_stop", bundle);
        }

        public void TrackRideComplete()
        {
            _firebaseAnalytics.LogEvent("ride_complete", null);
        }

        /// <summary>
        /// The int rating is widened to a long, so Firebase receives it as a number that can be
        /// aggregated, not as text.
        /// </summary>
        public void TrackRatingSent(int rating)
        {
            var bundle = new Android.OS.Bundle();
            bundle.PutLong("value", rating);
            _firebaseAnalytics.LogEvent("rating_sent", bundle);
        }

        public void TrackFirstRide()
        {
            _firebaseAnalytics.LogEvent("first_ride", null);
        }

        public void TrackFifthRide()
        {
            _firebaseAnalytics.LogEvent("fifth_ride", null);
        }
    }
}
