/*
 * Presents a main QEMSCAN log and a raw QEMSCAN log as one mineral log. Depths and base values
 * come from the main log, and each mineral request goes to whichever of the two logs holds it. The
 * minerals offered for selection are built into a static dictionary of named groups. The sources
 * are the fixed grouped list, the raw log's mineral list and the regroup table in
 * QemscanResources. The "_main" helpers convert between names with and without that suffix, so
 * regroup entries can be matched against the raw log's name mapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Mineralogy;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.Utils;
using Sirenix.Utilities;
using UnityEngine;

namespace Dorvorio.Models.WellLogs {
    public class CuttingsQemscanLogSet : CuttingsMineralLog {
        public const string StandardName = "QEMSCAN combined";
        public readonly CuttingsQemscanLogMain LogMain;
        public readonly CuttingsQemscanRawLog LogRaw;
        public override LogType Type => LogType.QemScan;
        /// <summary>
        /// The depth axis is LogMain's alone; LogRaw's depths are not consulted here.
        /// </summary>
        public override double[] DepthValues => LogMain.DepthValues;
        public override FloatRange DepthRange => LogMain.DepthRange;
        public override UnitType Unit(PlotSource source, IPlotItem item) => UnitType.Percentage;
        protected override bool HasGroups => true;

        public override PlotInputType[] InputTypes { get; } = { PlotInputType.Selection };

        private const string _mainPrefix = "_main";
        /// <summary>
        /// The base log gets LogMain's null values, units and values, with an empty depth key, so
        /// the set's own base data is the main log's data under StandardName.
        /// </summary>
        public CuttingsQemscanLogSet(CuttingsQemscanLogMain logMain, CuttingsQemscanRawLog logRaw) : base(StandardName, logMain.WellboreName, logMain.NullValues, logMain.Units, logMain.Values, null, string.Empty, logMain.DepthUnitSystem) {
            LogMain = logMain;
            LogRaw = logRaw;
        }
        
        /// <summary>
        /// A mineral whose name LogMain lists goes to LogMain; any other mineral falls through to
        /// LogRaw, including one that neither log lists.
        /// </summary>
        private CuttingsMineralLog GetLog(Mineral mineral) {
            bool HasMineral(CuttingsMineralLog log) => log.MineralsInLog.Contains(mineral.Name);
            return HasMineral(LogMain) ? (CuttingsMineralLog)LogMain :  LogRaw;
        }
        
        public override bool TryGetValues(Mineral mineral, out double[] values)
            => GetLog(mineral).TryGetValues(mineral, out values);


        /// <summary>
        /// Static, so every instance shares one group dictionary.
        /// </summary>
        private static readonly Dictionary<string, IEnumerable<IPlotItem>> _groupsCache = new Dictionary<string, IEnumerable<IPlotItem>>();
        public override Dictionary<string, IEnumerable<IPlotItem>> AvailableMinerals => GetGroups();

        private static Dictionary<string, IEnumerable<IPlotItem>> GetGroups() {
            // Without QemscanResources data, only the Grouped and Ungrouped entries exist (a count
            // of 2), so the cache is rebuilt on every call until the ten regrouped entries bring
            // it to 12.
            if (_groupsCache.Count > 2) {
                return _groupsCache;
            }
            
            // Clearing first is required because Dictionary.Add throws on keys left over from a
            // previous build.
            _groupsCache.Clear();
            const string groupedName = "Grouped"; 
            _groupsCache.Add(groupedName, GroupedAvailableMinerals());
            const string ungroupedName = "Ungrouped"; 
            _groupsCache.Add(ungroupedName, CuttingsQemscanRawLog.AvailableMinerals);
            const string heavyMinerals = "Heavy minerals"; 
            const string oreMinerals = "Ore minerals"; 
            const string otherMinerals = "Other minerals"; 

            if (QemscanResources.HasData) {
                string[] groups = {
                    "Quartz", "Silica", "Feldspars", "Micas",
                    "Clays", "Carbonates", "Evaporites", heavyMinerals, oreMinerals, otherMinerals
                };

                foreach (string group in groups) {
                    // ToArray runs the iterator now, so lookups and any error log happen once
                    // while the cache is built, not on each enumeration.
                    _groupsCache.Add(group, GetGroup().ToArray());
                    continue;

                    IEnumerable<Mineral> GetGroup() {
                        // Heavy minerals come from the standards list rather than from the regroup
                        // table.
                        if (group == heavyMinerals) {
                            foreach (Mineral heavyMineral in Mineralogy.QemscanStandards.HeavyMinerals) {
                                yield return heavyMineral;
                            }

                            yield break;
                        }

                        foreach (MineralQemscanInfo data in QemscanResources.QemscanMineralData) {
                            if (data.ReGroup != group) continue;
                            // Reverse lookup in LogMapping from column name to display name, first
                            // with the suffix stripped and then as given. A miss returns a default
                            // pair whose Key is null, which triggers the fallback. For example,
                            // "Biotite_main" is stripped to "Biotite", which matches no value, so
                            // the second lookup matches "Biotite_main" and returns "Biotite".
                            string standardName = CuttingsQemscanRawLog.LogMapping
                                                      .FirstOrDefault(p => p.Value == TryRemoveMainPrefix(data.MineralName)).Key
                                                  ?? CuttingsQemscanRawLog.LogMapping
                                                      .FirstOrDefault(p => p.Value == data.MineralName).Key;
                            if (standardName.IsNullOrWhitespace()) {
                                Debug.LogError("Can't find reference for mineral: " + data.MineralName);
                            }

                            Mineralogy.TryParseByName(standardName, out Mineral mineral);
                            yield return mineral;
                        }
                    }
                }
            }

            return _groupsCache;
        }

        /// <summary>
        /// Appends "_main" unless it is already there, so repeat calls are harmless: "Illite" and
        /// "Illite_main" both give "Illite_main".
        /// </summary>
        public static string TryAddMainPrefix(string name) {
            return name.EndsWith(_mainPrefix) ? name : name + _mainPrefix;
        }

        /// <summary>
        /// Drops the last underscore-separated part when the name ends in "_main", so
        /// "Rutile_Anatase_main" gives "Rutile_Anatase"; other names come back unchanged.
        /// </summary>
        public static string TryRemoveMainPrefix(string name) {
            if (!name.EndsWith(_mainPrefix)) return name;
            string[] parts = name.Split('_');
            return string.Join("_", parts.Take(parts.Length - 1));
        }

        /// <summary>
        /// Builds a new array on each call, so callers can change it without touching the cache.
        /// </summary>
        public static Mineral[] GroupedAvailableMinerals() => new[] {
            Mineralogy.Quartz,
            Mineralogy.KFeldsparGroup, Mineralogy.Albite, Mineralogy.Oligoclase, Mineralogy.AndesineAnorthiteGroup,
            Mineralogy.BiotiteGroup, Mineralogy.MuscoviteGroup,
            Mineralogy.Glauconite, Mineralogy.IlliteGroup,
            Mineralogy.ChloriteGroup, Mineralogy.Kaolinite, Mineralogy.SmectiteGroup, Mineralogy.OtherClays,
            Mineralogy.QuartzClayMix,
            Mineralogy.Zircon, Mineralogy.RutileAnatase, Mineralogy.Apatite,
            Mineralogy.Calcite, Mineralogy.Dolomite, Mineralogy.FeDolomite, Mineralogy.AnkeriteGroup, Mineralogy.Marl,
            Mineralogy.SideriteGroup,
            Mineralogy.FeOxidesGroup,
            Mineralogy.Pyrite, 
            Mineralogy.BariteGroup, Mineralogy.Anhydrite, Mineralogy.HaliteGroup,
            Mineralogy.OtherPhasesGroup,
            Mineralogy.UnclassifiedGroup
        };
        protected override Dictionary<string, string> MineralToLogKey { get; }

        /// <summary>
        /// Groups and top-level minerals are read from LogMain and child minerals from LogRaw. This
        /// split differs from GetLog, which goes by the names LogMain lists.
        /// </summary>
        public override double[] GetMineralData(Mineral mineral) {
            if (mineral.IsGroup || mineral.Parent == null) {
                return LogMain.GetMineralData(mineral);
            }
            return LogRaw.GetMineralData(mineral);
        }

        public override double[] GetMineralData(string mineralName) {
            // Searches only the first group in the dictionary's enumeration, matching each entry
            // and one level of MineralGroup children by name.
            foreach (Mineral mineral in AvailableMinerals.Values.First()) {
                if (mineral.Name == mineralName) {
                    return GetMineralData(mineral);
                }

                if (mineral is MineralGroup group) {
                    foreach (Mineral child in group.Children) {
                        if (child.Name == mineralName) {
                            return GetMineralData(child);
                        }
                    }
                }
            }

            throw new InstanceNotFoundException("Can't find mineral: " + mineralName);
        }

        /// <summary>
        /// Picks the log the same way value lookups do, so a mineral's label comes from the log
        /// that supplies its data.
        /// </summary>
        public override string OverrideName(PlotSource source, IPlotItem item) {
            return GetLog(item as Mineral).OverrideName(source, item);
        }
    }
}
