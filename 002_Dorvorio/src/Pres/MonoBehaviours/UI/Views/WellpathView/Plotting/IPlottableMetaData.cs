using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.Utils;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting
{
    /// <summary>
    /// Depth-indexed well data that the well view can plot: a log, or a metadata set with depths.
    /// </summary>
    public interface IPlottableMetaData
    {
        /// <summary>
        /// One depth for each sample row.
        /// </summary>
        double[] DepthValues { get; }

        /// <summary>
        /// From the first to the last sample depth.
        /// </summary>
        FloatRange DepthRange { get; }

        /// <summary>
        /// Number of sample rows.
        /// </summary>
        int RowCount { get; }

        /// <summary>
        /// True when value marks a missing sample rather than a measurement.
        /// </summary>
        bool IsNull(double value);

        /// <summary>
        /// The unit of item's values from source.
        /// </summary>
        UnitType Unit(PlotSource source, IPlotItem item);

        /// <summary>
        /// The name to show for item; the item's own name unless the data renames it.
        /// </summary>
        string OverrideName(PlotSource source, IPlotItem item);
    }
}
