/*
 * Wraps a parsed generic log and exposes its PHIE, SWE and VSH columns and its COAL_FLAG column as
 * typed arrays. Parse hands the raw text to GenericLog.Parse and passes the header, units and
 * columns on to the main constructor. That constructor reads each of these curves only when its
 * key is present. A missing curve leaves an empty array rather than null. The parameterless
 * constructor builds the shared NoneExisting placeholder, which holds no data at all.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;

namespace Dorvorio.Models.WellLogs
{
    public class CpiLogRaw : AbstractLog, ICpiLog
    {
        #region Properties

        public override LogType Type { get; } = LogType.Cpi;
        public double[] PorosityValues { get; }
        public double[] WaterSaturationValues { get; }
        public double[] ShaleValues { get; }
        public bool[] CoalFlags { get; }
        public bool HasPorosity { get; }
        public bool HasWaterSaturation { get; }
        public bool HasShale { get; }
        private static string CoalKey => "COAL_FLAG";
        private static string DeptKey => "DEPT";
        private static string PhieKey => "PHIE";
        private static string SweKey => "SWE";
        private static string VshKey => "VSH";

        #endregion

        #region Constructor

        public CpiLogRaw()
            : base(string.Empty, "Empty CpiLog", null, new Dictionary<string, string>(),
                new Dictionary<string, double[]>(), null, DeptKey, UnitSystem.Missing)
        {
            // Zero-length arrays spare callers null checks on the placeholder instance.
            PorosityValues = new double[0];
            WaterSaturationValues = new double[0];
            ShaleValues = new double[0];
            CoalFlags = new bool[0];
        }

        public CpiLogRaw(
            string fileName,
            string wellboreName,
            double[] nullValue,
            Dictionary<string, string> units,
            Dictionary<string, double[]> values,
            UnitSystem depthUnitSystem)
            : base(fileName, wellboreName, nullValue, units, values, null, DeptKey, depthUnitSystem)
        {
            // Every curve starts empty, so a curve absent from the file still reads as a
            // zero-length array.
            PorosityValues = new double[0];
            WaterSaturationValues = new double[0];
            ShaleValues = new double[0];
            CoalFlags = new bool[0];

            // Presence is tested on the exact key, while the lookups below take the first column
            // whose key merely contains the same text.
            this.HasPorosity = values.ContainsKey(PhieKey);
            this.HasWaterSaturation = values.ContainsKey(SweKey);
            this.HasShale = values.ContainsKey(VshKey);

            if (values.ContainsKey(CoalKey))
            {
                // Only a value exactly equal to 1.0 becomes true; 0, a null marker or 0.999 all
                // read as false.
                this.CoalFlags = Values.First(x => x.Key.Contains(CoalKey)).Value
                    .Select(x => x.Equals(1.0))
                    .ToArray();
            }

            if (HasPorosity)
            {
                this.PorosityValues = Values.First(x => x.Key.Contains(PhieKey)).Value
                    .Select(CheckForNullValue)
                    .ToArray();
            }

            if (HasWaterSaturation)
            {
                this.WaterSaturationValues = Values.First(x => x.Key.Contains(SweKey)).Value
                    .Select(CheckForNullValue)
                    .ToArray();
            }

            if (HasShale)
            {
                this.ShaleValues = values.First(x => x.Key.Contains(VshKey)).Value
                    .Select(CheckForNullValue)
                    .ToArray();
            }
        }

        #endregion

        #region Methods

        public static CpiLogRaw Parse(string fileName, string logRaw)
        {
            var cpiLogRaw = GenericLog.Parse(fileName, logRaw);
            var wellboreName = cpiLogRaw.WellboreName;

            return new CpiLogRaw(fileName, wellboreName, cpiLogRaw.NullValues, cpiLogRaw.Units, cpiLogRaw.Values,
                cpiLogRaw.DepthUnitSystem);
        }

        public override UnitType Unit(PlotSource source, IPlotItem item)
        {
            return UnitType.None;
        }

        #endregion

        /// <summary>
        /// One shared empty instance, built by the parameterless constructor, with no file name and
        /// UnitSystem.Missing.
        /// </summary>
        public static ICpiLog NoneExisting = new CpiLogRaw();
    }
}
