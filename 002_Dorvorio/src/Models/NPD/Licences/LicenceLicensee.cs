using System;

namespace Dorvorio.Models.NPD.Licences
{
    /// <summary>
    /// A company's share in a production licence, and its operatorship if it has one.
    /// </summary>
    public class LicenceLicensee : ILicenceLicensee
    {
        public string ProductionLicence { get; }
        public DateTime DateLicenseeValidFrom { get; }
        public DateTime DateLicenseeValidTo { get; }
        public string CompanyLongName { get; }
        public double Interest { get; }
        public double SDFI { get; }
        public DateTime DateOperatorFrom { get; }
        public DateTime DateOperatorTo { get; }
        public DateTime DateUpdated { get; }
        public DateTime DateSynchNpd { get; }

        /// <summary>
        /// True when the row has an operator period that has not ended (a blank end is open).
        /// </summary>
        public bool IsOperator => DateOperatorFrom != Licence.DATE_NOT_SPECIFIED && DateOperatorTo >= DateTime.Now;

        public LicenceLicensee(string productionLicence, DateTime dateLicenseeValidFrom,
            DateTime dateLicenseeValidTo, string companyLongName, double interest, double sdfi,
            DateTime dateOperatorFrom, DateTime dateOperatorTo, DateTime dateUpdated, DateTime dateSynchNpd)
        {
            ProductionLicence = productionLicence;
            DateLicenseeValidFrom = dateLicenseeValidFrom;
            DateLicenseeValidTo = dateLicenseeValidTo;
            CompanyLongName = companyLongName;
            Interest = interest;
            SDFI = sdfi;
            DateOperatorFrom = dateOperatorFrom;
            DateOperatorTo = dateOperatorTo;
            DateUpdated = dateUpdated;
            DateSynchNpd = dateSynchNpd;
        }
    }
}
