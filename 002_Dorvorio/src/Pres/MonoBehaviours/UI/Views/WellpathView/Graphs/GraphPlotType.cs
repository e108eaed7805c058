/*
 * Graph drawing styles: bar, line or point; Bar is the default.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs
{

    public enum GraphPlotType
    {
        Bar,
        Line,
        Point
    }
}
