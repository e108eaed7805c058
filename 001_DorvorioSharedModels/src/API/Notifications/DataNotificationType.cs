namespace Dorvorio.Shared.Models.API.Notifications
{
    /// <summary>
    /// What happened to the data a notification is about.
    /// </summary>
    public enum DataNotificationType
    {
        Added,
        Updated,
        Deleted
    }
}
