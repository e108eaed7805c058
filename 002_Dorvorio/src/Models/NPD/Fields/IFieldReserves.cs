/*
 * A field's original and remaining recoverable volumes for each product, plus update and sync
 * dates. Each product appears twice, once as an original and once as a remaining amount, so what
 * has been produced so far is original minus remaining, for example 10.0 original and 4.0
 * remaining oil leaves 6.0.
 */
using System;

namespace Dorvorio.Models.NPD.Fields
{
    public interface IFieldReserves
    {
        string FieldName { get; }
        double OriginalRecoverableOil { get; }
        double OriginalRecoverableGas { get; }
        double OriginalRecoverableNgl { get; }
        double OriginalRecoverableCondensate { get; }
        double OriginalRecoverableOilEquiv { get; }
        double RemainingRecoverableOil { get; }
        double RemainingRecoverableGas { get; }
        double RemainingRecoverableNgl { get; }
        double RemainingRecoverableCondensate { get; }
        double RemainingRecoverableOilEquiv { get; }
        DateTime DateUpdated { get; }
        DateTime DateSyncNpd { get; }
    }
}
