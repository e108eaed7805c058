/*
 * Chooses whether an inactive element is deactivated or only made non-interactable.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel
{
    public enum InactiveState
    {
        NonActive,
        NonInteractable
    }
}
