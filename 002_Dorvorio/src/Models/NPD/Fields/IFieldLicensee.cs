/*
 * A comparable record of one licensee company in a field, holding the owner and licensee date
 * ranges, the company share and SDFI share as doubles, and the update and sync dates. FieldId and
 * CompanyId are strings here, while other NPD types here hold such ids as ints.
 */
using System;

namespace Dorvorio.Models.NPD.Fields
{
    public interface IFieldLicensee : IComparable<IFieldLicensee>
    {
        string FieldName { get; }
        string OwnerName { get; }
        string OwnerKind { get; }
        DateTime OwnerFrom { get; }
        DateTime OwnerTo { get; }
        DateTime LicenseeFrom { get; }
        DateTime LicenseeTo { get; }
        string LicenseeCompany { get; }
        double CompanyShare { get; }
        double SdfiShare { get; }
        string FieldId { get; }
        string CompanyId { get; }
        DateTime LicenseeDateUpdated { get; }
        DateTime DateSyncNpd { get; }
    }
}
