/*
 * Turns a cuttings colour table into a log whose Colors array holds one Unity color per depth
 * sample. Parse hands the raw text to GenericLog.Parse and feeds the resulting columns to the main
 * constructor with an empty wellbore name, and that constructor converts the R, G and B columns
 * into colours. The parameterless constructor builds an empty placeholder with no columns.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Dorvorio.Models.WellLogs
{
    public class CuttingsRgbLog : AbstractLog
    {
        public const string StandardName = "CuttingsRGB.csv";
        public readonly Color[] Colors;
        private const string DepthKey = "TrueDepth (m)";


        public CuttingsRgbLog() : base(string.Empty, "Empty Cuttings log", null,
            new Dictionary<string, string>(),
            new Dictionary<string, double[]>(),
            new Dictionary<string, string[]>(), DepthKey, Core.Utils.UnitSystem.Missing)
        {
        }

        public CuttingsRgbLog(string fileName, string wellboreName, double[] nullValues, Dictionary<string, string> units,
            Dictionary<string, double[]> values, Dictionary<string, string[]> valuesString,
            Core.Utils.UnitSystem depthUnitSystem) : base(fileName, wellboreName, nullValues, units, values, valuesString,
            DepthKey, depthUnitSystem)
        {
            // The sample count comes from the depth column, so the R, G and B columns must each be
            // at least this long. A missing key throws from the dictionary indexer.
            var n = values[DepthKey].Length;
            Colors = new Color[n];
            var r = values["R"];
            var g = values["G"];
            var b = values["B"];
            for (var i = 0; i < n; i++)
            {
                // Channel values are truncated to int before conversion, so 127.9 becomes 127.
                Colors[i] = Pres.Utils.ColorTools.ToUnityColor((int)r[i], (int)g[i], (int)b[i]);
            }
        }

        public static CuttingsRgbLog Parse(string fileName, string logRaw)
        {
            var data = GenericLog.Parse(fileName, logRaw);
            return new CuttingsRgbLog(fileName, string.Empty, data.NullValues, data.Units,
                data.Values, data.ValuesString, data.DepthUnitSystem);
        }

        public override LogType Type => LogType.Rgb;

        public override Pres.MonoBehaviours.UI.Views.WellpathView.Plotting.UnitType Unit(PlotSource source, Pres.MonoBehaviours.UI.Views.WellpathView.Plotting.IPlotItem item)
        {
            return Pres.MonoBehaviours.UI.Views.WellpathView.Plotting.UnitType.None;
        }
    }
}
