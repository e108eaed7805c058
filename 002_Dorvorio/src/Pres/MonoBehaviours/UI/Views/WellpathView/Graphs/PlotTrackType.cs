/*
 * Plot track kinds: basic or multi-scale; Basic is the default.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs
{
    public enum PlotTrackType
    {
        Basic,
        MultiScale
    }
}
