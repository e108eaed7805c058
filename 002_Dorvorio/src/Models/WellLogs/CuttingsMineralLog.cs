/*
 * Base for cuttings logs whose columns hold mineral amounts: each subclass supplies a map from
 * mineral name to column key, and this class turns that map into plot items and data arrays.
 * GetAvailableData offers either the minerals that can be resolved or every lithotype, each under
 * a single "All" group. GetMineralData reads a mineral's column directly. For a mineral group
 * without its own column, it sums the children's columns row by row, recursing through nested
 * groups. Null markers from every constructed log collect in one static list shared by all
 * instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Mineralogy;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using UnityEngine;

namespace Dorvorio.Models.WellLogs
{
    public abstract class CuttingsMineralLog : AbstractLog, IPlotDataLog
    {
        #region Overrides

        public Dictionary<string, IEnumerable<IPlotItem>> GetAvailableData(PlotItemType plotItemType)
        {
            switch (plotItemType)
            {
                case PlotItemType.Mineral:
                    return AvailableMinerals;
                case PlotItemType.Lithotype:
                    return new Dictionary<string, IEnumerable<IPlotItem>>
                    {
                        {"All", Lithotypes.All}
                    };
                default:
                    throw new ArgumentOutOfRangeException(nameof(plotItemType), plotItemType, null);
            }
        }

        protected CuttingsMineralLog(string fileName, string wellboreName, double[] nullValues,
            Dictionary<string, string> units, Dictionary<string, double[]> values,
            Dictionary<string, string[]> valuesString, string depthKey, UnitSystem depthUnitSystem)
            : base(fileName, wellboreName, nullValues, units, values, valuesString, depthKey, depthUnitSystem)
        {
            // Each marker is added only once, but the list is static, so it keeps growing with
            // markers from every log built during the run.
            if (nullValues != null)
            {
                foreach (var nullValue in nullValues)
                {
                    if (!GenericNullValues.Contains(nullValue))
                    {
                        GenericNullValues.Add(nullValue);
                    }
                }
            }
        }

        #endregion

        public string[] MineralsInLog => MineralToLogKey.Keys.ToArray();

        public virtual Dictionary<string, IEnumerable<IPlotItem>> AvailableMinerals => new Dictionary<string, IEnumerable<IPlotItem>>
        {
            {
                "All",
                GetAvailableMinerals()
            }
        };

        /// <summary>
        /// Lazy iterator: a column key that cannot be turned back into a known mineral is logged
        /// and skipped, not thrown.
        /// </summary>
        protected IEnumerable<Mineral> GetAvailableMinerals()
        {
            foreach (var logKey in MineralToLogKey.Values)
            {
                if (TryGetMineral(logKey, HasGroups, out var mineral))
                {
                    yield return mineral;
                }
                else
                {
                    Debug.LogError(this.FileName + ": Can't find mineral by key: " + logKey);
                }
            }
        }

        private bool TryGetMineral(string mineralLogKey, bool asGroup, out Mineral mineral)
        {
            // Reverse lookup from column key to mineral name, taking the first pair whose value
            // matches.
            var mineralName =
                MineralToLogKey.FirstOrDefault(p => p.Value == mineralLogKey)
                .Key ?? string.Empty;

            return Mineralogy.TryParseByName(mineralName, asGroup, out mineral);
        }

        protected abstract bool HasGroups { get; }

        public abstract PlotInputType[] InputTypes { get; }
        protected abstract Dictionary<string, string> MineralToLogKey { get; }

        public virtual bool TryGetValues(Mineral mineral, out double[] values)
        {
            // GetMineralData throws for an unknown mineral that is not a group, so that case comes
            // out here as an exception rather than as false.
            values = GetMineralData(mineral);
            return values != null;
        }

        public virtual double[] GetMineralData(Mineral mineral)
        {
            if (MineralToLogKey.TryGetValue(mineral.Name, out var logKey))
            {
                return Values[logKey];
            }

            if (mineral is MineralGroup mineralGroup)
            {
                // Example: children with rows [10, 20] and [5, 1] give [15, 21]; each child array
                // must have at least RowCount entries.
                var dataAggrgated = new double[this.RowCount];

                var minerals = new double[mineralGroup.Children.Length][];

                for (int i = 0; i < minerals.Length; i++)
                {
                    // A child may itself be a group; the recursion resolves it the same way.
                    minerals[i] = GetMineralData(mineralGroup.Children[i]);
                }

                for (int i = 0; i < RowCount; i++)
                {
                    foreach (double[] values in minerals)
                    {
                        dataAggrgated[i] += values[i];
                    }
                }

                return dataAggrgated;
            }

            throw new KeyNotFoundException(this.FileName + ": Can't find mineral: " + mineral.Name);
        }

        public virtual double[] GetMineralData(string mineralName)
        {
            try
            {
                return Values[MineralToLogKey[mineralName]];
            }
            catch (Exception e)
            {
                // Logs the file and mineral name, then rethrows the original exception with its
                // stack trace intact.
                Debug.LogError($"{this.FileName}: Can't find mineral: {mineralName}\n{e}");
                throw;
            }
        }

        public static List<double> GenericNullValues = new List<double>();
    }
}
