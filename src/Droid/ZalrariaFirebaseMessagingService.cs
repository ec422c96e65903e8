/*
 * Handles incoming Firebase Cloud Messaging messages. The "type" data key is parsed into a
 * NotificationType, which defaults to Notification when the key is absent. A data-only message is
 * either dispatched at once through LinkedNotification or saved to AppSettings, depending on
 * AppEnterInForegroundOnlyAndroid. A message with a notification payload shows a local
 * notification unless its type is Popup, and dispatches its data unless its type is Notification.
 * So Popup only dispatches, Notification only shows, and any other type does both.
 */
using System.Collections.Generic;
using Android.App;
using Zalraria.Droid.Services;
using Zalraria.Services.Models;
using Zalraria.Services.Notification;
using Firebase.Messaging;
using static Zalraria.Services.Models.NotificationData;

namespace Zalraria.Droid
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class ZalrariaFirebaseMessagingService : FirebaseMessagingService
    {
        const string TAG = "ZalrariaFirebaseMessagingService";
        // Created once in the constructor and reused for every message this service instance
        // handles.
        private readonly LinkedNotification _linkedNotification;
        public override void OnMessageReceived(RemoteMessage message)
        {
            NotificationService notification = new NotificationService();

            NotificationType type = NotificationType.Notification;
            if (message.Data.Count > 0 && message.Data.ContainsKey("type"))
            {
                // The value is lowercased before parsing, so "Popup" reaches ParseEnum as "popup".
                type = ParseEnum<NotificationType>(message.Data["type"].ToLower() ?? "");
            }

            // No notification payload means the message carries data only.
            if (message.GetNotification() == null)
            {
                if(AppSettings.AppEnterInForegroundOnlyAndroid)
                {
                    GetData(message.Data);
                }
                else
                {
                    SilentNotificationSaveContent(message.Data);
                }
            }
            else
            {
                // Shown only while the app is in the background, as showWhenForeground is false.
                if (type != NotificationType.Popup)
                    notification.Notify(message.GetNotification().Title, message.GetNotification().Body, showWhenForeground: false);

                if (type != NotificationType.Notification)
                    GetData(message.Data);
            }
        }

        void GetData(IDictionary<string, string> dictionary)
        {
            // Each missing key becomes an empty string; unlike the saved path,
            // customerJourneyMapId is not carried here.
            var obj = new NotificationData()
            {
                Type = ParseEnum<NotificationType>(dictionary.ContainsKey("type") ? dictionary["type"] : ""),
                Properties = dictionary.ContainsKey("properties") ? dictionary["properties"] : "",　
                ViewModel = dictionary.ContainsKey("viewModel") ? dictionary["viewModel"] : "",　
                WebViewTitle = dictionary.ContainsKey("webViewTitle") ? dictionary["webViewTitle"] : "",　
                WebViewUrl = dictionary.ContainsKey("webViewUrl") ? dictionary["webViewUrl"] : ""
            };
            _linkedNotification.CallActionType(obj);
        }

        private void SilentNotificationSaveContent(IDictionary<string, string> data)
        {
            // Every field is overwritten, with missing keys stored as empty strings; these are the
            // same settings SplashActivity fills from launch-intent extras.
            AppSettings.NotificationReceivedType = data.ContainsKey("type") ? data["type"] : "";
            AppSettings.NotificationReceivedPropierties = data.ContainsKey("properties") ? data["properties"] : "";
            AppSettings.NotificationReceivedViewModel = data.ContainsKey("viewModel") ? data["viewModel"] : "";
            AppSettings.NotificationReceivedWebViewTitle = data.ContainsKey("webViewTitle") ? data["webViewTitle"] : "";
            AppSettings.NotificationReceivedWebViewUrl = data.ContainsKey("webViewUrl") ? data["webViewUrl"] : "";
            AppSettings.NotificationReceivedCustomerJourneyMapId = data.ContainsKey("customerJourneyMapId") ? data["customerJourneyMapId"] : "";
        }

        public ZalrariaFirebaseMessagingService()
        {
            _linkedNotification = new LinkedNotification();
        }
    }
}
