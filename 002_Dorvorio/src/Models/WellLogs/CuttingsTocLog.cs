/*
 * Reads a cuttings total-organic-carbon table into a log with one TOC percentage per depth sample.
 * Parse takes the wellbore name from the metadata before the first "Depth". It then rewrites the
 * text so GenericLog.Parse sees a plain header row, and passes the parsed columns to the
 * constructor. For plotting, the log offers a single Percentage series in one "All" group.
 */
using System.Collections.Generic;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Elements;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;

namespace Dorvorio.Models.WellLogs
{
    public class CuttingsTocLog : AbstractLog, IPlotDataLog
    {
        private const string DepthKey = "Depth";
        private const string _tocKey = "TOC";
        private const string _verifiedKey = "Verified";
        private const string _verifiedTrueValue = _tocKey;
        public override Pres.MonoBehaviours.UI.Views.WellpathView.Plotting.UnitType Unit(PlotSource source, Pres.MonoBehaviours.UI.Views.WellpathView.Plotting.IPlotItem item)
        {
            return Pres.MonoBehaviours.UI.Views.WellpathView.Plotting.UnitType.Percentage;
        }
        public override LogType Type { get; } = LogType.Toc;
        public readonly double[] OrganicData = new double[0];
        public CuttingsTocLog() : base(string.Empty, "Empty Cuttings log", null,
            new Dictionary<string, string>(),
            new Dictionary<string, double[]>(),
            new Dictionary<string, string[]>(), DepthKey, Core.Utils.UnitSystem.Missing)
        {
        }

        public CuttingsTocLog(string fileName, string wellboreName, double[] nullValues, Dictionary<string, string> units,
            Dictionary<string, double[]> values, Dictionary<string, string[]> valuesString,
            Core.Utils.UnitSystem depthUnitSystem) : base(fileName, wellboreName, nullValues, units, values, valuesString,
            DepthKey, depthUnitSystem)
        {
            // The TOC column is required. Each value goes through the base's CheckForNullValue, so
            // OrganicData has the same length as the column.
            var tocData = values[_tocKey];
            OrganicData = new double[tocData.Length];
            for (var i = 0; i < tocData.Length; i++)
            {
                OrganicData[i] = CheckForNullValue(tocData[i]);
            }
        }

        public static CuttingsTocLog Parse(string fileName, string logRaw)
        {
            // The split on "Depth" is ordinal and case-sensitive. The text before the first match
            // is cut at commas, and its first field holds the wellbore label.
            var metadataFields = logRaw.Split(new[] { DepthKey }, System.StringSplitOptions.None)[0].Split(',');
            var meterIdx = logRaw.IndexOf("meter", System.StringComparison.OrdinalIgnoreCase);

            // The name is the second colon-separated piece, trimmed, so "Wellbore: A-1" gives
            // "A-1". A field without a colon makes index 1 throw.
            var wellboreName = metadataFields[0].Split(':')[1].Trim();
            const string dataHeader = "Depth,TOC,Verified,,";
            const string metadataHeader = "meter,wt %,,,";
            // From the first "meter" (matched case-insensitively), this skips the 13 characters of
            // metadataHeader and prepends dataHeader. That swaps the units row for the column
            // names Depth, TOC and Verified.
            var data = dataHeader + logRaw.Substring(meterIdx + metadataHeader.Length);

            var log = GenericLog.Parse(fileName, data);
            return new CuttingsTocLog(fileName, wellboreName, log.NullValues, log.Units,
                log.Values, log.ValuesString, log.DepthUnitSystem);
        }

        public Dictionary<string, IEnumerable<IPlotItem>> GetAvailableData(PlotItemType plotItemType)
        {
            // The requested item type is ignored, and every call returns a new single-group
            // dictionary.
            return new Dictionary<string, IEnumerable<IPlotItem>>
            {
                {"All", new[] {OrganicContent.Nuts}}
            };
        }

        public static PlotInputType[] TocInputTypes { get; } = {PlotInputType.SingleValue};
        /// <summary>
        /// Returns the shared static array, so changing its elements affects every TOC log.
        /// </summary>
        public PlotInputType[] InputTypes => TocInputTypes;
    }
}
