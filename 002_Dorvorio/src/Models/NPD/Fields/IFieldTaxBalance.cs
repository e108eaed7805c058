using System;
using Dorvorio.Shared.Models.Generic.Currency;

namespace Dorvorio.Models.NPD.Fields
{
    /// <summary>
    /// A field's NPV with and without tax balance, the tax balance itself, and the currency of
    /// these figures.
    /// </summary>
    public interface IFieldTaxBalance
    {
        string FieldName { get; }
        double Npv { get; }
        double NpvExTaxBalance { get; }
        double TaxBalance { get; }
        CurrencyType CurrencyType { get; }
        DateTime DateUpdated { get; }
    }
}
