/*
 * Holds a notification's kind and its display fields, with a generic helper that turns text into
 * an enum member. Parsing ignores case and treats null or empty input as None. On failure it
 * returns None and logs and reports the exception on a background task.
 */
namespace Zalraria.Services
{
	using System;
    using Zalraria.Services.Logger;
    using Zalraria.ViewModels.Base;

	public class NotificationData
	{
		public enum NotificationType { Notification, NotificationPopup, Popup, NotificationLinkedView, SilentNotification, None }

		public NotificationType Type { get; set; }
		public string Properties { get; set; }
		public string ViewModel { get; set; }
		/// <summary>
		/// These three default to empty strings, so they are not null when never assigned.
		/// </summary>
		public string WebViewTitle { get; set; } = "";
		public string WebViewUrl { get; set; } = "";
		public string CustomerJourneyMapId { get; set; } = "";

		public static T ParseEnum<T>(string value)
        {
            string notificationType = "None";

            try
            {
                if (value != null && value != string.Empty)
                {
                    notificationType = value;
                }

                // For NotificationType, "popup" gives Popup because case is ignored, and "" gives
                // None.
                return (T)Enum.Parse(typeof(T), notificationType, true);
            }
            catch (Exception ex)
            {
                // Runs fire-and-forget, so the caller gets None at once and is not held up by the
                // logging calls.
                System.Threading.Tasks.Task.Run(async () =>
                {
                    Locator.Instance.Resolve<ILoggerService>().Trace($"No se pudo parsear NotificationType con el valor: {notificationType}", new LoggerData { Level = "info", Type = "manual" });
                    System.Diagnostics.Debug.WriteLine($"No se pudo parsear NotificationType con el valor: {notificationType}");
                    // se envia la excepcion a raygun
                    await Locator.Instance.Resolve<ILoggerService>().SendReport(ex, "EnumParseException");
                });
                // T must have a member named None, in any case, or this parse throws to the
                // caller.
                return (T)Enum.Parse(typeof(T), "None", true);
            }
        }
	}
}
