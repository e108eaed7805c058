using System;

namespace Dorvorio.Shared.Models.API.Notifications
{
    /// <summary>
    /// A notification sent to users: its id, title and text.
    /// </summary>
    public interface INotification
    {
        Guid NotificationId { get; set; }
        string NotificationName { get; set; }
        string NotificationText { get; set; }
    }
}
