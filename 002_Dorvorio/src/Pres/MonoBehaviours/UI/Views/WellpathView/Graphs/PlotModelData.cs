using System.Linq;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.Utils;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs
{
    /// <summary>
    /// A fixed plot set-up carried by a plot item (a locked composite curve combination): the
    /// curves, their locked scales, the grid interval and the plot options.
    /// </summary>
    public class PlotModelData
    {
        /// <summary>The curves shown together.</summary>
        public IPlotItem[] Selection;

        /// <summary>
        /// One scale for all curves, or one per curve in Selection order.
        /// </summary>
        public FloatRange[] LockedScales;

        /// <summary>Grid line spacing in UTM meters of depth.</summary>
        public float GridDepthIntervalUtmMeters;

        /// <summary>Alignment, plot type and scale type of the track.</summary>
        public PlotSettingsDto Options;

        /// <summary>
        /// The track model for the given source: one scale per curve gives a multi-scale track,
        /// otherwise a basic track with the single locked scale (if any). The selection cannot be
        /// changed by the user.
        /// </summary>
        public IPlotTrackModel GetModelFromData(PlotSource source)
        {
            var selection = Selection ?? new IPlotItem[0];
            var scales = LockedScales ?? new FloatRange[0];

            if (selection.Length > 1 && scales.Length == selection.Length)
            {
                return new MultiScalePlotTrackModel(source,
                    selection.Select((item, i) => new MultiScalePlotTrackModel.ItemScale(item, scales[i])).ToArray())
                {
                    GridDepthIntervalUtmMeters = GridDepthIntervalUtmMeters,
                    Settings = Options
                };
            }

            return new BasicPlotTrackModel(source, selection, null, scales.Length > 0 ? scales[0] : (FloatRange?)null, false)
            {
                GridDepthIntervalUtmMeters = GridDepthIntervalUtmMeters,
                Settings = Options
            };
        }
    }
}
