using System;
using Dorvorio.Shared.Models.Generic.Currency;

namespace Dorvorio.Models.NPD.Fields
{
    /// <summary>
    /// A field's net present value before tax balance and its tax balance; Npv is their sum.
    /// </summary>
    public class FieldTaxBalance : IFieldTaxBalance
    {
        public string FieldName { get; }
        public double Npv => NpvExTaxBalance + TaxBalance;
        public double NpvExTaxBalance { get; }
        public double TaxBalance { get; }
        public CurrencyType CurrencyType { get; }
        public DateTime DateUpdated { get; }

        /// <summary>
        /// Takes the balance before the value, as the CSV reader passes them.
        /// </summary>
        public FieldTaxBalance(string fieldName, double taxBalance, double npvExTaxBalance,
            CurrencyType currencyType, DateTime dateUpdated)
        {
            FieldName = fieldName;
            TaxBalance = taxBalance;
            NpvExTaxBalance = npvExTaxBalance;
            CurrencyType = currencyType;
            DateUpdated = dateUpdated;
        }
    }
}
