using System.Collections.Generic;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs
{
    /// <summary>
    /// The track models a new bar plot of a source starts with.
    /// </summary>
    public static class PlotSourceTrackModelExtensions
    {
        /// <summary>
        /// One basic track with no items yet, no locked scale, and a selection the user can
        /// change; the selection input then fills it.
        /// </summary>
        public static IEnumerable<IPlotTrackModel> GetDefaultTrackModels(this PlotSource source)
        {
            yield return new BasicPlotTrackModel(source, null, null);
        }
    }
}
