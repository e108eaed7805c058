/*
 * Holds an X-ray fluorescence chemistry log of cuttings, split into element series (ElementData)
 * and oxide series (MoleculeData). The constructor looks up a fixed list of element and oxide
 * column names in the parsed values. Each column it finds is cleaned through CheckForNullValue and
 * filed under its type, and columns absent from the file are left out. The static catalogues
 * AvailableElements and AvailableMolecules are what GetAvailableData returns for each item type.
 * Unit decides whether a series is in ppm, percent or a ratio, and Parse is the entry point from
 * raw text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Elements;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.PeriodicTableUtils;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.Utils;
using UnityEngine;
using PeriodicTable = Dorvorio.Pres.MonoBehaviours.UI.Utility.PeriodicTableUtils.PeriodicTable;

namespace Dorvorio.Models.WellLogs
{
    public class CuttingsXrfLog : AbstractLog, ICuttingsXrfLog
    {
        public override Pres.MonoBehaviours.UI.Views.WellpathView.Plotting.UnitType Unit(PlotSource source, Pres.MonoBehaviours.UI.Views.WellpathView.Plotting.IPlotItem item)
        {
            // The unit is chosen from the source's item type; the item itself only matters for
            // ratios.
            switch (source.ItemType)
            {
                case PlotItemType.TraceElement:
                    return Pres.MonoBehaviours.UI.Views.WellpathView.Plotting.UnitType.Ppm;
                case PlotItemType.MajorElement:
                    return Pres.MonoBehaviours.UI.Views.WellpathView.Plotting.UnitType.Percentage;
                case PlotItemType.RatioElement:
                    // For a ratio, formula Ratio gives UnitType.Ratio and any other formula gives
                    // Ppm. An item that is not an ElementRatio, null included, falls through to
                    // the Ratio return below.
                    var ratio = item as ElementRatio;
                    if (ratio != null)
                    {
                        if (ratio.Formula != RatioFormula.Ratio)
                        {
                            return Pres.MonoBehaviours.UI.Views.WellpathView.Plotting.UnitType.Ppm;
                        }
                        else
                        {
                            return Pres.MonoBehaviours.UI.Views.WellpathView.Plotting.UnitType.Ratio;
                        }
                    }
                    break;
                default:
                    // Item types other than trace, major and ratio throw NotSupportedException
                    // here. GetAvailableData throws ArgumentOutOfRangeException for the same
                    // types.
                    throw new NotSupportedException();
            }
            return Pres.MonoBehaviours.UI.Views.WellpathView.Plotting.UnitType.Ratio;
        }
        public PlotInputType[] InputTypes => XrfInputTypes;
        /// <summary>
        /// Shared static array returned by InputTypes, so changes to its elements affect every XRF
        /// log.
        /// </summary>
        public static PlotInputType[] XrfInputTypes { get; } = { PlotInputType.Selection };

        public static double[] GenericNullValues { get; private set; } = new double[0];

        /// <summary>
        /// Shared placeholder built during static initialisation. Static initialisers run in
        /// textual order, so it is created before AvailableElements and AvailableMolecules.
        /// </summary>
        public static CuttingsXrfLog NoneExisting = new CuttingsXrfLog();

        public double[] BalanceValues { get; }


        #region keys

        /// <summary>
        /// These literal names are looked up in the values dictionary passed to the constructor.
        /// </summary>
        private static string DepthKey => "DEPTH";
        private static string BalanceKey => "Balance";

        private static string SbKey => "Sb";
        private static string SnKey => "Sn";
        private static string CdKey => "Cd";
        private static string PdKey => "Pd";
        private static string AgKey => "Ag";
        private static string MoKey => "Mo";
        private static string NbKey => "Nb";
        private static string ThKey => "Th";
        private static string ZrKey => "Zr";
        private static string SrKey => "Sr";
        private static string UKey => "U";
        private static string RbKey => "Rb";
        private static string AsKey => "As";
        private static string SeKey => "Se";
        private static string AuKey => "Au";
        private static string PbKey => "Pb";
        private static string WKey => "W";
        private static string ZnbKey => "Zn";
        private static string CuKey => "Cu";
        private static string NiKey => "Ni";
        private static string CoKey => "Co";
        private static string CrKey => "Cr";
        private static string VKey => "V";
        private static string BaKey => "Ba";
        private static string ClKey => "Cl";
        private static string FeKey => "Fe";
        private static string MnKey => "Mn";
        private static string TiKey => "Ti";
        private static string CaKey => "Ca";
        private static string KKey => "K";
        private static string AlKey => "Al";
        private static string PKey => "P";
        private static string SiKey => "Si";
        private static string SKey => "S";
        private static string MgKey => "Mg";


        /// <summary>
        /// Oxide column names; their data goes to MoleculeData rather than ElementData.
        /// </summary>
        private static string MgOKey => "MgO";
        private static string Al2O3Key => "Al2O3";
        private static string SiO2Key => "SiO2";
        private static string K2OKey => "K2O";
        private static string CaOKey => "CaO";
        private static string TiO2Key => "TiO2";
        private static string Fe2O3Key => "Fe2O3";

        #endregion

        public override LogType Type { get; } = LogType.Xrf;

        public CuttingsXrfLog() : base(string.Empty, "Empty Cuttings log", null,
            new Dictionary<string, string>(),
            new Dictionary<string, double[]>(),
            new Dictionary<string, string[]>(), DepthKey, Core.Utils.UnitSystem.Missing)
        {
        }

        /// <summary>
        /// The bool from TryParse is ignored, so an unrecognised symbol yields whatever TryParse
        /// leaves in the out value.
        /// </summary>
        private static TraceElement ParseElement(string symbol)
        {
            TraceElement result;
            PeriodicTable.TryParse(symbol, out result);
            return result;
        }

        /// <summary>
        /// Keyed by column name, for example "Zn", with the cleaned values of that column.
        /// </summary>
        public Dictionary<string, double[]> ElementData { get; }
        public Dictionary<string, double[]> MoleculeData { get; }


        #region AllKeys
        /// <summary>
        /// Builds a new array on each access, with Balance first and 35 element keys after it. Only
        /// AvailableElements reads it.
        /// </summary>
        private static string[] AllElementKeys => new[]
        {
             BalanceKey,
             SbKey,
             SnKey,
             CdKey,
             PdKey,
             AgKey,
             MoKey,
             NbKey,
             ThKey,
             ZrKey,
             SrKey,
             UKey,
             RbKey,
             AsKey,
             SeKey,
             AuKey,
             PbKey,
             WKey,
             ZnbKey,
             CuKey,
             NiKey,
             CoKey,
             CrKey,
             VKey,
             BaKey,
             ClKey,
             FeKey,
             MnKey,
             TiKey,
             CaKey,
             KKey,
             AlKey,
             PKey,
             SiKey,
             SKey,
             MgKey
        };
            #endregion
        /// <summary>
        /// Built once from AllElementKeys, so it has 36 entries in the same order, Balance first.
        /// </summary>
        public static readonly TraceElement[] AvailableElements =
            AllElementKeys.Select(ParseElement).ToArray();
        /// <summary>
        /// Seven oxides, each with a fixed colour given as a 0–255 RGB triple. The SiO2 entry comes
        /// from the property below, which creates a fresh instance, so later SiO2 reads are
        /// different objects.
        /// </summary>
        public static readonly MajorElement[] AvailableMolecules = new[]
        {
            new MajorElement(MgOKey, Pres.Utils.ColorTools.ToUnityColor(135,206,250)),
            new MajorElement(Al2O3Key, Color.white),
            SiO2,
            new MajorElement(K2OKey, Pres.Utils.ColorTools.ToUnityColor(153,50,204)),
            new MajorElement(CaOKey, Pres.Utils.ColorTools.ToUnityColor(65,105,225)),
            new MajorElement(TiO2Key, Color.gray),
            new MajorElement(Fe2O3Key, Pres.Utils.ColorTools.ToUnityColor(160,82,45))
         };
        public static bool TryParseMolecule(string symbol, out MajorElement majorElement)
        {
            // Both sides are lowercased, so "sio2" and "SIO2" both find the SiO2 entry. The first
            // match is returned, and a null symbol throws.
            var symbolLower = symbol.ToLower();
            majorElement = AvailableMolecules.FirstOrDefault(e => e.Symbol.ToLower().Equals(symbolLower));
            return majorElement != null;
        }

        /// <summary>
        /// Each access builds a new MajorElement, so a reference comparison with the
        /// AvailableMolecules entry fails.
        /// </summary>
        public static MajorElement SiO2 =>
            new MajorElement(SiO2Key, Pres.Utils.ColorTools.ToUnityColor(220, 20, 60));

        public CuttingsXrfLog(string fileName, string wellboreName, double[] nullValues, Dictionary<string, string> units,
            Dictionary<string, double[]> values, Dictionary<string, string[]> valuesString,
            Core.Utils.UnitSystem depthUnitSystem) : base(fileName, wellboreName, nullValues, units, values, valuesString,
            DepthKey, depthUnitSystem)
        {
            ElementData = new Dictionary<string, double[]>();
            MoleculeData = new Dictionary<string, double[]>();

            // Shorthand that files an oxide column in MoleculeData.
            void AddMoleculeValues(string key)
            {
                AddValues(key, PlotItemType.MajorElement);
            }

            void AddValues(string key, PlotItemType type)
            {
                // Columns absent from values are skipped without error, so ElementData and
                // MoleculeData hold only the columns the file has.
                if (values.TryGetValue(key, out var val))
                {
                    // Each sample goes through the base's CheckForNullValue into a new array; the
                    // parsed array is left as it is.
                    var valuesWithoutNull = val.Select(CheckForNullValue).ToArray();
                    switch (type)
                    {
                        case PlotItemType.TraceElement:
                            // Dictionary.Add throws on a repeated key, so each key may be added
                            // only once. The fixed call list below keeps the keys distinct.
                            ElementData.Add(key, valuesWithoutNull);
                            break;
                        case PlotItemType.MajorElement:
                            MoleculeData.Add(key, valuesWithoutNull);
                            break;
                        default:
                            // Only trace and major types are filed; any other type throws with the
                            // literal message "type".
                            throw new NotSupportedException("type");
                    }
                }
            }

            // Call order only sets insertion order. Al, P, Si, S and Mg are filed as trace
            // elements like the rest.
            AddValues(SbKey, PlotItemType.TraceElement);
            AddValues(SnKey, PlotItemType.TraceElement);
            AddValues(CdKey, PlotItemType.TraceElement);
            AddValues(PdKey, PlotItemType.TraceElement);
            AddValues(AgKey, PlotItemType.TraceElement);
            AddValues(MoKey, PlotItemType.TraceElement);
            AddValues(NbKey, PlotItemType.TraceElement);
            AddValues(ThKey, PlotItemType.TraceElement);
            AddValues(ZrKey, PlotItemType.TraceElement);
            AddValues(SrKey, PlotItemType.TraceElement);
            AddValues(UKey, PlotItemType.TraceElement);
            AddValues(RbKey, PlotItemType.TraceElement);
            AddValues(AsKey, PlotItemType.TraceElement);
            AddValues(SeKey, PlotItemType.TraceElement);
            AddValues(AuKey, PlotItemType.TraceElement);
            AddValues(PbKey, PlotItemType.TraceElement);
            AddValues(WKey, PlotItemType.TraceElement);
            AddValues(ZnbKey, PlotItemType.TraceElement);
            AddValues(CuKey, PlotItemType.TraceElement);
            AddValues(NiKey, PlotItemType.TraceElement);
            AddValues(CoKey, PlotItemType.TraceElement);
            AddValues(CrKey, PlotItemType.TraceElement);
            AddValues(VKey, PlotItemType.TraceElement);
            AddValues(BaKey, PlotItemType.TraceElement);
            AddValues(ClKey, PlotItemType.TraceElement);
            AddValues(FeKey, PlotItemType.TraceElement);
            AddValues(MnKey, PlotItemType.TraceElement);
            AddValues(TiKey, PlotItemType.TraceElement);
            AddValues(CaKey, PlotItemType.TraceElement);
            AddValues(KKey, PlotItemType.TraceElement);


            AddValues(AlKey, PlotItemType.TraceElement);
            AddValues(PKey, PlotItemType.TraceElement);
            AddValues(SiKey, PlotItemType.TraceElement);
            AddValues(SKey, PlotItemType.TraceElement);
            AddValues(MgKey, PlotItemType.TraceElement);

            // The seven oxides of AvailableMolecules are filed in MoleculeData when the file has
            // those columns.
            AddMoleculeValues(TiO2Key);
            AddMoleculeValues(Al2O3Key);
            AddMoleculeValues(SiO2Key);
            AddMoleculeValues(K2OKey);
            AddMoleculeValues(Fe2O3Key);
            AddMoleculeValues(MgOKey);
            AddMoleculeValues(CaOKey);


        }

        public static CuttingsXrfLog Parse(string fileName, string logRaw)
        {
            // No text rewriting happens before GenericLog.Parse, and the wellbore name comes from
            // its result.
            var data = GenericLog.Parse(fileName, logRaw);
            var wellboreName = data.WellboreName;
            return new CuttingsXrfLog(fileName, wellboreName, data.NullValues, data.Units,
                data.Values, data.ValuesString, data.DepthUnitSystem);
        }

        public Dictionary<string, IEnumerable<IPlotItem>> GetAvailableData(PlotItemType plotItemType)
        {
            // Each call returns a new one-group dictionary under "All". The static arrays inside
            // it, and ElementRatios.PreDefinedRatios for ratios, are shared rather than copied.
            switch (plotItemType)
            {

                case PlotItemType.TraceElement:
                    return new Dictionary<string, IEnumerable<IPlotItem>>
                    {
                        {"All", AvailableElements}
                    };
                case PlotItemType.MajorElement:
                    return new Dictionary<string, IEnumerable<IPlotItem>>
                    {
                        {"All", AvailableMolecules }
                    };
                case PlotItemType.RatioElement:
                    return new Dictionary<string, IEnumerable<IPlotItem>>
                    {
                        {"All", ElementRatios.PreDefinedRatios }
                    };
                default:
                    // Item types without a catalogue, None included, throw here.
                    throw new ArgumentOutOfRangeException(nameof(plotItemType), plotItemType, null);
            }
        }
    }
}
