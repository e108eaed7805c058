/*
 * One plottable item with a symbol, name, colour and its PlotItemType.
 */
using Dorvorio.Models.WellLogs;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting
{
    public interface IPlotItem
    {
        string Symbol { get; }
        string Name { get; }
        Color Color { get; }
        PlotItemType ItemType { get; }
    }
}
