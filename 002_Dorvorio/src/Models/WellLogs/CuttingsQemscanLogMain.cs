/*
 * Splits a QEMSCAN cuttings table into per-lithotype data sets of mineral percentages, mineral
 * grain sizes, gamma ray and cut statistics. In the table, each lithotype occupies its own
 * consecutive block of rows. The constructor counts the Bulk rows to learn the block length and
 * takes depth from the first block. It then walks every row once with a running counter, filling
 * one LithotypeData per lithotype. The Bulk block's mineral columns become Values, so the base
 * mineral lookups see bulk data, and lookups by display name go through LithoTypeToLogKey, with
 * null meaning Bulk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Mineralogy;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.Utils;
using UnityEngine;

namespace Dorvorio.Models.WellLogs
{
    public class CuttingsQemscanLogMain : CuttingsMineralLog, ILithotypeLog
    {
        #region Properties

        public override LogType Type => LogType.QemScan;

        /// <summary>
        /// The same static list that QemscanExtensions returns for the main file name.
        /// </summary>
        public override PlotInputType[] InputTypes => QemscanMainInputTypes;

        public Dictionary<string, LithotypeData> DataByLithotype { get; } = new Dictionary<string, LithotypeData>();

        /// <summary>
        /// Distinct Ltype texts in the order they first appear in the file, which is also the order
        /// of the row blocks.
        /// </summary>
        public readonly string[] Lithotypes;

        private const string _lithoTypeKey = "Ltype";
        private const string _bulkKey = "Bulk";

        private readonly string _gammaRayKey = "GR";
        public const string _cutNumberKey = "Cut_N";
        public const string _cutNumberPercentageKey = "Cut_N_pct";
        public const string _cutSizeKey = "Cut_size";
        public const string _cutVolumePercentage = "Cut_V_pct";

        private const string _grainSizeKeyPrefix = "_gs";

        /// <summary>
        /// Set by the constructor to the Bulk block's mineral arrays; the base receives no values
        /// dictionary.
        /// </summary>
        public override Dictionary<string, double[]> Values { get; }
        public override double[] DepthValues { get; }
        public override FloatRange DepthRange { get; }
        /// <summary>
        /// Builds a new placeholder on every access; its Values, DepthValues and Lithotypes stay
        /// null and DataByLithotype is empty.
        /// </summary>
        public static CuttingsQemscanLogMain Empty => new CuttingsQemscanLogMain();

        /// <summary>
        /// Mineral names from the map are parsed as single minerals, not as groups.
        /// </summary>
        protected override bool HasGroups => false;

        public override UnitType Unit(PlotSource source, IPlotItem item)
        {
            // Used only in the fallback exception message; the unit itself is chosen by
            // source.ItemType and source.InputType.
            var itemType = item?.ItemType ?? PlotItemType.Gamma;

            switch (source.ItemType)
            {
                case PlotItemType.Mineral:
                    switch (source.InputType)
                    {
                        case PlotInputType.Selection:
                        case PlotInputType.SingleValue:
                        case PlotInputType.MineralByLithotype:
                            return UnitType.Percentage;
                        case PlotInputType.GammaByLithotype:
                            return UnitType.Gapi;
                        case PlotInputType.GrainSizeByLithotype:
                            return UnitType.None;
                        default:
                            throw new NotSupportedException(source.InputType.ToString());
                    }
                case PlotItemType.Lithotype:
                    switch (source.InputType)
                    {
                        case PlotInputType.GammaByLithotype:
                            return UnitType.Gapi;
                        case PlotInputType.GrainSizeByLithotype:
                            return UnitType.None;
                        case PlotInputType.LithotypeByCutNumber:
                            return UnitType.None;
                        case PlotInputType.LithotypeByCutSize:
                            return UnitType.Micron;
                        case PlotInputType.LithotypeByCutSizePercentage:
                            return UnitType.Percentage;
                        default:
                            throw new NotSupportedException(source.InputType.ToString());
                    }

                case PlotItemType.Gamma:
                    return UnitType.Gapi;
                default:
                    throw new NotSupportedException(itemType.ToString());
            }
        }

        /// <summary>
        /// Maps mineral display names to column keys; each key also needs a companion column with
        /// the _gs suffix, which the constructor reads.
        /// </summary>
        protected override Dictionary<string, string> MineralToLogKey { get; } = new Dictionary<string, string>
        {
            {"Quartz", "Quartz"},
            {"K-Feldspar", "KFeldspar"},
            {"Albite", "Albite"},
            {"Oligoclase", "Oligoclase"},
            {"Andesine Anorthite", "AndesineAnorthite"},
            {"Biotite", "Biotite"},
            {"Muscovite", "Muscovite"},
            {"Glauconite", "Glauconite"},
            {"Illite", "Illite"},
            {"Chlorite", "Chlorite"},
            {"Kaolinite", "Kaolinite"},
            {"Smectite", "Smectite"},
            {"Other Clays", "OtherClays"},
            {"Quartz-Clay mix", "QuartzClayMix"},
            {"Zircon", "Zircon"},
            {"Rutile-Anatase", "Rutile_Anatase"},
            {"Apatite", "Apatite"},
            {"Calcite", "Calcite"},
            {"Dolomite", "Dolomite"},
            {"Fe-Dolomite", "FeDolomite"},
            {"Ankerite", "Ankerite"},
            {"Marl", "Marl"},
            {"Siderite", "Siderite"},
            {"Fe-Oxides", "FeOxides"},
            {"Pyrite", "Pyrite"},
            {"Barite", "Barite"},
            {"Anhydrite", "Anhydrite"},
            {"Halite", "Halite"},
            {"Other Phases", "OtherPhases"},
            {"Unclassified", "Unclassified"}
        };

        /// <summary>
        /// Display names on the left, Ltype texts from the file on the right; a name missing here
        /// makes every lithotype lookup throw KeyNotFoundException.
        /// </summary>
        public Dictionary<string, string> LithoTypeToLogKey { get; } = new Dictionary<string, string>
        {
            {"Bulk", "Bulk"},
            {"Limestone", "Limestone"},
            {"Sandstone", "Sandstone_Siltstone"},
            {"Shale", "Shale"},
            {"Siltstone", "Shaley_Sst_Siltst"},
            {"Other", "Other"}
        };

        #endregion

        #region Constructor

        /// <summary>
        /// Backs Empty; passes null everywhere and skips all table splitting.
        /// </summary>
        private CuttingsQemscanLogMain()
            : base(string.Empty, "Empty QemScan log", null, null, null, null, string.Empty, UnitSystem.Missing)
        {
        }

        /// <summary>
        /// The base gets no numeric or string values because this class overrides Values and
        /// DepthValues itself; nullValues go through LogExtensions.GetNullValues first.
        /// </summary>
        public CuttingsQemscanLogMain(
            string fileName,
            string wellboreName,
            double[] nullValues,
            Dictionary<string, string> units,
            Dictionary<string, double[]> values,
            Dictionary<string, string[]> lithoData,
            string depthKey,
            UnitSystem depthUnitSystem)
            : base(fileName, wellboreName, LogExtensions.GetNullValues(nullValues), units, null, null, depthKey, depthUnitSystem)
        {
            // Block length is the number of rows labelled Bulk; every lithotype is expected to
            // have exactly this many rows, and lithoData must contain an Ltype column.
            int lithoRows = lithoData[_lithoTypeKey].Count(r => r == _bulkKey);
            Lithotypes = lithoData[_lithoTypeKey].Distinct().ToArray();
            DepthValues = new double[lithoRows];

            // Every block is indexed by the same row position j, so the first block's depths stand
            // for all of them.
            var depthValues = values[depthKey];
            for (int i = 0; i < lithoRows; i++)
            {
                this.DepthValues[i] = depthValues[i];
            }

            DepthRange = this.DepthValues.ValueRange();

            // Runs over all rows of the table: with 3 lithotypes and 4 Bulk rows, block 0 reads
            // rows 0-3, block 1 rows 4-7 and block 2 rows 8-11.
            int counter = 0;
            var mineralLogKeys = MineralToLogKey.Values;
            foreach (var litho in Lithotypes)
            {
                // Fresh arrays for each lithotype, keyed by column key, with grain sizes keyed by
                // column key plus _gs.
                var litoMineralValues = MineralToLogKey.ToDictionary(pair => pair.Value, _ => new double[lithoRows]);
                var litoMineralGrainSize =
                    MineralToLogKey.ToDictionary(pair => pair.Value + _grainSizeKeyPrefix, _ => new double[lithoRows]);
                var ltData = new LithotypeData(litho, lithoRows);
                // Added before filling; since Lithotypes is distinct, Add never meets a duplicate
                // key.
                DataByLithotype.Add(litho, ltData);
                ltData.MineralValues = litoMineralValues;
                ltData.MineralGrainSizes = litoMineralGrainSize;
                for (var j = 0; j < lithoRows; j++)
                {
                    foreach (string mineralLogKey in mineralLogKeys)
                    {
                        litoMineralValues[mineralLogKey][j] = values[mineralLogKey][counter];
                        string grainSizeKey = mineralLogKey + _grainSizeKeyPrefix;
                        litoMineralGrainSize[grainSizeKey][j] = values[grainSizeKey][counter];
                    }

                    ltData.GammaValues[j] =  values[_gammaRayKey][counter];
                    // The count column is stored as double and truncated toward zero, so 12.7
                    // becomes 12; negative null markers stay negative.
                    ltData.CutCount[j] = (int)values[_cutNumberKey][counter];
                    ltData.CutSize[j] = values[_cutSizeKey][counter];
                    ltData.CutSizePercentage[j] = values[_cutVolumePercentage][counter];
                    counter++;
                }
            }

            // Requires a lithotype named exactly Bulk; without one, this lookup throws.
            this.Values = DataByLithotype[_bulkKey].MineralValues;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Negative counts come from null markers and are left out of the sum.
        /// </summary>
        public int GetTotalCutNumbersByLitho(Lithotype lithotype)
        {
            // lithotype itself must not be null; a null Name falls back to Bulk.
            return GetLithotypeData(lithotype.Name).CutCount.Where(c => c >= 0).Sum();
        }

        /// <summary>
        /// Null selects Bulk, and the display name is translated, so "Sandstone" reaches the block
        /// stored under Sandstone_Siltstone.
        /// </summary>
        public LithotypeData GetLithotypeData(string lithotypeName)
        {
            string key = LithoTypeToLogKey[lithotypeName ?? Dorvorio.Pres.MonoBehaviours.UI.Utility.Mineralogy.Lithotypes.Bulk.Name];
            return DataByLithotype[key];
        }

        /// <summary>
        /// For mineral sources, returns the column key, so K-Feldspar becomes KFeldspar; item is
        /// dereferenced in both branches, so it must not be null.
        /// </summary>
        public override string OverrideName(PlotSource source, IPlotItem item)
            => source.ItemType == PlotItemType.Mineral && MineralToLogKey.TryGetValue(item.Name, out string logKey)
                ? logKey
                : item.Name;

        /// <summary>
        /// Returns the stored array itself, not a copy, so a caller that writes into it changes the
        /// log.
        /// </summary>
        public double[] GetMineralDataByLithotype(string mineralName, string lithotype)
        {
            string ltKey = GetLithotypeKey(lithotype);
            string mKey = MineralToLogKey[mineralName];
            return DataByLithotype[ltKey].MineralValues[mKey];
        }

        public double[] GetMineralGrainSizeByLithotype(string mineralName, string lithotype)
        {
            string ltKey = GetLithotypeKey(lithotype);
            string gsKey = MineralToLogKey[mineralName] + _grainSizeKeyPrefix;
            return DataByLithotype[ltKey].MineralGrainSizes[gsKey];
        }

        public double[] GetGammaValuesByLithotype(string lithotype)
        {
            string key = GetLithotypeKey(lithotype);
            return DataByLithotype[key].GammaValues;
        }

        public int[] GetCutCountByLithotype(string lithotype)
        {
            string key = GetLithotypeKey(lithotype);
            return DataByLithotype[key].CutCount;
        }

        public double[] GetCutSizeByLithotype(string lithotype)
        {
            string key = GetLithotypeKey(lithotype);
            return DataByLithotype[key].CutSize;
        }

        public double[] GetCutSizePercentgeByLithotype(string lithotype)
        {
            string key = GetLithotypeKey(lithotype);
            return DataByLithotype[key].CutSizePercentage;
        }

        /// <summary>
        /// Same name translation as GetLithotypeData, shared by the per-lithotype getters above.
        /// </summary>
        private string GetLithotypeKey(string lithotypeName)
        {
            return LithoTypeToLogKey[lithotypeName ?? Dorvorio.Pres.MonoBehaviours.UI.Utility.Mineralogy.Lithotypes.Bulk.Name];
        }

        /// <summary>
        /// One lithotype's block, with every array sized to the block length; the two mineral
        /// dictionaries are assigned by the log constructor after creation.
        /// </summary>
        public class LithotypeData
        {
            public readonly string Lithotype;
            public Dictionary<string, double[]> MineralValues { get; internal set; }
            public Dictionary<string, double[]> MineralGrainSizes { get; internal set; }
            public double[] GammaValues { get; }
            public int[] CutCount { get; }
            public double[] CutSize { get; }
            public double[] CutSizePercentage { get; }

            public LithotypeData(string lithotype, int rows)
            {
                this.Lithotype = lithotype;
                this.GammaValues = new double[rows];
                CutCount = new int[rows];
                CutSize = new double[rows];
                CutSizePercentage = new double[rows];
            }
        }

        #endregion

        #region Utils

        public static CuttingsQemscanLogMain Parse(string fileName, string logRaw)
        {
            var qemScan = GenericLog.Parse(fileName, logRaw);
            var wellboreName = qemScan.WellboreName;
            // Files whose name contains minPred, matched case-sensitively, use DEPT as the depth
            // column; all others use Depth.
            var depthKey = fileName.Contains("minPred") ? "DEPT" : "Depth";
            return new CuttingsQemscanLogMain(fileName, wellboreName, qemScan.NullValues, qemScan.Units, qemScan.Values, qemScan.ValuesString, depthKey, qemScan.DepthUnitSystem);
        }

        public static PlotInputType[] QemscanMainInputTypes { get; } =
        {
            PlotInputType.MineralByLithotype,
            PlotInputType.GrainSizeByLithotype,
            PlotInputType.GammaByLithotype,
            PlotInputType.LithotypeByCutNumber,
            PlotInputType.LithotypeByCutSize,
            PlotInputType.LithotypeByCutSizePercentage
        };

        #endregion
    }
}
