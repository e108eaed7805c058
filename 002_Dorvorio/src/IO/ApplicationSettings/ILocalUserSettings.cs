namespace Dorvorio.IO.ApplicationSettings
{
    /// <summary>
    /// Settings kept on this machine: the last e-mail and tenant used to sign in and the last
    /// folder opened.
    /// </summary>
    public interface ILocalUserSettings
    {
        string UserEmailAddress { get; set; }
        /// <summary>-1 when none is stored.</summary>
        int UserTenant { get; set; }
        string LastUsedFolder { get; set; }
    }
}
