/*
 * Maps app-level event names onto Facebook App Events calls. A new logger bound to the current
 * activity is made on each call, and each known name becomes a standard event, a custom event or a
 * purchase. Names not listed are ignored without error.
 */
using System;
using Zalraria.Services.Facebook;
using Xamarin.Facebook;
using Xamarin.Facebook.AppEvents;

namespace Zalraria.Droid.Services.Facebook
{
    public class FacebookService : IFacebookService
    {
        public void TrackEvent(string evtName)
        {
            // Depends on the current-activity plugin having a live activity at call time.
            var logger = AppEventsLogger.NewLogger(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity);

            switch (evtName)
            {
                case "CompletedRegistrationEvent":
                    logger.LogEvent("fb_mobile_complete_registration");
                    break;
                case "PurchasedEvent":
                    // The purchase is always logged with amount 0 in Mexican pesos, whatever was
                    // bought.
                    logger.LogPurchase(new Java.Math.BigDecimal(0), Java.Util.Currency.GetInstance("MXN"));
                    break;
                case "AddedPaymentInfoEvent":
                    logger.LogEvent("fb_mobile_add_payment_info");
                    break;
                case "InitiatedCheckout":
                    logger.LogEvent("fb_mobile_initiated_checkout");
                    break;
                case "StartTrial":
                    logger.LogEvent("StartTrial");
                    break;
            }
        }
    }
}
