/*
 * Describes an X-ray diffraction mineral log of cuttings, built on CuttingsMineralLog.
 * MineralToLogKey links each mineral display name to the column holding its values.
 * AvailableMinerals groups the plot items by category, and both of these override members declared
 * by CuttingsMineralLog. Parse reads the file with GenericLog.Parse and keeps the wellbore name
 * found there. Every value is reported as a Percentage and chosen through a Selection input.
 */
using System.Collections.Generic;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Mineralogy = Dorvorio.Pres.MonoBehaviours.UI.Utility.Mineralogy.Mineralogy;

namespace Dorvorio.Models.WellLogs
{
    public class CuttingsXrdLog : CuttingsMineralLog
    {
        public const string DepthKey = "DEPTH";
        public const string KeyPrefix = "XRD_wp_";

        /// <summary>
        /// Returns Percentage whatever source or item is passed.
        /// </summary>
        public override Pres.MonoBehaviours.UI.Views.WellpathView.Plotting.UnitType Unit(PlotSource source, Pres.MonoBehaviours.UI.Views.WellpathView.Plotting.IPlotItem item)
        {
            return Pres.MonoBehaviours.UI.Views.WellpathView.Plotting.UnitType.Percentage;
        }

        /// <summary>
        /// Hands out the shared static array rather than a copy, so edits to it reach every XRD
        /// log.
        /// </summary>
        public override PlotInputType[] InputTypes => XrdInputTypes;

        public static PlotInputType[] XrdInputTypes { get; } = { PlotInputType.Selection };

        /// <summary>
        /// Empty placeholder with no file name, no columns and unit system Missing. NoneExisting is
        /// built from it.
        /// </summary>
        public CuttingsXrdLog() : base(string.Empty, "Empty Cuttings log", null,
            new Dictionary<string, string>(),
            new Dictionary<string, double[]>(),
            new Dictionary<string, string[]>(), DepthKey, Core.Utils.UnitSystem.Missing)
        {
        }

        /// <summary>
        /// A shared public instance, created once during static initialisation. Static initialisers
        /// run in textual order, so this one runs after XrdInputTypes.
        /// </summary>
        public static CuttingsXrdLog NoneExisting = new CuttingsXrdLog();
        public override LogType Type { get; } = LogType.Xrd;

        public CuttingsXrdLog(string fileName, string wellboreName, double[] nullValues, Dictionary<string, string> units,
            Dictionary<string, double[]> values, Dictionary<string, string[]> valuesString,
            Core.Utils.UnitSystem depthUnitSystem) : base(fileName, wellboreName, nullValues.GetNullValues(), units, values, valuesString,
            DepthKey, depthUnitSystem)
        {
        }

