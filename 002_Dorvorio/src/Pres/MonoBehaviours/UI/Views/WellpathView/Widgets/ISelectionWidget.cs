using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets
{
    /// <summary>
    /// A widget that picks the items of one plot item type for an ISelectionTarget.
    /// </summary>
    public interface ISelectionWidget
    {
        /// <summary>The item type the widget picks.</summary>
        PlotItemType ItemType { get; }

        /// <summary>The widget itself, to open, close and lay out.</summary>
        UiWidget Widget { get; }

        /// <summary>Serves the given target from now on (null: none).</summary>
        void AssignTarget(ISelectionTarget target);
    }
}
