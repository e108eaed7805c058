/*
 * Contract for cash flow series held as parallel lists: one time list and eight base-case value
 * lists covering opex, capex, abex, expex, tax payable, post-tax cash flow, revenue and summary.
 * Values arrive either one row at a time through AddValues or as whole series through the setters.
 */
using System.Collections.Generic;

namespace Dorvorio.Shared.Models.ProductionProfiles;

public interface ICashFlowValues
{
    List<int> TimeValues { get; }
    List<double> OpexValuesBase { get; }
    List<double> CapexValuesBase { get; }
    List<double> AbexValuesBase { get; }
    List<double> ExpexValuesBase { get; }
    List<double> TaxPayableValuesBase { get; }
    List<double> PostTaxCashFlowValuesBase { get; }
    List<double> RevenueValuesBase { get; }
    List<double> SummaryValuesBase { get; }

    void AddValues(
        int timeValue,
        double opexValue,
        double capexValue,
        double abexValue,
        double expexValue,
        double taxPayableValue,
        double postTaxCashFlowValue,
        double revenueValue,
        double summaryValue
    );

    /// <summary>
    /// No member here replaces TimeValues, so each list passed to a setter has to follow the order
    /// of the existing time list.
    /// </summary>
    void SetOpexValues(List<double> values);
    void SetCapexValues(List<double> values);
    void SetAbexValues(List<double> values);
    void SetExpexValues(List<double> values);
    void SetTaxPayableValues(List<double> values);
    void SetPostTaxCashFlowValues(List<double> values);
    void SetRevenueValues(List<double> values);
    void SetSummaryValues(List<double> values);
}
