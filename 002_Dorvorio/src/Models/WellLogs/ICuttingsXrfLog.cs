/*
 * A log carrying balance values and per-element and per-molecule value arrays keyed by name.
 */
using System.Collections.Generic;

namespace Dorvorio.Models.WellLogs
{
    public interface ICuttingsXrfLog : ILog
    {
        double[] BalanceValues { get; }
        Dictionary<string, double[]> ElementData { get; }
        Dictionary<string, double[]> MoleculeData { get; }
    }
}
