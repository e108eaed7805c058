/*
 * Severity levels stored in a byte, running from Info at 0 to Fatal at 4.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars.Notifications
{
    public enum NotificationSeverity : byte
    {
        Info,
        Success,
        Warn,
        Error,
        Fatal,
    }
}
