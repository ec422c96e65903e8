/*
 * Shows local notifications, exposes the push token, stores, reads and clears pending
 * NotificationData, and subscribes to topics either singly or from a FirebaseTopicResponse.
 */
using Zalraria.Services.Models;

namespace Zalraria.Services.Notification
{
    public interface INotificationService
    {
        void Notify(string title, string body, bool keepOnStatusBar = false);
        string GetToken();
        NotificationData GetNotificationData();
        void ClearNotifications();
        void SuscribeToTopics(FirebaseTopicResponse firebaseTopicResponse);
        void SuscribeToSingleTopic(string topicName);
        void ClearNotificationData();
        void SaveNotificationData(NotificationData notificationData);
    }
}
