/*
 * Holds one company's remaining oil, gas, NGL, condensate and oil-equivalent volumes in one field,
 * together with its share and the registry ids and dates of the record. The constructor sets every
 * value once and the properties are get-only, so an instance never changes after it is built.
 */
using System;

namespace Dorvorio.Models.NPD.Companies
{
    /// <summary>
    /// A company's share of the remaining reserves in one field.
    /// </summary>
    public class CompanyReserve : ICompanyReserve
    {
        public string CompanyName { get; }
        public string FieldName { get; }
        public double RemainingOil { get; }
        public double RemainingGas { get; }
        public double RemainingNgl { get; }
        public double RemainingCondensate { get; }
        public double RemainingOilEquiv { get; }
        public DateTime OfficialEstimationDate { get; }
        public double CompanyShare { get; }
        public int NpdIdField { get; }
        public int NpdIdCompany { get; }
        public DateTime DateSyncNpd { get; }

        /// <summary>
        /// Takes the field name before the company name, as the CSV reader passes them.
        /// </summary>
        public CompanyReserve(string fieldName, string companyName, double remainingOil, double remainingGas,
            double remainingNgl, double remainingCondensate, double remainingOilEquiv,
            DateTime officialEstimationDate, double companyShare, int npdIdField, int npdIdCompany,
            DateTime dateSyncNpd)
        {
            // The constructor takes fieldName first, while the properties list CompanyName first.
            // Both are strings, so swapping the two arguments compiles but mixes up field and
            // company.
            FieldName = fieldName;
            CompanyName = companyName;
            RemainingOil = remainingOil;
            RemainingGas = remainingGas;
            RemainingNgl = remainingNgl;
            RemainingCondensate = remainingCondensate;
            RemainingOilEquiv = remainingOilEquiv;
            OfficialEstimationDate = officialEstimationDate;
            CompanyShare = companyShare;
            NpdIdField = npdIdField;
            NpdIdCompany = npdIdCompany;
            DateSyncNpd = dateSyncNpd;
        }
    }
}
