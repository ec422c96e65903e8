/*
 * Shows local notifications, supplies the Firebase messaging token and topic subscriptions, and
 * keeps a pending notification payload in AppSettings. Notify picks between a regular kind and an
 * ongoing status-bar kind. Each kind has its own channel, notification ID and PendingIntent
 * request code, and tapping either opens SplashActivity. SaveNotificationData stores a received
 * payload. GetNotificationData returns it once and clears it, and later calls return null until
 * something new is saved.
 */
using Zalraria.Services.Notification;
using System;
using AndroidApp = Android.App.Application;
using Firebase.Iid;
using Firebase.Messaging;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Support.V4.App;
using Android.Net;
using Android.Media;
using Zalraria.Services.Models;

namespace Zalraria.Droid.Services
{
    public class NotificationService : INotificationService
    {
        public NotificationService()
        {

        }

        /// <summary>
        /// Notification ID 1 belongs to the ongoing kind and 0 to the regular kind. Posting reuses
        /// the ID, so each new notification replaces the earlier one of the same kind.
        /// </summary>
        public void Notify(string title, string body, bool keepOnStatusBar = false)
        {
            Android.Util.Log.Debug("NOTIFICACION", "Se envia la notificacion");
            var intent = new Intent(AndroidApp.Context, typeof(SplashActivity));
            // ClearTop brings SplashActivity forward by clearing any activities above an existing
            // instance of it in the task.
            intent.AddFlags(ActivityFlags.ClearTop); 
            // The request codes 0 and 1 keep the PendingIntents of the two kinds apart; OneShot
            // lets each one be sent only once.
            var pendingIntent = PendingIntent.GetActivity(AndroidApp.Context, keepOnStatusBar ? 1 : 0, intent, PendingIntentFlags.OneShot);

            var notificationChannelId = keepOnStatusBar ? "keep_on_status_bar_channel" : "fcm_default_channel";
            var notificationId = keepOnStatusBar ? 1 : 0;

            Android.Net.Uri defaultSoundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
            var notificationBuilder = new NotificationCompat.Builder(AndroidApp.Context, notificationChannelId)
                                            .SetContentTitle(title)
                                            .SetContentText(body)
                                            .SetAutoCancel(true)
                                            .SetSmallIcon(Resource.Drawable.notification_icon_new)
                                            .SetSound(defaultSoundUri)
                                            .SetStyle(new NotificationCompat.BigTextStyle().BigText(body))
                                            .SetContentIntent(pendingIntent)
                                            .SetOngoing(keepOnStatusBar)
                                            .SetPriority(NotificationCompat.PriorityDefault);

            var notificationManager = AndroidApp.Context.GetSystemService(AndroidApp.NotificationService) as NotificationManager;

            // Channels exist only from API 26 on. Creating an existing channel again is allowed,
            // but it keeps the importance it was first created with.
            if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
            {
                var channelName = "General";
                var channelImportance = NotificationImportance.High;
                if(keepOnStatusBar)
                {
                    channelName = "En viaje";
                    channelImportance = NotificationImportance.Low;
                }

                NotificationChannel notificationChannel = new NotificationChannel(notificationChannelId,
                                                                                  channelName,
                                                                                  channelImportance);
                notificationManager.CreateNotificationChannel(notificationChannel);
            }

            notificationManager.Notify(notificationId, notificationBuilder.Build());
        }

        public string GetToken()
        {
            // The token can be null before Firebase has issued one. Callers then get an empty
            // string rather than null.
            var refreshedToken = FirebaseInstanceId.Instance.Token;
            if(refreshedToken == null)
            {
                refreshedToken = "";
            }
            Android.Util.Log.Debug("token devuelta", refreshedToken);
            return refreshedToken;
        }

        public NotificationData GetNotificationData()
        {
            // A stored payload is detected by the Type field alone.
            if (!String.IsNullOrEmpty(AppSettings.NotificationReceivedType))
            {
                NotificationData notificationData = new NotificationData
                {
                    Type = NotificationData.ParseEnum<NotificationData.NotificationType>(AppSettings.NotificationReceivedType),
                    Properties = AppSettings.NotificationReceivedPropierties,
                    ViewModel = AppSettings.NotificationReceivedViewModel,
                    WebViewTitle = AppSettings.NotificationReceivedWebViewTitle,
                    WebViewUrl = AppSettings.NotificationReceivedWebViewUrl,
                    CustomerJourneyMapId = AppSettings.NotificationReceivedCustomerJourneyMapId,
                };

                // Clearing before the return makes the payload one-shot: a second call returns
                // null.
                ClearNotificationData();
                return notificationData;
            }
            return null;
        }

        public void ClearNotifications()
        {
            var notificationManager = AndroidApp.Context.GetSystemService(AndroidApp.NotificationService) as NotificationManager;
            // This also removes the ongoing status-bar notification.
            notificationManager.CancelAll();
        }

        public void SuscribeToTopics(FirebaseTopicResponse firebaseTopicResponse)
        {
            // Only GeneralTopics are subscribed, one topic at a time.
            foreach (string topicName in firebaseTopicResponse.GeneralTopics)
            {
                SuscribeToSingleTopic(topicName);
            }
        }

        public void SuscribeToSingleTopic(string topicName)
        {
            FirebaseMessaging.Instance.SubscribeToTopic(topicName);
            Console.WriteLine($"Suscrito a: {topicName}");
        }

        public void ClearNotificationData()
        {
            // An empty Type is enough to make GetNotificationData report that no payload is
            // pending.
            AppSettings.NotificationReceivedType = "";
            AppSettings.NotificationReceivedPropierties = "";
            AppSettings.NotificationReceivedViewModel = "";
            AppSettings.NotificationReceivedWebViewTitle = "";
            AppSettings.NotificationReceivedWebViewUrl = "";
            AppSettings.NotificationReceivedCustomerJourneyMapId = "";
        }

        public void SaveNotificationData(NotificationData notificationData)
        {
            // Type is stored as its enum name so that GetNotificationData can parse it back.
            AppSettings.NotificationReceivedType = notificationData.Type.ToString();
            AppSettings.NotificationReceivedPropierties = notificationData.Properties;
            AppSettings.NotificationReceivedViewModel = notificationData.ViewModel;
            AppSettings.NotificationReceivedWebViewTitle = notificationData.WebViewTitle;
            AppSettings.NotificationReceivedWebViewUrl = notificationData.WebViewUrl;
            AppSettings.NotificationReceivedCustomerJourneyMapId = notificationData.CustomerJourneyMapId;
        }
    }
}
