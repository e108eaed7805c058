/*
 * Wraps a drilling-parameter log whose log type comes from the parsed file rather than being fixed
 * by the class. Parse runs GenericLog.Parse and builds the log with "DEPT" as its depth column.
 * DrillingParameterLogs collects logs read through the LAS reader.
 */
using Dorvorio.Models.NOD.Wells;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Elements;
using UnityEngine;

namespace Dorvorio.Models.WellLogs
{
    public class DrillingParameterLog : AbstractLog
    {
        private static string DeptKey => "DEPT";

        public override LogType Type { get; }

        public DrillingParameterLog(string fileName, string wellboreName, double[] nullValues, System.Collections.Generic.Dictionary<string, string> units,
            System.Collections.Generic.Dictionary<string, double[]> values, System.Collections.Generic.Dictionary<string, string[]> valuesString, string depthKey,
            UnitSystem depthUnitSystem, LogType type)
            : base(fileName, wellboreName, nullValues, units, values, valuesString, depthKey, depthUnitSystem)
        {
            // Type is set only here; when the log comes from Parse, GenericLog.Parse decides it.
            Type = type;
        }

        public override Pres.MonoBehaviours.UI.Views.WellpathView.Plotting.UnitType Unit(PlotSource source, Pres.MonoBehaviours.UI.Views.WellpathView.Plotting.IPlotItem item)
        {
            // No unit is attached to any drilling-parameter series.
            return Pres.MonoBehaviours.UI.Views.WellpathView.Plotting.UnitType.None;
        }

        public static DrillingParameterLog Parse(string fileName, string logRaw)
        {
            var log = GenericLog.Parse(fileName, logRaw);
            var wellboreName = log.WellboreName;
            return new DrillingParameterLog(fileName, wellboreName, log.NullValues, log.Units,
                log.Values, log.ValuesString, DeptKey, log.DepthUnitSystem, log.Type);
        }
    }

    public class DrillingParameterLogs
    {
        public System.Collections.Generic.List<DrillingParameterLog> Logs { get; set; }

        public void ParseLog(string t)
        {
            var reader = new IO.LAS.LasReader(double.NaN);
            // The as-cast yields null when the reader returns another log type, and that null is
            // still added. Logs has no initializer, so it must be assigned before this call.
            var log = reader.ParseLasFromTextStream(t) as DrillingParameterLog;
            Logs.Add(log);
        }
    }
}
