/*
 * Permission entry states: idle, added, or pending removal.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Popups.Permissions
{
    public enum AddedState
    {
        Idle,
        Added,
        PendingRemoved
    }
}
