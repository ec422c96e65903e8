/*
 * Carries a batch of push notification events as one list, each event tagged with a client id and
 * a customer journey map id.
 */
using System.Collections.Generic;

namespace Zalraria.Services
{
    public class EventPushNotificationModel
    {
        public string ClientId { get; set; }
        public string CustomerJourneyMapId { get; set; }
        public string Event { get; set; }
    }

    public class EventPushNotificationRequest
    {
        public List<EventPushNotificationModel> EventPushNotificationsList { get; set; }
    }
}
