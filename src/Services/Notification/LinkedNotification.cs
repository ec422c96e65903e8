/*
 * Acts on a push notification. CallActionType first records an open event when the notification
 * has a customer journey map id and tracking is enabled. It then branches on the notification
 * type. Popup types deserialize the Properties JSON and show it through a new PopupService, with a
 * close command that records a dismissed event. Linked-view and silent types open a view model on
 * the main thread.
 */
using System;
using Zalraria.Helpers;
using Zalraria.Services.Logger;
using Zalraria.Services.Models;
using Zalraria.Services.Popup;
using Zalraria.ViewModels.Base;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Zalraria.Services.Notification
{
    public class LinkedNotification : ILinkedNotification
    {
        private readonly EventPushNotificationService _eventPushNotificationService = new EventPushNotificationService(Locator.Instance.Resolve<Request.IRequestService>());
        protected readonly ILoggerService LoggerService = Locator.Instance.Resolve<ILoggerService>();

        public LinkedNotification()
        {
        }

        /// <summary>
        /// Because the method is async void, callers cannot await it. Exceptions raised inside the
        /// try are reported through the logger under the TrackNotificationsEvents tag.
        /// </summary>
        public async void CallActionType(NotificationData Data)
        {
            try
            {
                if (!string.IsNullOrEmpty(Data.CustomerJourneyMapId) && AppSettings.ShouldTrackPushNotificationsFeature)
                {
                    await _eventPushNotificationService.TrackEvent(Data.CustomerJourneyMapId, "open");
                }

                switch (Data.Type)
                {
                    case NotificationData.NotificationType.NotificationPopup:
                    case NotificationData.NotificationType.Popup:
                        var jsonSetting = new JsonSerializerSettings
                        {
                            NullValueHandling = NullValueHandling.Ignore,
                            MissingMemberHandling = MissingMemberHandling.Ignore
                        };

                        // Null and missing JSON members are ignored, so a partial payload still
                        // deserializes. An empty PropertiesElements list later makes DisplayPopup
                        // throw, which lands in the catch below.
                        var popupNotification = JsonConvert.DeserializeObject<PropertiesList>(Data.Properties, jsonSetting);

                        // The id is copied onto the popup model so the buttons PopupService builds
                        // can record clicked events for the same journey.
                        popupNotification.CustomerJourneyMapId = Data.CustomerJourneyMapId;

                        var popupService = new PopupService(Locator.Instance.Resolve<Navigation.INavigationService>());

                        await popupService.DisplayPopup(popupNotification, new Command(async () =>
                        {
                            if (!string.IsNullOrEmpty(Data.CustomerJourneyMapId) && AppSettings.ShouldTrackPushNotificationsFeature)
                            {
                                await _eventPushNotificationService.TrackEvent(Data.CustomerJourneyMapId, "dismissed");
                            }
                        }));


                        break;
                    case NotificationData.NotificationType.NotificationLinkedView:

                        // The lambda runs after CallActionType has moved on, so the surrounding
                        // catch does not see exceptions thrown inside it.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await PopupHelper.OpenViewModelFromNotificationAsync(Data.ViewModel, Data.WebViewUrl, Data.WebViewTitle);
                        });
                        break;
                    case NotificationData.NotificationType.SilentNotification:
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // Silent notifications pass empty strings for the web view url and
                            // title, so only the view model name drives navigation.
                            await PopupHelper.OpenViewModelFromNotificationAsync(Data.ViewModel, "", "");
                        });
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                await LoggerService.SendReport(ex, new string[] { "TrackNotificationsEvents" });

            }
        }

    }
}
