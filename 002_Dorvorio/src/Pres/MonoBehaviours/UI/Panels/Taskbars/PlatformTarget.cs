/*
 * Chooses which platforms or environments an item targets; All is the default.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars
{
    public enum PlatformTarget
    {
        All,
        WindowsOnly,
        WebOnly,
        DevUatOnly,
    }
}
