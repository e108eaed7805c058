using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.Utils;

namespace Dorvorio.Models.WellLogs
{
    /// <summary>
    /// Base of every well log: the parsed curves (numeric and textual) keyed by name, their units
    /// and null markers, and the depth curve picked out by its key.
    /// </summary>
    public abstract class AbstractLog : ILog, IPlottableMetaData
    {
        private static readonly string[] _depthKeyNames = { "DEPT", "DEPTH", "MD" };

        public abstract LogType Type { get; }
        public string FileName { get; set; }
        public string WellboreName { get; }
        public UnitSystem DepthUnitSystem { get; }
        public double[] NullValues { get; }
        public Dictionary<string, string> Units { get; }
        public virtual Dictionary<string, double[]> Values { get; }
        public Dictionary<string, string[]> ValuesString { get; }

        public virtual double[] DepthValues { get; }

        public virtual FloatRange DepthRange =>
            DepthValues == null || DepthValues.Length == 0
                ? FloatRange.Zero
                : new FloatRange((float)DepthValues[0], (float)DepthValues[DepthValues.Length - 1]);

        public int RowCount => DepthValues?.Length ?? 0;

        public bool HasData => RowCount > 0;

        /// <summary>
        /// An empty log with no file, curves or depth unit.
        /// </summary>
        protected AbstractLog() : this(string.Empty, string.Empty, null, null, null, null, string.Empty, UnitSystem.Missing)
        {
        }

        /// <summary>
        /// A log of the given curves. The depth curve is depthKey when Values holds it, otherwise
        /// the first curve named DEPT, DEPTH or MD (case ignored), otherwise the first curve. Null
        /// arguments give empty tables.
        /// </summary>
        protected AbstractLog(string fileName, string wellboreName, double[] nullValues,
            Dictionary<string, string> units, Dictionary<string, double[]> values,
            Dictionary<string, string[]> valuesString, string depthKey, UnitSystem depthUnitSystem)
        {
            FileName = fileName ?? string.Empty;
            WellboreName = wellboreName ?? string.Empty;
            NullValues = nullValues ?? new double[0];
            Units = units ?? new Dictionary<string, string>();
            Values = values ?? new Dictionary<string, double[]>();
            ValuesString = valuesString ?? new Dictionary<string, string[]>();
            DepthUnitSystem = depthUnitSystem;

            var curves = values ?? new Dictionary<string, double[]>();
            string depthCurve = FindDepthKey(curves, depthKey);
            DepthValues = depthCurve.Length > 0 ? curves[depthCurve] : new double[0];
        }

        public abstract UnitType Unit(PlotSource source, IPlotItem item);

        public virtual string OverrideName(PlotSource source, IPlotItem item)
        {
            return item.Name;
        }

        /// <summary>
        /// True for NaN, the standard null and the log's own null markers.
        /// </summary>
        public bool IsNull(double value)
        {
            return double.IsNaN(value) || LogExtensions.IsNull(value) || NullValues.Contains(value);
        }

        /// <summary>
        /// Replaces the log's own null markers by the standard null, so every log marks missing
        /// samples the same way; other values pass unchanged.
        /// </summary>
        protected double CheckForNullValue(double value)
        {
            return NullValues.Contains(value) ? LogExtensions.StandardNullValue : value;
        }

        private static string FindDepthKey(Dictionary<string, double[]> values, string depthKey)
        {
            if (!string.IsNullOrEmpty(depthKey) && values.ContainsKey(depthKey))
            {
                return depthKey;
            }
            foreach (var key in values.Keys)
            {
                if (_depthKeyNames.Any(n => string.Equals(n, key.Trim(), StringComparison.OrdinalIgnoreCase)))
                {
                    return key;
                }
            }
            return values.Keys.FirstOrDefault() ?? string.Empty;
        }
    }
}
