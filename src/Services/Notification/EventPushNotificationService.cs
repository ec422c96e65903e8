/*
 * Records push-notification events locally and uploads them in batches. TrackEvent appends one
 * event to a list kept in the Akavache LocalMachine cache under the key event_list, and tags that
 * event with the current client id. SendEvents wraps a list in an EventPushNotificationRequest and
 * posts it with API-key authentication. SendEvents takes its list from the caller rather than
 * reading the cache itself.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using Zalraria.Models;
using Zalraria.Services.Models;
using Zalraria.Services.Request;
using Rg.Plugins.Popup.Interfaces;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Zalraria.Services.Notification
{
    public class EventPushNotificationService: IEventPushNotificationService
    {
        private IRequestService _requestService;

        public EventPushNotificationService(IRequestService requestService)
        {
            _requestService = requestService;
        }

        public async Task SendEvents(List <EventPushNotificationModel> eventPushNotificationsList)
        {
            var url = "eventos_push_app/track_push_event.json";
            EventPushNotificationRequest eventPushNotificationRequest = new EventPushNotificationRequest()
            {
                EventPushNotificationsList=eventPushNotificationsList
            };
            await _requestService.PostAsync(url, eventPushNotificationRequest, AuthMethodType.ApiKey);
        }

        public async Task TrackEvent(string customerJourneyMapId, string eventName)
        {
            // Catch turns a missing key or a failed read into an empty list, so the first tracked
            // event starts a new list instead of throwing.
            var eventList = await BlobCache.LocalMachine.GetObject<List<EventPushNotificationModel>>("event_list").Catch(Observable.Return(new List<EventPushNotificationModel>()));
            if (eventList != null) {
                // Data to send
                EventPushNotificationModel eventPushNoifications = new EventPushNotificationModel()
                {
                    ClientId = AppSettings.ClientId,
                    Event = eventName,
                    CustomerJourneyMapId = customerJourneyMapId
                };
                // Add to events cache list
                eventList.Add(eventPushNoifications);
                // Save the events cache list
                await BlobCache.LocalMachine.InsertObject("event_list", eventList);
            }
        }
    }
}
