/*
 * Slide UI states: idle, duplicate or delete; Idle is the default.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.PresentationPanel.Slide_Ui
{
    public enum SlideUiState
    {
        Idle,
        Duplicate,
        Delete,
    }
}