        /// <summary>
        /// Each column name is KeyPrefix plus a short code, so "Quartz" is read from "XRD_wp_Qz".
        /// Display names must stay distinct, because the collection initializer calls Add and a
        /// repeat would throw every time an instance is constructed.
        /// </summary>
        protected override Dictionary<string, string> MineralToLogKey { get; } =
            new Dictionary<string, string>()
            {
                { "Quartz", KeyPrefix + "Qz" },
                { "K-Feldspar", KeyPrefix + "Kfs" },
                { "Plagioclase", KeyPrefix + "Pl" },
                { "Calcite", KeyPrefix + "Cal" },
                { "Dolomite", KeyPrefix + "Dol" },
                { "Kutnohorite", KeyPrefix + "Kut" },
                { "Magnesite", KeyPrefix + "Mgs" },
                { "Siderite", KeyPrefix + "Sd" },
                { "Rhodochrosite", KeyPrefix + "Rds" },
                { "Aragonite", KeyPrefix + "Arg" },
                { "Total Clay", KeyPrefix + "TClay" },
                { "Pyrite", KeyPrefix + "Py" },
                { "Marcasite", KeyPrefix + "Mrc" },
                { "Other Sulphides", KeyPrefix + "OthSui" },
                { "Hematite", KeyPrefix + "Hem" },
                { "Goethite", KeyPrefix + "Gth" },
                { "Magnetite", KeyPrefix + "Mag" },
                { "Anatase", KeyPrefix + "Ant" },
                { "Rutile", KeyPrefix + "Rt" },
                { "Titanite", KeyPrefix + "Ttn" },
                { "Other Oxides", KeyPrefix + "OthOx" },
                { "Olivine", KeyPrefix + "Ol" },
                { "Pyroxenes", KeyPrefix + "Pyx" },
                { "Amphiboles", KeyPrefix + "Amp" },
                { "Garnet", KeyPrefix + "Grt" },
                { "Gypsum", KeyPrefix + "Gp" },
                { "Bassanite", KeyPrefix + "Bas" },
                { "Anhydrite", KeyPrefix + "Anh" },
                { "Barite", KeyPrefix + "Brt" },
                { "Celestine", KeyPrefix + "Clt" },
                { "Jarosite", KeyPrefix + "Jrs" },
                { "Fluorite", KeyPrefix + "Fl" },
                { "Halite", KeyPrefix + "Hl" },
                { "Other Halides", KeyPrefix + "OthHld" },
                { "Apatite", KeyPrefix + "Ap" },
                { "Zeolites", KeyPrefix + "Zeo" },
                { "Opaline silica", KeyPrefix + "OpalS" },
                { "Portlandite", KeyPrefix + "Por" },
                { "Brownmillerite", KeyPrefix + "Bwm" },
                { "Hydrocalumite", KeyPrefix + "Hyc" },
                { "Ettringite", KeyPrefix + "Ett" },
                { "Amorphous", KeyPrefix + "Amrph" },
                { "Additional Minerals", KeyPrefix + "AddMin" },
                { "Total Silicates", KeyPrefix + "TSili" },
                { "Total Carbonates", KeyPrefix + "TCb" },
                { "Total Other Minerals", KeyPrefix + "TOther" },
            };


        /// <summary>
        /// Each access builds a new dictionary of ten named groups, all taken from
        /// Mineralogy.XrdStandards. The dictionary keys are the group labels.
        /// </summary>
        public override Dictionary<string, IEnumerable<IPlotItem>> AvailableMinerals =>
            new Dictionary<string, IEnumerable<IPlotItem>>
            {
                {"Total minerals", Mineralogy.XrdStandards.TotalMineralsReGroup },
                { "Quartz", Mineralogy.XrdStandards.QuartzReGroup},
                { "Feldspars", Mineralogy.XrdStandards.FeldsparsReGroup},
                { "Silica", Mineralogy.XrdStandards.SilicaReGroup},
                { "Amorphous",Mineralogy.XrdStandards.AmorphousReGroup},
                { "Carbonates", Mineralogy.XrdStandards.CarbonatesReGroup},
                { "Evaporites", Mineralogy.XrdStandards.EvaporitesReGroup},
                { "Heavy minerals", Mineralogy.XrdStandards.HeavyMineralsReGroup},
                { "Other minerals", Mineralogy.XrdStandards.OtherMineralsReGroup},
                { "Minerals found in casing cement", Mineralogy.XrdStandards.CasingMineralsReGroup},
            };

        /// <summary>
        /// Overridden to false for XRD logs, so whatever the base class does for grouped logs is
        /// switched off here.
        /// </summary>
        protected override bool HasGroups => false;

        public static CuttingsXrdLog Parse(string fileName, string logRaw)
        {
            // The raw text goes to GenericLog.Parse unchanged, and the wellbore name comes from
            // its result rather than from hand-parsed metadata.
            var data = GenericLog.Parse(fileName, logRaw);
            var wellboreName = data.WellboreName;
            return new CuttingsXrdLog(fileName, wellboreName, data.NullValues, data.Units,
                data.Values, data.ValuesString, data.DepthUnitSystem);
        }
    }
}
