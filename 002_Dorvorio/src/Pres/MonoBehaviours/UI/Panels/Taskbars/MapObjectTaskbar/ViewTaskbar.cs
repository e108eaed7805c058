/*
 * Chooses which view taskbar shows: none, wellbore or documents.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars.MapObjectTaskbar
{
    public enum ViewTaskbar
    {
        None,
        Wellbore,
        Documents
    }
}
