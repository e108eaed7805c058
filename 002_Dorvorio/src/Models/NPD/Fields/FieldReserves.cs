/*
 * Holds one immutable reserves row for a field, set once by the constructor: five original
 * recoverable volumes, the same five remaining, and two dates.
 */
using System;

namespace Dorvorio.Models.NPD.Fields
{
    /// <summary>
    /// Original and remaining recoverable volumes of a field.
    /// </summary>
    public class FieldReserves : IFieldReserves
    {
        public string FieldName { get; }
        public double OriginalRecoverableOil { get; }
        public double OriginalRecoverableGas { get; }
        public double OriginalRecoverableNgl { get; }
        public double OriginalRecoverableCondensate { get; }
        public double OriginalRecoverableOilEquiv { get; }
        /// <summary>
        /// Remaining values are stored independently of the original ones; nothing here keeps
        /// remaining at or below original.
        /// </summary>
        public double RemainingRecoverableOil { get; }
        public double RemainingRecoverableGas { get; }
        public double RemainingRecoverableNgl { get; }
        public double RemainingRecoverableCondensate { get; }
        public double RemainingRecoverableOilEquiv { get; }
        public DateTime DateUpdated { get; }
        public DateTime DateSyncNpd { get; }

        public FieldReserves(string fieldName, double originalOil, double originalGas, double originalNgl,
            double originalCondensate, double originalOilEquiv, double remainingOil, double remainingGas,
            double remainingNgl, double remainingCondensate, double remainingOilEquiv, DateTime dateUpdated,
            DateTime dateSyncNpd)
        {
            // The ten volume parameters come as original then remaining, each in the order oil,
            // gas, NGL, condensate, oil equivalents. All are doubles, so a misplaced argument
            // compiles and silently lands in the wrong property.
            FieldName = fieldName;
            OriginalRecoverableOil = originalOil;
            OriginalRecoverableGas = originalGas;
            OriginalRecoverableNgl = originalNgl;
            OriginalRecoverableCondensate = originalCondensate;
            OriginalRecoverableOilEquiv = originalOilEquiv;
            RemainingRecoverableOil = remainingOil;
            RemainingRecoverableGas = remainingGas;
            RemainingRecoverableNgl = remainingNgl;
            RemainingRecoverableCondensate = remainingCondensate;
            RemainingRecoverableOilEquiv = remainingOilEquiv;
            // dateUpdated comes before dateSyncNpd, and both are DateTime, so swapping them is not
            // caught either.
            DateUpdated = dateUpdated;
            DateSyncNpd = dateSyncNpd;
        }
    }
}
