using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models.NOD.Wells;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Dorvorio.Pres.MapObjects.WellboreData
{
    /// <summary>
    /// Porosity and permeability samples of a wellbore (helium porosity, summation porosity, best
    /// horizontal permeability; see PorPermLibrary), one row per sampled depth.
    /// </summary>
    public class PorPerm : IWellMetadataObject, IPlottableMetaData
    {
        private readonly Dictionary<string, double[]> _values = new Dictionary<string, double[]>();

        public PlotItemType Type => PlotItemType.PorPerm;
        public string Source { get; private set; }
        public double[] DepthValues { get; private set; } = Array.Empty<double>();
        public int RowCount => DepthValues.Length;
        public bool HasData => RowCount > 0;
        public FloatRange DepthRange => HasData
            ? new FloatRange((float)DepthValues.First(), (float)DepthValues.Last())
            : new FloatRange(0f, 0f);

        /// <summary>
        /// Reads the rows (a bare array or an object holding one); the depth is the first column
        /// whose name holds "depth", the values are the columns named by an element's symbol or
        /// name. Missing values become NaN.
        /// </summary>
        public bool SetData(WellMetadata source)
        {
            Source = source.Source;
            try
            {
                JObject[] rows = WelltopBase.ParseRows<JObject>(source.Values, "PorPerm");
                var depths = new List<double>();
                var columns = PorPermLibrary.All.ToDictionary(e => e.Symbol, e => new List<double>());
                foreach (JObject row in rows)
                {
                    JProperty depth = row.Properties().FirstOrDefault(p => p.Name.IndexOf("depth", StringComparison.OrdinalIgnoreCase) >= 0);
                    if (depth == null || !TryRead(depth.Value, out double depthValue))
                    {
                        continue;
                    }
                    depths.Add(depthValue);
                    foreach (PorPermElement element in PorPermLibrary.All)
                    {
                        JProperty column = row.Properties().FirstOrDefault(p =>
                            p.Name.Equals(element.Symbol, StringComparison.OrdinalIgnoreCase)
                            || p.Name.Equals(element.Name, StringComparison.OrdinalIgnoreCase));
                        columns[element.Symbol].Add(column != null && TryRead(column.Value, out double v) ? v : double.NaN);
                    }
                }
                DepthValues = depths.ToArray();
                _values.Clear();
                foreach (var column in columns)
                {
                    _values[column.Key] = column.Value.ToArray();
                }
                return HasData;
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed parsing PorPerm.\n{e}");
                return false;
            }
        }

        private static bool TryRead(JToken token, out double value)
        {
            value = double.NaN;
            if (token == null || token.Type == JTokenType.Null)
            {
                return false;
            }
            return double.TryParse(token.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// The values of the item's column, one per row (NaN where missing); all NaN for an item
        /// this data does not hold.
        /// </summary>
        public double[] GetValues(IPlotItem item)
        {
            if (item != null && _values.TryGetValue(item.Symbol, out double[] values))
            {
                return values;
            }
            return Enumerable.Repeat(double.NaN, RowCount).ToArray();
        }

        public bool IsNull(double value) => double.IsNaN(value);

        /// <summary>Permeability is in millidarcy, porosity in percent.</summary>
        public UnitType Unit(PlotSource source, IPlotItem item)
        {
            return item != null && item.Symbol == PorPermLibrary.BestHorizontalPermeability.Symbol ? UnitType.Md : UnitType.Percentage;
        }

        public string OverrideName(PlotSource source, IPlotItem item) => item?.Name;
    }
}
