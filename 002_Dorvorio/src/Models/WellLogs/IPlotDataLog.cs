/*
 * Lets a log state which plot inputs it accepts and list its plot items of one type, grouped by
 * string key.
 */
using System.Collections.Generic;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;

namespace Dorvorio.Models.WellLogs
{
    public interface IPlotDataLog
    {
        PlotInputType[] InputTypes { get; }
        Dictionary<string, IEnumerable<IPlotItem>> GetAvailableData(PlotItemType plotItemType);
    }
}
