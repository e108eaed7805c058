/*
 * Task statuses, with Unknown first so that it is the zero default.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.Generic
{
    public enum TaskStatus
    {
        Unknown,
        Approved,
        InProcess,
        Dropped,
        NoDrill,
        WillDrill
        
    }
}
