using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets.Mineralogy
{
    /// <summary>
    /// A selectable item of the mineralogy list: a single mineral (MineralInput) or a group
    /// (MineralGroupInput).
    /// </summary>
    public interface IMineralInput : IListItemSelectable
    {
    }
}
