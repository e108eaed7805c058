/*
 * Holds one immutable licensee row for a field, set once by the constructor: the owner, the
 * licensee company, their shares and the periods they apply. CompareTo sorts licensees by licence
 * start date and puts the larger company share first on equal dates.
 */
using System;

namespace Dorvorio.Models.NPD.Fields
{
    /// <summary>
    /// A company's licensee share in a field over a period.
    /// </summary>
    public class FieldLicensee : IFieldLicensee
    {
        public string FieldName { get; }
        public string OwnerName { get; }
        public string OwnerKind { get; }
        public DateTime OwnerFrom { get; }
        public DateTime OwnerTo { get; }
        public DateTime LicenseeFrom { get; }
        public DateTime LicenseeTo { get; }
        public string LicenseeCompany { get; }
        public double CompanyShare { get; }
        /// <summary>
        /// SdfiShare is kept apart from CompanyShare and plays no part in the ordering.
        /// </summary>
        public double SdfiShare { get; }
        public string FieldId { get; }
        public string CompanyId { get; }
        public DateTime LicenseeDateUpdated { get; }
        public DateTime DateSyncNpd { get; }

        public FieldLicensee(string fieldName, string ownerName, string ownerKind, DateTime ownerFrom,
            DateTime ownerTo, DateTime licenseeFrom, DateTime licenseeTo, string licenseeCompany,
            double companyShare, double sdfiShare, string fieldId, string companyId,
            DateTime licenseeDateUpdated, DateTime dateSyncNpd)
        {
            FieldName = fieldName;
            OwnerName = ownerName;
            OwnerKind = ownerKind;
            OwnerFrom = ownerFrom;
            OwnerTo = ownerTo;
            LicenseeFrom = licenseeFrom;
            LicenseeTo = licenseeTo;
            LicenseeCompany = licenseeCompany;
            CompanyShare = companyShare;
            SdfiShare = sdfiShare;
            FieldId = fieldId;
            CompanyId = companyId;
            LicenseeDateUpdated = licenseeDateUpdated;
            DateSyncNpd = dateSyncNpd;
        }

        /// <summary>
        /// Orders by licence start, then by the larger company share first.
        /// </summary>
        public int CompareTo(IFieldLicensee other)
        {
            // Any instance sorts after null, so null entries come first in an ascending sort.
            if (other == null)
            {
                return 1;
            }
            int byFrom = LicenseeFrom.CompareTo(other.LicenseeFrom);
            // The share comparison is reversed to sort descending. With equal start dates, this
            // share 30 and other share 50, 50.CompareTo(30) is 1, so this row sorts after the
            // other.
            return byFrom != 0 ? byFrom : other.CompanyShare.CompareTo(CompanyShare);
        }
    }
}
