using System.Collections.Generic;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets
{
    /// <summary>
    /// A plot that takes its items from a selection widget (a bar plot, an axis of a scatter
    /// plot): SelectionWidgets hands it the widget for its item type, the widget shows its
    /// selection and writes the user's choice back through SetSelection.
    /// </summary>
    public interface ISelectionTarget
    {
        /// <summary>The log source the plot shows.</summary>
        PlotSource Source { get; }

        /// <summary>The data behind Source.</summary>
        IPlottableMetaData Data { get; }

        /// <summary>The selected items, or null when nothing is selected.</summary>
        IEnumerable<IPlotItem> Selection { get; }

        /// <summary>Extra selection parameters (for minerals the lithotype name), or null.</summary>
        object SelectionParameters { get; }

        /// <summary>Whether the plot takes one item or several.</summary>
        Components.ListSelectionInput.SelectionType SelectionType { get; }

        /// <summary>Replaces the selection.</summary>
        void SetSelection(IEnumerable<IPlotItem> selection, object parameters = null);

        /// <summary>Shows or hides the mark telling that a widget currently serves this plot.</summary>
        void SetIsUserIndicator(bool isUser);

        /// <summary>Each item's share of the data (0..1), shown by the widget.</summary>
        Dictionary<IPlotItem, float> GetValueRatios();

        /// <summary>The items the source offers, by group name.</summary>
        Dictionary<string, IEnumerable<IPlotItem>> GetAvailableData();
    }
}
