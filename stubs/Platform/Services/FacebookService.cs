// Stands in for the Android head's FacebookService (src/Droid/Services/Facebook): prints the app
// event it would log with the Facebook SDK, under the SDK's event name.
using System;
using Zalraria.Services.Facebook;

namespace Zalraria.Platform.Services
{
    public class FacebookService : IFacebookService
    {
        public void TrackEvent(string evtName)
        {
            switch (evtName)
            {
                case EventNameKeys.CompletedRegistration: Log("fb_mobile_complete_registration"); break;
                case EventNameKeys.Purchased: Log("fb_mobile_purchase 0 MXN"); break;
                case EventNameKeys.AddedPaymentInfo: Log("fb_mobile_add_payment_info"); break;
                case EventNameKeys.InitiatedCheckout: Log("fb_mobile_initiated_checkout"); break;
                case EventNameKeys.StartTrial: Log("StartTrial"); break;
            }
        }

        static void Log(string name) => Console.WriteLine($"[facebook] {name}");
    }
}
