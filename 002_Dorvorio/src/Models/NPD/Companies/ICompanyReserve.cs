/*
 * One company's remaining reserves in one field, each product as a double, plus the company share,
 * NPD ids and dates.
 */
using System;

namespace Dorvorio.Models.NPD.Companies
{
    public interface ICompanyReserve
    {
        string CompanyName { get; }
        string FieldName { get; }
        double RemainingOil { get; }
        double RemainingGas { get; }
        double RemainingNgl { get; }
        double RemainingCondensate { get; }
        double RemainingOilEquiv { get; }
        DateTime OfficialEstimationDate { get; }
        /// <summary>
        /// CompanyShare sits beside the remaining volumes, so any weighting by share is left to the
        /// consumer.
        /// </summary>
        double CompanyShare { get; }
        int NpdIdField { get; }
        int NpdIdCompany { get; }
        DateTime DateSyncNpd { get; }
    }
}
