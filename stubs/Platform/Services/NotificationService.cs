// Stands in for the Android head's NotificationService (src/Droid/Services/NotificationService.cs):
// notifications are kept and printed instead of posted to the status bar; there is no Firebase on
// this machine, so the push token is empty (as on Android before Firebase hands one out).
using System;
using System.Collections.Generic;
using Zalraria.Services;
using Zalraria.Services.Models;
using Zalraria.Services.Notification;

namespace Zalraria.Platform.Services
{
    public class NotificationService : INotificationService
    {
        /// <summary>Notifications shown since the start (title, body), the newest last.</summary>
        public static List<(string Title, string Body, bool Ongoing)> Shown { get; } = new List<(string, string, bool)>();
        public static HashSet<string> Topics { get; } = new HashSet<string>();

        public void Notify(string title, string body, bool keepOnStatusBar = false)
        {
            lock (Shown)
            {
                // Like Android's fixed ids: a new one replaces the previous one of the same kind.
                Shown.RemoveAll(n => n.Ongoing == keepOnStatusBar);
                Shown.Add((title, body, keepOnStatusBar));
            }
            Console.WriteLine($"[notificación] {title}: {body}");
        }

        public string GetToken() => "";

        public NotificationData GetNotificationData()
        {
            if (string.IsNullOrEmpty(AppSettings.NotificationReceivedType)) return null;
            var data = new NotificationData
            {
                Type = NotificationData.ParseEnum<NotificationData.NotificationType>(AppSettings.NotificationReceivedType),
                Properties = AppSettings.NotificationReceivedPropierties,
                ViewModel = AppSettings.NotificationReceivedViewModel,
                WebViewTitle = AppSettings.NotificationReceivedWebViewTitle,
                WebViewUrl = AppSettings.NotificationReceivedWebViewUrl,
                CustomerJourneyMapId = AppSettings.NotificationReceivedCustomerJourneyMapId,
            };
            ClearNotificationData();
            return data;
        }

        public void ClearNotifications() { lock (Shown) Shown.Clear(); }

        public void SuscribeToTopics(FirebaseTopicResponse firebaseTopicResponse)
        {
            foreach (var topic in firebaseTopicResponse.GeneralTopics) SuscribeToSingleTopic(topic);
        }

        public void SuscribeToSingleTopic(string topicName)
        {
            Topics.Add(topicName);
            Console.WriteLine($"Suscrito a: {topicName}");
        }

        public void ClearNotificationData()
        {
            AppSettings.NotificationReceivedType = "";
            AppSettings.NotificationReceivedPropierties = "";
            AppSettings.NotificationReceivedViewModel = "";
            AppSettings.NotificationReceivedWebViewTitle = "";
            AppSettings.NotificationReceivedWebViewUrl = "";
            AppSettings.NotificationReceivedCustomerJourneyMapId = "";
        }

        public void SaveNotificationData(NotificationData notificationData)
        {
            AppSettings.NotificationReceivedType = notificationData.Type.ToString();
            AppSettings.NotificationReceivedPropierties = notificationData.Properties;
            AppSettings.NotificationReceivedViewModel = notificationData.ViewModel;
            AppSettings.NotificationReceivedWebViewTitle = notificationData.WebViewTitle;
            AppSettings.NotificationReceivedWebViewUrl = notificationData.WebViewUrl;
            AppSettings.NotificationReceivedCustomerJourneyMapId = notificationData.CustomerJourneyMapId;
        }
    }
}
