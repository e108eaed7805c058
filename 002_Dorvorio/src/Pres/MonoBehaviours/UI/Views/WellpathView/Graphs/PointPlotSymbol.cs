/*
 * Point plot markers: circle or casing shoe; Circle is the default.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs
{
    public enum PointPlotSymbol 
    {
        Circle,
        CasingShoe
    }
}
