using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.Utils;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs
{
    /// <summary>
    /// A plot track of one source with its selected items, drawn on one scale (locked or not).
    /// </summary>
    public class BasicPlotTrackModel : IPlotTrackModel
    {
        public PlotTrackType TrackType => PlotTrackType.Basic;
        public PlotSource PlotSource { get; }

        /// <summary>The items drawn.</summary>
        public IPlotItem[] Selection { get; private set; }

        /// <summary>Extra selection parameters (for minerals the lithotype name), or null.</summary>
        public object Parameters { get; private set; }

        /// <summary>The fixed scale, or null when the scale follows the data.</summary>
        public FloatRange? LockedScale { get; }

        public bool CanChangeSelection { get; }
        public bool HasLockedScale => LockedScale.HasValue;
        public float GridDepthIntervalUtmMeters { get; set; }
        public PlotSettingsDto Settings { get; set; }

        public BasicPlotTrackModel(PlotSource plotSource, IPlotItem[] selection, object parameters,
            FloatRange? lockedScale = null, bool canChangeSelection = true)
        {
            PlotSource = plotSource;
            Selection = selection;
            Parameters = parameters;
            LockedScale = lockedScale;
            CanChangeSelection = canChangeSelection;
        }

        /// <summary>Replaces the items drawn and their parameters.</summary>
        public void SetInput(IPlotItem[] selection, object parameters)
        {
            Selection = selection;
            Parameters = parameters;
        }
    }
}
