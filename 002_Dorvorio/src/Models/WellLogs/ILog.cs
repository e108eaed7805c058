/*
 * Declares the read-only shape of a well log: one depth array with its range, unit system and null
 * markers, plus numeric and text columns keyed by string and a string-to-unit map.
 */
using System.Collections.Generic;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.Utils;

namespace Dorvorio.Models.WellLogs
{
    public interface ILog
    {
        LogType Type { get; }
        string FileName { get; set; }
        string WellboreName { get; }
        bool HasData { get; }
        int RowCount { get; }
        double[] DepthValues { get; }
        FloatRange DepthRange { get; }
        UnitSystem DepthUnitSystem { get; }
        double[] NullValues { get; }
        Dictionary<string, string> Units { get; }
        Dictionary<string, double[]> Values { get; }
        Dictionary<string, string[]> ValuesString { get; }
    }
}
