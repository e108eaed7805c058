/*
 * Notification about a data event, carrying a name, a DataNotificationType and display text.
 */
using System;

namespace Dorvorio.Shared.Models.API.Notifications
{
    public class DataNotificationDto : INotification
    {
        
        /// <summary>
        /// NotificationId is not set here, so it stays Guid.Empty until assigned.
        /// </summary>
        public DataNotificationDto(string notificationName, DataNotificationType dataNotificationType,
            string notificationText)
        {
            NotificationName = notificationName;
            DataNotificationType = dataNotificationType;
            NotificationText = notificationText;
        }

        public Guid NotificationId { get; set; }
        public string NotificationName { get; set; }
        public DataNotificationType DataNotificationType { get; set; }
        public string NotificationText { get; set; }
    }
}
