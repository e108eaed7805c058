/*
 * Plot chart kinds: bar, scatter or pie.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting
{
    public enum PlotType
    {
        Bar,
        Scatter,
        Pie,
    }
}
