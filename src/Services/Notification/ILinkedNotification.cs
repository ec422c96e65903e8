/*
 * Dispatches on the action type carried by a NotificationData.
 */
using Zalraria.Services.Models;

namespace Zalraria.Services.Notification
{
    public interface ILinkedNotification
    {
        void CallActionType(NotificationData Data);
    }
}
