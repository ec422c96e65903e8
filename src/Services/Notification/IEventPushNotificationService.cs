/*
 * Tracks one push-notification event by journey map id and event name, or sends a list of such
 * events.
 */
using Zalraria.Services.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zalraria.Services.Notification
{
    public interface IEventPushNotificationService
    {
        Task TrackEvent(string customerJourneyMapId, string eventName);
        Task SendEvents(List<EventPushNotificationModel> eventPushNotificationsList);
    }
}
