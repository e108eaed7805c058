/*
 * Holds per-depth QEMSCAN mineral percentages read from a text log, together with static tables
 * that tie display mineral names to the log's column keys. Parse reads a generic log, picks the
 * depth column by file name, and cuts every column where depths first go backwards, keeping only
 * the first run of rising depths. LogMapping serves as this log's mineral-to-column map and as the
 * reverse-lookup table the combined set uses when it builds mineral groups. OverrideName uses the
 * same map to label plotted minerals with their column keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Mineralogy;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.Utils;
using UnityEngine;

namespace Dorvorio.Models.WellLogs {
    public class CuttingsQemscanRawLog : CuttingsMineralLog {
        public override UnitType Unit(PlotSource source, IPlotItem item) => UnitType.Percentage;
        /// <summary>
        /// One shared instance, built once through the private constructor, with empty units and
        /// values and UnitSystem.Missing depth units.
        /// </summary>
        public static CuttingsQemscanRawLog NoneExisting = new CuttingsQemscanRawLog();

        public override PlotInputType[] InputTypes => QemscanRawInputTypes;
        /// <summary>
        /// Keys are display mineral names and values are the log's column keys. Entries ending in
        /// "_main" are the ones the combined set's suffix helpers strip, so "K-Feldspar" maps to
        /// "KFeldspar_main".
        /// </summary>
        public static Dictionary<string, string> LogMapping { get; } = new Dictionary<string, string>() 
        { 
{ "Quartz","Quartz" }, 
{ "Anorthoclase","Anorthoclase" }, 
{ "K-Feldspar","KFeldspar_main" }, 
{ "Albite","Albite" }, 
{ "Oligoclase","Oligoclase" }, 
{ "Andesine","Andesine" }, 
{ "Labradorite","Labradorite" }, 
{ "Bytownite","Bytownite" }, 
{ "Anorthite","Anorthite" }, 
{ "Phlogopite","Phlogopite" }, 
{ "Biotite","Biotite_main" }, 
{ "Annite","Annite" }, 
{ "Muscovite","Muscovite_main" }, 
{ "Fe-Muscovite","FeMuscovite" }, 
{ "Paragonite","Paragonite" }, 
{ "Glauconite","Glauconite" }, 
{ "Muscovite Illite","MuscoviteIllite" }, 
{ "Illite","Illite_main" }, 
{ "Clinochlore","Clinochlore" }, 
{ "Chlorite","Chlorite_main" }, 
{ "Chamosite","Chamosite" }, 
{ "Berthierine","Berthierine" }, 
{ "Kaolinite","Kaolinite" }, 
{ "Illite Smectite","IlliteSmectite" }, 
{ "Montmorillonite","Montmorillonite" }, 
{ "Nontronite","Nontronite" }, 
{ "Saponite","Saponite" }, 
{ "Beidellite","Beidellite" }, 
{ "Stevensite","Stevensite" }, 
{ "Vermiculite","Vermiculite" }, 
{ "Palygorskite","Palygorskite" }, 
{ "Sepiolite","Sepiolite" }, 
{ "Other Clays","OtherClaysBLS" }, 
{ "Quartz-Clay mix","QuartzClayMix" }, 
{ "Zircon","Zircon" }, 
{ "Rutile-Anatase","Rutile_Anatase" }, 
{ "Apatite","Apatite" }, 
{ "Calcite","Calcite" }, 
{ "Dolomite","Dolomite" }, 
{ "Fe-Dolomite","FeDolomite" }, 
{ "Ankerite","Ankerite_main" }, 
{ "Kutnohorite","Kutnohorite" }, 
{ "Marl","Marl" }, 
{ "Siderite","Siderite_main" }, 
{ "Siderite Magnesite","SideriteMagnesite" }, 
{ "Magnesite","Magnesite" }, 
{ "Rhodochrosite","Rhodochrosite" }, 
{ "Fe-Oxides","FeOxides_main" }, 
{ "Fe-Ti-Oxides","FeTiOxides" }, 
{ "Ilmenite","Ilmenite" }, 
{ "Ulvospinel","Ulvospinel" }, 
{ "Goethite","Goethite" }, 
{ "Pyrite","Pyrite" }, 
{ "Barite","Barite_main" }, 
{ "Barite Celestine","BariteCelestine" }, 
{ "Celestine","Celestine" }, 
{ "Anhydrite","Anhydrite" }, 
{ "Halite","Halite_main" }, 
{ "Sylvite","Sylvite" }, 
{ "Dravite","Dravite" }, 
{ "Dravite Schorl","DraviteSchorl" }, 
{ "Schorl","Schorl" }, 
{ "Elbaite","Elbaite" }, 
{ "Almandine","Almandine" }, 
{ "Spessartine","Spessartine" }, 
{ "Pyrope","Pyrope" }, 
{ "Grossular","Grossular" }, 
{ "Andradite","Andradite" }, 
{ "Uvarovite","Uvarovite" }, 
{ "Epidote","Epidote_main" }, 
{ "Zoisite","Zoisite" }, 
{ "Piemontite","Piemontite" }, 
{ "Allanite","Allanite" }, 
{ "Titanite","Titanite" }, 
{ "Kyanite-Sillimanite-Andalusite","Kyanite_Sillimanite_Andalusite" }, 
{ "Staurolite","Staurolite" }, 
{ "Topaz","Topaz" }, 
{ "Augite","Augite" }, 
{ "Diopside","Diopside" }, 
{ "Diopside Hedenbergite","DiopsideHedenbergite" }, 
{ "Hedenbergite","Hedenbergite" }, 
{ "Aegirine","Aegirine" }, 
{ "Hornblende","Hornblende" }, 
{ "Tremolite","Tremolite" }, 
{ "Actinolite","Actinolite" }, 
{ "Anthophyllite","Anthophyllite" }, 
{ "Glaucophane","Glaucophane" }, 
{ "Riebeckite","Riebeckite" }, 
{ "Pargasite","Pargasite" }, 
{ "Enstatite","Enstatite" }, 
{ "Orthopyroxene","Orthopyroxene" }, 
{ "Ferrosillite","Ferrosillite" }, 
{ "Talc","Talc" }, 
{ "Antigorite","Antigorite" }, 
{ "Lizardite-Chrysotile","Lizardite_Chrysotile" }, 
{ "Forsterite","Forsterite" }, 
{ "Olivine","Olivine" }, 
{ "Fayalite","Fayalite" }, 
{ "Cordierite","Cordierite" }, 
{ "Chloritoid","Chloritoid" }, 
{ "Thorite","Thorite" }, 
{ "Zeolites","Zeolites" }, 
{ "Magnesiochromite","Magnesiochromite" }, 
{ "Chromite","Chromite" }, 
{ "Chromite Spinel","ChromiteSpinel" }, 
{ "Spinel","Spinel" }, 
{ "Hercynite","Hercynite" }, 
{ "Gahnite","Gahnite" }, 
{ "Cassiterite","Cassiterite" }, 
{ "Corundum","Corundum" }, 
{ "Baddeleyite","Baddeleyite" }, 
{ "Perovskite","Perovskite" }, 
{ "Hollandite Coronadite","HollanditeCoronadite" }, 
{ "Monazite","Monazite" }, 
{ "Xenotime","Xenotime" }, 
{ "Florencite","Florencite" }, 
{ "Chalcopyrite","Chalcopyrite" }, 
{ "Cu-Sulphides","CuSulphides" }, 
{ "Sphalerite","Sphalerite" }, 
{ "Galena","Galena" }, 
{ "Pentlandite","Pentlandite" }, 
{ "Gibbsite","Gibbsite" }, 
{ "Fluorite","Fluorite" }, 
{ "Scheelite","Scheelite" }, 
{ "Jarosite","Jarosite" }, 
{ "Halotrichite","Halotrichite" }, 
{ "Schwertmannite","Schwertmannite" }, 
{ "Aluminium","Aluminium" }, 
{ "Copper","Copper" }, 
{ "Steel","Steel" }, 
{ "Other Phases BLS","OtherPhasesBLS" }, 
{ "Low Confidence","LowConfidence" }, 
{ "Unclassified","Unclassified_main" }
        };


        /// <summary>
        /// Plot item for the gamma curve. Equality and hashing go by Symbol alone, and Symbol is
        /// fixed at "Gr", so any two Gamma instances compare equal. Standard builds a new instance
        /// on each access, and equality treats each one as the same item.
        /// </summary>
        public class Gamma : IPlotItem, IEquatable<Gamma> {
            public string Symbol { get; } = "Gr";
            public string Name { get; } = "Gamma";
            public Color Color { get; } = new Color(0.52f, 0.18f, 0.65f);
            public PlotItemType ItemType { get; } = PlotItemType.Gamma;
            internal Gamma() { }
            public static IPlotItem Standard => new Gamma();

            public bool Equals(Gamma other) {
                if (other is null) return false;
                if (ReferenceEquals(this, other)) return true;

                return Symbol == other.Symbol;
            }

            public override bool Equals(object obj) {
                if (obj is null) return false;
                if (ReferenceEquals(this, obj)) return true;
                // The exact type check means an instance of a derived type never equals a Gamma
                // here.
                if (obj.GetType() != GetType()) return false;
                return Equals((Gamma)obj);
            }

            public override int GetHashCode() {
                // Hashes Symbol alone, which keeps the hash consistent with Equals(Gamma).
                return Symbol?.GetHashCode() ?? 0;
            }
        }

        /// <summary>
        /// Builds a new array on each access; the combined set offers it as its Ungrouped choice.
        /// </summary>
        public static Mineral[] AvailableMinerals => new[] {
Mineralogy.Quartz,
Mineralogy.Anorthoclase,
Mineralogy.KFeldspar,
Mineralogy.Albite,
Mineralogy.Oligoclase,
Mineralogy.Andesine,
Mineralogy.Labradorite,
Mineralogy.Bytownite,
Mineralogy.Anorthite,
Mineralogy.Phlogopite,
Mineralogy.Biotite,
Mineralogy.Annite,
Mineralogy.Muscovite,
Mineralogy.FeMuscovite,
Mineralogy.Paragonite,
Mineralogy.Glauconite,
Mineralogy.MuscoviteIllite,
Mineralogy.Illite,
Mineralogy.Clinochlore,
Mineralogy.Chlorite,
Mineralogy.Chamosite,
Mineralogy.Berthierine,
Mineralogy.Kaolinite,
Mineralogy.IlliteSmectite,
Mineralogy.Montmorillonite,
Mineralogy.Nontronite,
Mineralogy.Saponite,
Mineralogy.Beidellite,
Mineralogy.Stevensite,
Mineralogy.Vermiculite,
Mineralogy.Palygorskite,
Mineralogy.Sepiolite,
Mineralogy.OtherClays,
Mineralogy.QuartzClayMix,
Mineralogy.Zircon,
Mineralogy.RutileAnatase,
Mineralogy.Apatite,
Mineralogy.Calcite,
Mineralogy.Dolomite,
Mineralogy.FeDolomite,
Mineralogy.Ankerite,
Mineralogy.Kutnohorite,
Mineralogy.Marl,
Mineralogy.Siderite,
Mineralogy.SideriteMagnesite,
Mineralogy.Magnesite,
Mineralogy.Rhodochrosite,
Mineralogy.FeOxides,
Mineralogy.FeTiOxides,
Mineralogy.Ilmenite,
Mineralogy.Ulvospinel,
Mineralogy.Goethite,
Mineralogy.Pyrite,
Mineralogy.Barite,
Mineralogy.BariteCelestine,
Mineralogy.Celestine,
Mineralogy.Anhydrite,
Mineralogy.Halite,
Mineralogy.Sylvite,
Mineralogy.Olivine,
Mineralogy.LowConfidence,
Mineralogy.Unclassified
        };

        /// <summary>
        /// This log's mineral-to-column lookups go through the shared LogMapping table.
        /// </summary>
        protected override Dictionary<string, string> MineralToLogKey => LogMapping;

        public override LogType Type { get; } = LogType.QemScan;
        public static PlotInputType[] QemscanRawInputTypes { get; } = { PlotInputType.Selection };
        protected override bool HasGroups => false;

        private CuttingsQemscanRawLog() : base(String.Empty, "Empty QemScan log", null, new Dictionary<string, string>(), new Dictionary<string, double[]>(), null, string.Empty, UnitSystem.Missing) { }

        public CuttingsQemscanRawLog(string fileName, string wellboreName, double[] nullValues, Dictionary<string, string> units, Dictionary<string, double[]> values, string depthKey, UnitSystem depthUnitSystem) :
            base(fileName, wellboreName, nullValues.GetNullValues(), units, values, null, depthKey, depthUnitSystem) { }

        public static CuttingsQemscanRawLog Parse(string fileName, string logRaw) {
            ILog log = GenericLog.Parse(fileName, logRaw);
            string wellName = log.WellboreName;
            // Files whose name contains "minPred" use DEPT as the depth column; all other files
            // use Depth.
            string depthKey = fileName.Contains("minPred") ? "DEPT" : "Depth";

            // Computed once, before any column is copied, so every column is cut to the same
            // length, maxIndexCap + 1.
            int maxIndexCap = GetIndexCap();
            // Copies the first maxIndexCap + 1 entries, so every column must be at least as long
            // as the kept depth range.
            double[] GetCappedArray(double[] source) {
                double[] result = new double[maxIndexCap + 1];
                for (int i = 0; i <= maxIndexCap; i++) {
                    result[i] = source[i];
                }

                return result;
            }

            // Returns the last index before the depth first drops below the previous sample; equal
            // depths don't count as a drop. For depths 100, 101, 102, 100, 101: at i = 3, 100 <
            // 102, so the cap is 2 and three rows are kept. A column that never decreases keeps
            // every row.
            int GetIndexCap() {
                double[] depths = log.Values[depthKey];

                // Starting at 0 means a negative first depth counts as a drop at i = 0, which
                // gives a cap of -1 and empty columns.
                double nextDepth = 0;
                for (int i = 0; i < depths.Length; i++) {
                    double currentDepth = depths[i];
                    if (currentDepth < nextDepth) {
                        Debug.Log("Found log repetition in qemscan: " + fileName + " for " + wellName + ", applying hotfix");
                        return i - 1;
                    }

                    nextDepth = currentDepth;
                }

                return depths.Length - 1;
            }

            Dictionary<string, double[]> values = new Dictionary<string, double[]>();
            // Every column, the depth column included, is cut with the same cap, so the rows stay
            // aligned.
            foreach (KeyValuePair<string, double[]> pair in log.Values) {
                values.Add(pair.Key, GetCappedArray(pair.Value));
            }

            // The depth key chosen above is passed on so the base log knows which column holds the
            // depths.
            return new CuttingsQemscanRawLog(fileName, wellName, log.NullValues, log.Units, values, depthKey, log.DepthUnitSystem);
        }

        /// <summary>
        /// For mineral plot sources, the label is the log column key from LogMapping, so "Biotite"
        /// becomes "Biotite_main". Other sources and unmapped names keep the item name.
        /// </summary>
        public override string OverrideName(PlotSource source, IPlotItem item) {
            if (source.ItemType == PlotItemType.Mineral && MineralToLogKey.TryGetValue(
                item.Name, out string logName)) {
                return logName;
            }

            return item.Name;
        }
    }
}
