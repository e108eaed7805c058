/*
 * Plot item for the RGB cuttings channel; its symbol and name are both "RGB", and Standard builds
 * a new instance on every access.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using UnityEngine;

namespace Dorvorio.Models.WellLogs
{
    public class CuttingsRgb : IPlotItem
    {
        public string Symbol => Name;
        public string Name => "RGB";
        public Color Color { get; }
        public PlotItemType ItemType => PlotItemType.Rgb;

        public static CuttingsRgb Standard => new CuttingsRgb();

        internal CuttingsRgb()
        {
        }
    }
}
