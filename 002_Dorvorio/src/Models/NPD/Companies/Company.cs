/*
 * Holds one company row of the public registry as read-only properties, set once through a
 * constructor, with reserve shares kept in a private list. Callers read reserves only through the
 * two lookup methods: one returns a copy of the list, the other returns a single entry matched by
 * field name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dorvorio.Models.NPD.Companies
{
    /// <summary>
    /// A company from the public registry, with its reserve shares (none are attached when read from the CSV).
    /// </summary>
    public class Company : ICompany
    {
        /// <summary>
        /// Reserve shares of this company; the list object itself is never handed out.
        /// </summary>
        private readonly List<ICompanyReserve> _reserves = new List<ICompanyReserve>();

        public string CompanyLongName { get; }
        public string CompanyShortName { get; }
        public int OrganizationNumber { get; }
        public string NationCode { get; }
        public string SurveyPrefix { get; }
        public int NpdIdCompany { get; }
        public string CurrentlyLicenceOperator { get; }
        public string FormerLicenceOperator { get; }
        public string CurrentlyLicenceLicencee { get; }
        public string FormerLicenceLicencee { get; }
        public DateTime DateSyncNpd { get; }

        /// <summary>
        /// A blank company, given for names that are not loaded.
        /// </summary>
        public Company()
        {
            // Only the two names become empty strings. Every other string property stays null, the
            // numbers are 0 and DateSyncNpd is default(DateTime).
            CompanyLongName = string.Empty;
            CompanyShortName = string.Empty;
        }

        /// <summary>
        /// A company with the registry columns; the organisation number comes first.
        /// </summary>
        public Company(int organizationNumber, string companyLongName, string companyShortName, string nationCode,
            string surveyPrefix, int npdIdCompany, string currentlyLicenceOperator, string formerLicenceOperator,
            string currentlyLicenceLicencee, string formerLicenceLicencee, DateTime dateSyncNpd)
        {
            OrganizationNumber = organizationNumber;
            CompanyLongName = companyLongName;
            CompanyShortName = companyShortName;
            NationCode = nationCode;
            SurveyPrefix = surveyPrefix;
            NpdIdCompany = npdIdCompany;
            CurrentlyLicenceOperator = currentlyLicenceOperator;
            FormerLicenceOperator = formerLicenceOperator;
            CurrentlyLicenceLicencee = currentlyLicenceLicencee;
            FormerLicenceLicencee = formerLicenceLicencee;
            DateSyncNpd = dateSyncNpd;
        }

        public List<ICompanyReserve> GetCompanyReserves()
        {
            // A new list on each call, so a caller that adds or removes entries leaves this
            // company's reserves unchanged.
            return new List<ICompanyReserve>(_reserves);
        }

        public ICompanyReserve GetCompanyReserveForField(string fieldName)
        {
            // Compares field names with case-sensitive ordinal equality. If several reserves share
            // the name, the first one added wins; if none matches, the result is null.
            return _reserves.FirstOrDefault(r => r.FieldName == fieldName);
        }
    }
}
