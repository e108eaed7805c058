/*
 * Stores a cash-flow profile as parallel lists: TimeValues plus eight base series, where index i
 * of every series belongs to TimeValues[i]. AddValues keeps that alignment by appending one entry
 * to all nine lists in a single call. The Set methods swap out one series wholesale and leave the
 * others, including TimeValues, untouched. The class does no arithmetic; it only gathers the lists
 * and hands them out.
 */
using System.Collections.Generic;

namespace Dorvorio.Shared.Models.ProductionProfiles;

public class CashFlowValues: ICashFlowValues
{
    /// <summary>
    /// Get-only, so after construction the list object can't be replaced; times change only through
    /// AddValues or by mutating the list itself.
    /// </summary>
    public List< int > TimeValues { get; }
    public List< double > OpexValuesBase { get; private set; }
    public List< double > CapexValuesBase { get; private set; }
    public List< double > AbexValuesBase { get; private set; }
    public List< double > ExpexValuesBase { get; private set; }
    public List< double > TaxPayableValuesBase { get; private set; }

    public List< double > PostTaxCashFlowValuesBase { get; private set; }

    public List< double > RevenueValuesBase { get; private set; }
    public List< double > SummaryValuesBase { get; private set; }

    /// <summary>
    /// Starts every list empty so AddValues can append straight away.
    /// </summary>
    public CashFlowValues()
    {
        TimeValues                = new List< int >();
        OpexValuesBase            = new List< double >();
        CapexValuesBase           = new List< double >();
        AbexValuesBase            = new List< double >();
        ExpexValuesBase           = new List< double >();
        TaxPayableValuesBase      = new List< double >();
        PostTaxCashFlowValuesBase = new List< double >();
        RevenueValuesBase         = new List< double >();
        SummaryValuesBase         = new List< double >();
    }

    /// <summary>
    /// Keeps the passed lists by reference rather than copying them, so the caller and this object
    /// see each other's changes; nothing checks that the lengths match or that the arguments are
    /// non-null.
    /// </summary>
    public CashFlowValues( List< int > timeValues
                         , List< double > opexValuesBase
                         , List< double > capexValuesBase
                         , List< double > abexValuesBase
                         , List< double > expexValuesBase
                         , List< double > taxPayableValuesBase
                         , List< double > postTaxCashFlowValuesBase
                         , List< double > revenueValuesBase
                         , List< double > summaryValuesBase )
    {
        TimeValues                = timeValues;
        OpexValuesBase            = opexValuesBase;
        CapexValuesBase           = capexValuesBase;
        AbexValuesBase            = abexValuesBase;
        ExpexValuesBase           = expexValuesBase;
        TaxPayableValuesBase      = taxPayableValuesBase;
        PostTaxCashFlowValuesBase = postTaxCashFlowValuesBase;
        RevenueValuesBase         = revenueValuesBase;
        SummaryValuesBase         = summaryValuesBase;
    }

    /// <summary>
    /// Appends one row: for example, AddValues(2025, 10, 5, 0, 0, 1, 4, 20, 4) gives each list one
    /// more entry, at the same index as 2025 in TimeValues.
    /// </summary>
    public void AddValues( int    timeValue
                         , double opexValue
                         , double capexValue
                         , double abexValue
                         , double expexValue
                         , double taxPayableValue
                         , double postTaxCashFlowValue
                         , double revenueValue
                         , double summaryValue )
    {
        TimeValues.Add( timeValue );
        OpexValuesBase.Add( opexValue );
        CapexValuesBase.Add( capexValue );
        AbexValuesBase.Add( abexValue );
        ExpexValuesBase.Add( expexValue );
        TaxPayableValuesBase.Add( taxPayableValue );
        PostTaxCashFlowValuesBase.Add( postTaxCashFlowValue );
        RevenueValuesBase.Add( revenueValue );
        SummaryValuesBase.Add( summaryValue );
    }

    /// <summary>
    /// Replaces the series by reference with no length check, so the caller must pass one value per
    /// entry in TimeValues to keep rows aligned; the other Set methods below behave the same way.
    /// </summary>
    public void SetOpexValues( List< double > values )
    {
        OpexValuesBase = values;
    }

    public void SetCapexValues( List< double > values )
    {
        CapexValuesBase = values;
    }

    public void SetAbexValues( List< double > values )
    {
        AbexValuesBase = values;
    }

    public void SetExpexValues( List< double > values )
    {
        ExpexValuesBase = values;
    }

    public void SetTaxPayableValues( List< double > values )
    {
        TaxPayableValuesBase = values;
    }

    public void SetPostTaxCashFlowValues( List< double > values )
    {
        PostTaxCashFlowValuesBase = values;
    }

    public void SetRevenueValues( List< double > values )
    {
        RevenueValuesBase = values;
    }

    public void SetSummaryValues( List< double > values )
    {
        SummaryValuesBase = values;
    }
}
