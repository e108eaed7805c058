/*
 * Holds a production profile as parallel lists indexed by position in TimeValues, with low, base
 * and high cases for oil and gas and a single base series each for condensate, NGL, water and a
 * summary. There are two AddValues overloads that append one time step: the short one fills only
 * the base series, and the long one fills all eleven lists. The Set methods replace whole lists by
 * reference, with no check that their lengths still match TimeValues.
 */
using System.Collections.Generic;

namespace Dorvorio.Shared.Models.ProductionProfiles;

public class ProductionValues: IProductionValues
{
    // Time values
    public List< int > TimeValues { get; private set; }

    // Layer values (low, base, high)
    public List< double > OilValuesLow { get; private set; }
    public List< double > OilValuesBase { get; private set; }
    public List< double > OilValuesHigh { get; private set; }
    public List< double > GasValuesLow { get; private set; }
    public List< double > GasValuesBase { get; private set; }
    public List< double > GasValuesHigh { get; private set; }
    public List< double > CondensateValuesBase { get; private set; }
    public List< double > NglValuesBase { get; private set; }
    public List< double > WaterValuesBase { get; private set; }
    public List< double > SummaryValuesBase { get; private set; }

    /// <summary>
    /// Creates all eleven lists empty so either AddValues overload can append at once.
    /// </summary>
    public ProductionValues()
    {
        TimeValues           = new List< int >();
        OilValuesLow         = new List< double >();
        OilValuesBase        = new List< double >();
        OilValuesHigh        = new List< double >();
        GasValuesLow         = new List< double >();
        GasValuesBase        = new List< double >();
        GasValuesHigh        = new List< double >();
        CondensateValuesBase = new List< double >();
        NglValuesBase        = new List< double >();
        WaterValuesBase      = new List< double >();
        SummaryValuesBase    = new List< double >();
    }

    /// <summary>
    /// Stores the given lists by reference, so later edits by the caller show up here; null
    /// arguments are kept as null and make a later AddValues throw NullReferenceException.
    /// </summary>
    public ProductionValues( List< int >    timeValues
                           , List< double > oilValuesLow
                           , List< double > oilValuesBase
                           , List< double > oilValuesHigh
                           , List< double > gasValuesLow
                           , List< double > gasValuesBase
                           , List< double > gasValuesHigh
                           , List< double > condensateValuesBase
                           , List< double > nglValuesBase
                           , List< double > waterValuesBase
                           , List< double > summaryValuesBase )
    {
        TimeValues           = timeValues;
        OilValuesLow         = oilValuesLow;
        OilValuesBase        = oilValuesBase;
        OilValuesHigh        = oilValuesHigh;
        GasValuesLow         = gasValuesLow;
        GasValuesBase        = gasValuesBase;
        GasValuesHigh        = gasValuesHigh;
        CondensateValuesBase = condensateValuesBase;
        NglValuesBase        = nglValuesBase;
        WaterValuesBase      = waterValuesBase;
        SummaryValuesBase    = summaryValuesBase;
    }

    /// <summary>
    /// Appends to the base series only, so the oil and gas low and high lists fall one entry behind
    /// TimeValues; for example, two calls on empty values leave TimeValues and OilValuesBase with
    /// two entries and OilValuesLow with none.
    /// </summary>
    public void AddValues( int    timeValue
                         , double oilValueBase
                         , double gasValueBase
                         , double condValue
                         , double nglValue
                         , double waterValueBase
                         , double summaryValue )
    {
        TimeValues.Add( timeValue );
        OilValuesBase.Add( oilValueBase );
        GasValuesBase.Add( gasValueBase );
        CondensateValuesBase.Add( condValue );
        NglValuesBase.Add( nglValue );
        WaterValuesBase.Add( waterValueBase );
        SummaryValuesBase.Add( summaryValue );
    }

    /// <summary>
    /// Appends one entry to every list, so using only this overload keeps all eleven series the
    /// same length as TimeValues.
    /// </summary>
    public void AddValues( int    timeValue
                         , double oilValueLow
                         , double oilValueBase
                         , double oilValueHigh
                         , double gasValueLow
                         , double gasValueBase
                         , double gasValueHigh
                         , double condValue
                         , double nglValue
                         , double waterValue
                         , double summaryValue )
    {
        TimeValues.Add( timeValue );
        OilValuesLow.Add( oilValueLow );
        OilValuesBase.Add( oilValueBase );
        OilValuesHigh.Add( oilValueHigh );
        GasValuesLow.Add( gasValueLow );
        GasValuesBase.Add( gasValueBase );
        GasValuesHigh.Add( gasValueHigh );
        CondensateValuesBase.Add( condValue );
        NglValuesBase.Add( nglValue );
        WaterValuesBase.Add( waterValue );
        SummaryValuesBase.Add( summaryValue );
    }

    /// <summary>
    /// Only here can the time list be replaced; the value lists are not resized to match, so the
    /// caller must supply series of the same length.
    /// </summary>
    public void SetTimeValues( List< int > values )
    {
        TimeValues = values;
    }

    public void SetOilValuesBase( List< double > values )
    {
        OilValuesBase = values;
    }

    /// <summary>
    /// Sets the three oil cases together so the caller can give them matching lengths;
    /// SetOilValuesBase changes the base case alone and leaves low and high as they were.
    /// </summary>
    public void SetOilValues( List< double > valuesLow
                            , List< double > valuesBase
                            , List< double > valuesHigh )
    {
        OilValuesLow  = valuesLow;
        OilValuesBase = valuesBase;
        OilValuesHigh = valuesHigh;
    }

    public void SetGasValuesBase( List< double > values )
    {
        GasValuesBase = values;
    }

    /// <summary>
    /// Gas counterpart of SetOilValues; SetGasValuesBase swaps only the base case.
    /// </summary>
    public void SetGasValues( List< double > valuesLow
                            , List< double > valuesBase
                            , List< double > valuesHigh )
    {
        GasValuesLow  = valuesLow;
        GasValuesBase = valuesBase;
        GasValuesHigh = valuesHigh;
    }

    public void SetCondensateValues( List< double > values )
    {
        CondensateValuesBase = values;
    }

    public void SetNglValues( List< double > values )
    {
        NglValuesBase = values;
    }

    public void SetWaterValues( List< double > values )
    {
        WaterValuesBase = values;
    }

    public void SetSummaryValues( List< double > values )
    {
        SummaryValuesBase = values;
    }
}
