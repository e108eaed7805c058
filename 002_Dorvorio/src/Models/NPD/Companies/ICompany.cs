/*
 * Read-only description of an NPD company: names, organisation number, nation code, survey prefix,
 * NPD id, operator and licensee texts, and its sync date. Reserves are not held as properties;
 * they are fetched through GetCompanyReserves or, for one field, GetCompanyReserveForField, which
 * takes a field name.
 */
using System;
using System.Collections.Generic;

namespace Dorvorio.Models.NPD.Companies
{
    public interface ICompany
    {
        string CompanyLongName { get; }
        string CompanyShortName { get; }
        int OrganizationNumber { get; }
        string NationCode { get; }
        string SurveyPrefix { get; }
        int NpdIdCompany { get; }
        string CurrentlyLicenceOperator { get; }
        string FormerLicenceOperator { get; }
        string CurrentlyLicenceLicencee { get; }
        string FormerLicenceLicencee { get; }
        DateTime DateSyncNpd { get; }

        List<ICompanyReserve> GetCompanyReserves();
        ICompanyReserve GetCompanyReserveForField(string fieldName);
    }

}
