using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.PeriodicTableUtils
{
    /// <summary>
    /// A chemical element, major element (oxide) or element ratio that can be plotted: its symbol,
    /// name, colour and plot item type.
    /// </summary>
    public interface IElement : IPlotItem
    {
    }
}
