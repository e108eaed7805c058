namespace Dorvorio.Core.PermissionHandling
{
    /// <summary>
    /// How far a content is shared with a party, from private to full administration.
    /// </summary>
    public enum ShareLevel
    {
        Private,
        View,
        WriteRead,
        Edit,
        Admin
    }
}
