namespace Dorvorio.Core.PermissionHandling
{
    /// <summary>
    /// How far a content is shared with a party, from private to full administration. View, Edit and
    /// Admin are the positions of the share dropdown (UserPermissionPrefab); Private, the fallback
    /// while no permission is loaded, ranks below them, and WriteRead is the write level, Edit.
    /// </summary>
    public enum ShareLevel
    {
        Private = -1,
        View = 0,
        Edit = 1,
        WriteRead = Edit,
        Admin = 2
    }
}
