using System;

namespace Dorvorio.Shared.Models.Generic.Assets.Ownership
{
    /// <summary>
    /// A company's share in an asset over a period.
    /// </summary>
    public interface ILicensee
    {
        string CompanyName { get; }
        double CompanyShare { get; }
        DateTime FromDate { get; }
        DateTime ToDate { get; }
    }
}
