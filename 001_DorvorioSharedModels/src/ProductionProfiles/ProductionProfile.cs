/*
 * Models one imported production profile: metadata about where it came from and which asset and
 * set it belongs to, plus three value containers for production, cash flow and emissions, each
 * with its own time list. The Add and Set methods forward to those containers and then call
 * MarkModified on AuditInfo when it is not null, so data and metadata changes made through the
 * methods update the audit record. CaseName, with its public setter, bypasses that. Readers use
 * GetFullTimeRange and the HasData checks to see which kinds of data are present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Shared.Models.Generic.Assets;
using Dorvorio.Shared.Models.Generic.AuditInfo;
using Dorvorio.Shared.Models.Generic.Currency;
using Dorvorio.Shared.Models.Generic.Time;
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Shared.Models.ProductionProfiles;

public class ProductionProfile: IProductionProfile, IAuditable
{
    /// <summary>
    /// The four reference fields name the asset the profile is attached to; after construction they
    /// change only through AssignAsset.
    /// </summary>
    public string ReferenceContentType { get; private set; }
    public Guid ReferenceContentId { get; private set; }
    public string ReferenceDataType { get; private set; }
    public string ReferenceContentName { get; private set; }
    /// <summary>
    /// Source, file name and sheet name are set once in the constructor and never change.
    /// </summary>
    public string Source { get; }
    public string OriginalFileName { get; }
    public string SheetName { get; }
    /// <summary>
    /// Parsed from SheetName on every read rather than stored; see GetSheetNumber for the rule and
    /// the -1 result.
    /// </summary>
    public int SheetNumber => GetSheetNumber();
    public string Name { get; private set; }
    public Guid ContentId { get; private set; }
    /// <summary>
    /// Holds the ContentId of the owning set; the first and shortest constructors leave it at its
    /// default until AssignProfileSet runs.
    /// </summary>
    public Guid ProfileSet { get; private set; }
    public TimeUnit TimeUnit { get; }
    public CurrencyCode Currency { get; private set; }
    public CurrencyUnit CurrencyUnit { get; private set; }
    public ResourceClass ResourceClass { get; private set; }
    public ProjectCategory ProjectCategory { get; private set; }
    /// <summary>
    /// The container properties are get-only, so they can't be pointed at other containers after
    /// construction; only the containers' contents change.
    /// </summary>
    public IProductionValues ProductionValues { get; }
    public ICashFlowValues CashFlowValues { get; }
    public IEmissionValues EmissionValues { get; }
    public AuditInfo AuditInfo { get; }
    /// <summary>
    /// The case (for example low, base or high) the profile gives within its profile set; null
    /// when the set is not split into cases.
    /// </summary>
    public string CaseName { get; set; }

    /// <summary>
    /// Creates empty production, cash-flow and emission containers and leaves ProfileSet unset;
    /// auditInto may be null, and the mutators tolerate that by skipping MarkModified.
    /// </summary>
    public ProductionProfile( string            referenceContentType
                            , Guid              referenceContentId
                            , string            referenceDataType
                            , string            referenceContentName
                            , string            source
                            , string            originalFileName
                            , string            sheetName
                            , string            name
                            , TimeUnit          timeUnit
                            , CurrencyCode      currency
                            , CurrencyUnit      currencyUnit
                            , ResourceClass     resourceClass
                            , ProjectCategory   projectCategory
                            , AuditInfo  auditInto
                            , Guid              contentId )
    {
        ReferenceContentType = referenceContentType;
        ReferenceContentId   = referenceContentId;
        ReferenceDataType    = referenceDataType;
        ReferenceContentName = referenceContentName;
        Source               = source;
        OriginalFileName     = originalFileName;
        SheetName            = sheetName;
        Name                 = name;
        TimeUnit             = timeUnit;
        ResourceClass        = resourceClass;
        ProjectCategory      = projectCategory;
        CurrencyUnit         = currencyUnit;
        Currency             = currency;
        ProductionValues     = new ProductionValues();
        CashFlowValues       = new CashFlowValues();
        EmissionValues       = new EmissionValues();
        AuditInfo            = auditInto;
        ContentId            = contentId;
    }

    /// <summary>
    /// Adopts caller-built containers by reference, so values loaded elsewhere become the profile's
    /// data without copying.
    /// </summary>
    public ProductionProfile( string          referenceContentType
                            , Guid            referenceContentId
                            , string          referenceDataType
                            , string          referenceContentName
                            , string          source
                            , string          originalFileName
                            , string          sheetName
                            , string          name
                            , Guid            profileSet
                            , ProductionValues productionValues
                            , CashFlowValues   cashFlowValues
                            , EmissionValues   emissionValues
                            , TimeUnit        timeUnit
                            , CurrencyCode    currency
                            , CurrencyUnit    currencyUnit
                            , ResourceClass   resourceClass
                            , ProjectCategory projectCategory
                            , AuditInfo       auditInto
                            , Guid            contentId )
    {
        ReferenceContentType = referenceContentType;
        ReferenceContentId   = referenceContentId;
        ReferenceDataType    = referenceDataType;
        ReferenceContentName = referenceContentName;
        Source               = source;
        OriginalFileName     = originalFileName;
        SheetName            = sheetName;
        Name                 = name;
        ProfileSet           = profileSet;
        TimeUnit             = timeUnit;
        ResourceClass        = resourceClass;
        ProjectCategory      = projectCategory;
        CurrencyUnit         = currencyUnit;
        Currency             = currency;
        ProductionValues     = productionValues;
        CashFlowValues       = cashFlowValues;
        EmissionValues       = emissionValues;
        AuditInfo            = auditInto;
        ContentId            = contentId;
    }

    /// <summary>
    /// Fills the reference fields with the text "Not set" and Guid.Empty, and creates a fresh
    /// AuditInfo stamped with DateTime.Now, the current local time; AssignAsset overwrites the four
    /// reference fields later.
    /// </summary>
    public ProductionProfile( string          source
                            , string          originalFileName
                            , string          sheetName
                            , string          name
                            , TimeUnit        timeUnit
                            , CurrencyCode    currency
                            , CurrencyUnit    currencyUnit
                            , ResourceClass   resourceClass
                            , ProjectCategory projectCategory
                            , Guid            contentId ):
        this( "Not set"
            , Guid.Empty
            , "Not set"
            , "Not set"
            , source
            , originalFileName
            , sheetName
            , name
            , timeUnit
            , currency
            , currencyUnit
            , resourceClass
            , projectCategory
            , new AuditInfo( "Not set", DateTime.Now, DateTime.Now, "Not set" )
            , contentId )
    {
    }

    /// <summary>
    /// Merges the three time lists with Enumerable.Union, which drops duplicates and keeps
    /// first-seen order without sorting. For example, production [2024, 2025], cash flow [2025,
    /// 2026] and emissions [2023] give [2024, 2025, 2026, 2023].
    /// </summary>
    public List< int > GetFullTimeRange()
    {
        return ProductionValues.TimeValues.Union( CashFlowValues.TimeValues ).Union( EmissionValues.TimeValues ).ToList();
    }

    /// <summary>
    /// True as soon as any container has at least one time entry, whatever its value lists hold.
    /// </summary>
    public bool HasData()
    {
        return ProductionValues.TimeValues.Any() || CashFlowValues.TimeValues.Any() || EmissionValues.TimeValues.Any();
    }

    /// <summary>
    /// Needs both time entries and at least one non-empty series; only the base lists and summary
    /// are checked, so values held only in the oil or gas low and high lists do not count.
    /// </summary>
    public bool HasProductionData()
    {
        if( !ProductionValues.TimeValues.Any() )
            return false;
        return ProductionValues.OilValuesBase.Any() || ProductionValues.GasValuesBase.Any() || ProductionValues.CondensateValuesBase.Any() || ProductionValues.NglValuesBase.Any() || ProductionValues.WaterValuesBase.Any() || ProductionValues.SummaryValuesBase.Any();
    }

    /// <summary>
    /// Same rule as HasProductionData, applied to the eight cash-flow series: time entries first,
    /// then any series with at least one value.
    /// </summary>
    public bool HasCashFlowData()
    {
        if( !CashFlowValues.TimeValues.Any() )
            return false;
        return CashFlowValues.CapexValuesBase.Any() || CashFlowValues.OpexValuesBase.Any() || CashFlowValues.AbexValuesBase.Any() || CashFlowValues.ExpexValuesBase.Any() || CashFlowValues.TaxPayableValuesBase.Any() || CashFlowValues.PostTaxCashFlowValuesBase.Any() || CashFlowValues.RevenueValuesBase.Any() || CashFlowValues.SummaryValuesBase.Any();
    }

    /// <summary>
    /// Emission variant: requires time entries and a non-empty CO2 or NOx list.
    /// </summary>
    public bool HasEmissionsData()
    {
        if( !EmissionValues.TimeValues.Any() )
            return false;
        return EmissionValues.Co2DischargeTotal.Any() || EmissionValues.NoxDischargeTotal.Any();
    }

    /// <summary>
    /// Copies the four reference fields from the asset; ReferenceDataType is stored as the string
    /// from ToString, so later comparisons are against that text.
    /// </summary>
    public void AssignAsset( IContentReference asset )
    {
        ReferenceContentName = asset.ReferenceContentName;
        ReferenceContentId   = asset.ReferenceContentId;
        ReferenceContentType = asset.ReferenceContentType;
        ReferenceDataType    = asset.ReferenceDataType.ToString();
        // The null check lets profiles built with a null AuditInfo be edited without throwing;
        // every changing method below repeats it.
        if( AuditInfo != null ) AuditInfo.MarkModified();
    }

    /// <summary>
    /// Links the profile to a set by storing only the set's ContentId; the set object itself is not
    /// kept.
    /// </summary>
    public void AssignProfileSet( IMetaDataSet set )
    {
        ProfileSet = set.ContentId;
        if( AuditInfo != null ) AuditInfo.MarkModified();
    }

    public void UpdateName( string name )
    {
        Name = name;
        if( AuditInfo != null ) AuditInfo.MarkModified();
    }

    /// <summary>
    /// Replaces the profile's own identity; ProfileSet and the reference fields stay as they were.
    /// </summary>
    public void UpdateContentId( Guid newContentId )
    {
        ContentId = newContentId;
        if( AuditInfo != null ) AuditInfo.MarkModified();
    }

    public void UpdateCurrency( CurrencyCode currency )
    {
        Currency = currency;
        if( AuditInfo != null ) AuditInfo.MarkModified();
    }

    public void UpdateCurrencyUnit( CurrencyUnit unit )
    {
        CurrencyUnit = unit;
        if( AuditInfo != null ) AuditInfo.MarkModified();
    }

    public void UpdateResourceClass( ResourceClass rc )
    {
        ResourceClass = rc;
        if( AuditInfo != null ) AuditInfo.MarkModified();
    }

    public void UpdateProjectCategory( ProjectCategory projectCategory )
    {
        ProjectCategory = projectCategory;
        if( AuditInfo != null ) AuditInfo.MarkModified();
    }

    /// <summary>
    /// Forwards to the base-only AddValues, so the oil and gas low and high series don't grow and
    /// fall one entry further behind the time list with each call.
    /// </summary>
    public void AddProductionValues( int    timeValues
                                   , double oilValueBase
                                   , double gasValueBase
                                   , double condValueBase
                                   , double nglValueBase
                                   , double waterValueBase
                                   , double summaryValueBase )
    {
        ProductionValues.AddValues( timeValues
                                  , oilValueBase
                                  , gasValueBase
                                  , condValueBase
                                  , nglValueBase
                                  , waterValueBase
                                  , summaryValueBase );
        if( AuditInfo != null ) AuditInfo.MarkModified();
    }

    /// <summary>
    /// Forwards to the full AddValues, appending to all eleven production lists; the arguments give
    /// oil low, base and high, then gas low, base and high, before condensate, NGL, water and
    /// summary.
    /// </summary>
    public void AddProductionValues( int    timeValue
                                   , double oilValueLow
                                   , double oilValueBase
                                   , double oilValueHigh
                                   , double gasValueLow
                                   , double gasValueBase
                                   , double gasValueHigh
                                   , double condValue
                                   , double nglValue
                                   , double waterValueBase
                                   , double summaryValue )
    {
        ProductionValues.AddValues( timeValue
                                  , oilValueLow
                                  , oilValueBase
                                  , oilValueHigh
                                  , gasValueLow
                                  , gasValueBase
                                  , gasValueHigh
                                  , condValue
                                  , nglValue
                                  , waterValueBase
                                  , summaryValue );
        if( AuditInfo != null ) AuditInfo.MarkModified();
    }

    /// <summary>
    /// Swaps only the oil base list; the three-list overload below replaces low, base and high
    /// together, and neither checks lengths against the time values.
    /// </summary>
    public void SetOilValues( List< double > oilValuesBase )
    {
        ProductionValues.SetOilValuesBase( oilValuesBase );
        if( AuditInfo != null ) AuditInfo.MarkModified();
    }

    public void SetOilValues( List< double > valuesLow, List< double > valuesBase, List< double > valuesHigh )
    {
        ProductionValues.SetOilValues( valuesLow, valuesBase, valuesHigh );
        if( AuditInfo != null ) AuditInfo.MarkModified();
    }

    public void SetGasValues( List< double > gasValuesBase )
    {
        ProductionValues.SetGasValuesBase( gasValuesBase );
        if( AuditInfo != null ) AuditInfo.MarkModified();
    }

    public void SetGasValues( List< double > valuesLow, List< double > valuesBase, List< double > valuesHigh )
    {
        ProductionValues.SetGasValues( valuesLow, valuesBase, valuesHigh );
        if( AuditInfo != null ) AuditInfo.MarkModified();
    }

    public void SetCondensateValues( List< double > condValuesBase )
    {
        ProductionValues.SetCondensateValues( condValuesBase );
        if( AuditInfo != null ) AuditInfo.MarkModified();
    }

    public void SetNglValues( List< double > nglValuesBase )
    {
        ProductionValues.SetNglValues( nglValuesBase );
        if( AuditInfo != null ) AuditInfo.MarkModified();
    }

    public void SetWaterValues( List< double > waterValuesBase )
    {
        ProductionValues.SetWaterValues( waterValuesBase );
        if( AuditInfo != null ) AuditInfo.MarkModified();
    }

    /// <summary>
    /// Replaces the whole production summary series by reference; nothing is appended.
    /// </summary>
    public void SetAddProductionSummaryValues( List< double > summaryValuesBase )
    {
        ProductionValues.SetSummaryValues( summaryValuesBase );
        if( AuditInfo != null ) AuditInfo.MarkModified();
    }

    /// <summary>
    /// Appends one cash-flow row; the cash-flow container keeps its own time list, separate from
    /// the production one, so the two time lists can differ, and GetFullTimeRange merges them.
    /// </summary>
    public void AddCashFlowValues( int    timeValue
                                 , double opexValueBase
                                 , double capexValueBase
                                 , double abexValueBase
                                 , double expexValueBase
                                 , double taxPayableValueBase
                                 , double postTaxCashFlowValueBase
                                 , double revenueValueBase
                                 , double summaryValueBase )
    {
        CashFlowValues.AddValues( timeValue
                                , opexValueBase
                                , capexValueBase
                                , abexValueBase
                                , expexValueBase
                                , taxPayableValueBase
                                , postTaxCashFlowValueBase
                                , revenueValueBase
                                , summaryValueBase );
        if( AuditInfo != null ) AuditInfo.MarkModified();
    }

    /// <summary>
    /// Each cash-flow Set method replaces one series in the cash-flow container and leaves its time
    /// list alone, so the list passed should have one value per existing cash-flow time entry.
    /// </summary>
    public void SetOpexValues( List< double > opexValuesBase )
    {
        CashFlowValues.SetOpexValues( opexValuesBase );
        if( AuditInfo != null ) AuditInfo.MarkModified();
    }

    public void SetCapexValues( List< double > capexValuesBase )
    {
        CashFlowValues.SetCapexValues( capexValuesBase );
        if( AuditInfo != null ) AuditInfo.MarkModified();
    }

    public void SetAbexValues( List< double > abexValuesBase )
    {
        CashFlowValues.SetAbexValues( abexValuesBase );
        if( AuditInfo != null ) AuditInfo.MarkModified();
    }

    public void SetExpexValues( List< double > expexValuesBase )
    {
        CashFlowValues.SetExpexValues( expexValuesBase );
        if( AuditInfo != null ) AuditInfo.MarkModified();
    }

    public void SetTaxPayableValues( List< double > taxPayableValuesBase )
    {
        CashFlowValues.SetTaxPayableValues( taxPayableValuesBase );
        if( AuditInfo != null ) AuditInfo.MarkModified();
    }

    /// <summary>
    /// Replaces the post-tax series only; the summary series is not recomputed from it.
    /// </summary>
    public void SetPostTaxCashflowValues( List< double > postTaxCashFlowValuesBase )
    {
        CashFlowValues.SetPostTaxCashFlowValues( postTaxCashFlowValuesBase );
        if( AuditInfo != null ) AuditInfo.MarkModified();
    }

    public void SetRevenueValues( List< double > revenueValuesBase )
    {
        CashFlowValues.SetRevenueValues( revenueValuesBase );
        if( AuditInfo != null ) AuditInfo.MarkModified();
    }

    public void SetCashflowSummaryValues( List< double > cashFlowSummaryValuesBase )
    {
        CashFlowValues.SetSummaryValues( cashFlowSummaryValuesBase );
        if( AuditInfo != null ) AuditInfo.MarkModified();
    }

    /// <summary>
    /// Appends one emission row to the emission container's own time list, separate from the
    /// production and cash-flow lists.
    /// </summary>
    public void AddEmissionValues( int    timeValue
                                 , double co2ValueTotal
                                 , double noxValueTotal )
    {
        EmissionValues.AddValues( timeValue, co2ValueTotal, noxValueTotal );
        if( AuditInfo != null ) AuditInfo.MarkModified();
    }

    /// <summary>
    /// Replaces the CO2 series wholesale; the NOx list and the emission times stay as they were.
    /// </summary>
    public void SetCo2Values( List< double > values )
    {
        EmissionValues.SetCo2Values( values );
        if( AuditInfo != null ) AuditInfo.MarkModified();
    }

    public void SetNoxValues( List< double > values )
    {
        EmissionValues.SetNoxValues( values );
        if( AuditInfo != null ) AuditInfo.MarkModified();
    }

    /// <summary>
    /// Yields -1 when SheetName is null or doesn't contain "Profil_", as for "Sheet1"; otherwise
    /// the text left after removing that marker is parsed as an integer.
    /// </summary>
    private int GetSheetNumber()
    {
        //Sheet name example Profil_2   => 2
        if( ( SheetName != null ) && SheetName.Contains( "Profil_" ) )
        {
            // Replace removes every occurrence, not only a leading one, and int.Parse throws
            // FormatException when the rest isn't an integer, as for "Profil_A"; "Profil_-1" gives
            // -1, the same as the not-found result.
            return int.Parse( SheetName.Replace( "Profil_", "" ) );
        }

        return -1;
    }
}
