using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.PeriodicTableUtils
{
    /// <summary>
    /// A chemical plot item of the cuttings logs: a trace element, a major element (oxide) or a
    /// ratio of two of them.
    /// </summary>
    public interface IElement : IPlotItem
    {
    }
}
