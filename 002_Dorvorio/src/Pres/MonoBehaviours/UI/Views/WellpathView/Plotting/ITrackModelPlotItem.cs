/*
 * A plot item exposing a PlotModelData.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting
{
    public interface ITrackModelPlotItem
    {
        PlotModelData PlotModel { get; }
    }
}
