/*
 * Holds the event-name strings and the single-method tracking contract for Facebook analytics.
 */
namespace Zalraria.Services.Facebook
{
    /// <summary>
    /// TrackEvent receives the string values, not the constant names; InitiatedCheckout and
    /// StartTrial carry no Event suffix.
    /// </summary>
    public static class EventNameKeys
    {
        public const string CompletedRegistration = "CompletedRegistrationEvent";
        public const string Purchased = "PurchasedEvent";
        public const string AddedPaymentInfo = "AddedPaymentInfoEvent";
        public const string InitiatedCheckout = "InitiatedCheckout";
        public const string StartTrial = "StartTrial";
    }

    public interface IFacebookService
    {
        void TrackEvent(string evtName);
    }
}
