using System;
using System.Collections.Generic;

namespace Dorvorio.Shared.Models.API.Notification
{
    /// <summary>
    /// Whether the user has read a notification sent to them.
    /// </summary>
    public enum NotificationReceiverState
    {
        Received,
        Read
    }

    /// <summary>
    /// A notification sent to the current user, as the API returns it: the user's copy (id, read
    /// state) around the notification itself.
    /// </summary>
    public class NotificationDataDto
    {
        /// <summary>The id of the user's copy of the notification.</summary>
        public string id { get; set; }
        public NotificationReceiverState state { get; set; }
        public NotificationDto notification { get; set; }

        /// <summary>The notification: when it was made, how severe it is, and its content.</summary>
        public class NotificationDto
        {
            public DateTime creationTime { get; set; }
            /// <summary>The severity as a number (see NotificationSeverity).</summary>
            public byte severity { get; set; }
            public NotificationContentDto data { get; set; }
        }

        /// <summary>
        /// The content: its type, its properties, and its message (a plain string, or a structured
        /// message to translate locally).
        /// </summary>
        public class NotificationContentDto
        {
            public string type { get; set; }
            public Dictionary<string, object> properties { get; set; }
            public object message { get; set; }
        }
    }
}
