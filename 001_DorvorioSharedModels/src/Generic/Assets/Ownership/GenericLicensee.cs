namespace Dorvorio.Shared.Models.Generic.Assets.Ownership;

using System;
using Newtonsoft.Json;

/// <summary>
/// Licensee with a company share and an active date range. Both constructors only assign, so the
/// share and dates are never checked here.
/// </summary>
public class GenericLicensee : ILicensee
{
    
     /// <summary>
     /// Newtonsoft uses this constructor on deserialization because the properties have no setters.
     /// </summary>
     [JsonConstructor]
    public GenericLicensee(string companyName, double companyShare, DateTime fromDate, DateTime toDate)
    {
        CompanyName = companyName;
        CompanyShare = companyShare;
        FromDate = fromDate;
        ToDate = toDate;
    }
    
    /// <summary>
    /// Constructor used when creating a new licensee.
    /// </summary>
    public GenericLicensee(string companyName, double companyShare)
    {
        CompanyName = companyName;
        CompanyShare = companyShare;
        // A new licensee is open-ended: MinValue to MaxValue spans every date.
        FromDate = DateTime.MinValue;
        ToDate = DateTime.MaxValue;
    }

    /// <summary>
    /// A licensee read from wire form (company and share), open-ended like a new one.
    /// </summary>
    public GenericLicensee(Dorvorio.Shared.Models.API.Content.Ownership.GenericLicenseeDto dto) : this(dto.CompanyName, dto.CompanyShare)
    {
    }

    public string CompanyName { get; }
    public double CompanyShare { get; }
    public DateTime FromDate { get; }
    public DateTime ToDate { get; }
}
