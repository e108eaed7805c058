/*
 * Contract for production series held as parallel lists against a time list. Oil and gas have low,
 * base and high cases. Condensate, NGL, water and summary have only a base series.
 */
using System.Collections.Generic;

namespace Dorvorio.Shared.Models.ProductionProfiles;

public interface IProductionValues
{
    List<int> TimeValues { get; }
    List<double> OilValuesLow { get; }
    List<double> OilValuesBase { get; }
    List<double> OilValuesHigh { get; }
    List<double> GasValuesLow { get; }
    List<double> GasValuesBase { get; }
    List<double> GasValuesHigh { get; }
    List<double> CondensateValuesBase { get; }
    List<double> NglValuesBase { get; }
    List<double> WaterValuesBase { get; }
    List<double> SummaryValuesBase { get; } //oil equivalent

    /// <summary>
    /// This overload takes only base oil and gas values; the overload below also takes low and
    /// high.
    /// </summary>
    void AddValues(
        int timeValue,
        double oilValueBase,
        double gasValueBase,
        double condValue,
        double nglValue,
        double waterValueBase,
        double summaryValue
    );

    void AddValues(
        int timeValue,
        double oilValueLow,
        double oilValueBase,
        double oilValueHigh,
        double gasValueLow,
        double gasValueBase,
        double gasValueHigh,
        double condValue,
        double nglValue,
        double waterValue,
        double summaryValue
    );

    /// <summary>
    /// Unlike ICashFlowValues and IEmissionValues, this contract can replace the time list itself.
    /// </summary>
    void SetTimeValues(List<int> values);
    void SetOilValuesBase(List<double> values);
    /// <summary>
    /// The low, base and high lists are passed together in one call, so all three cases can be set
    /// to the same length at once.
    /// </summary>
    void SetOilValues(List<double> valuesLow, List<double> valuesBase, List<double> valuesHigh);
    void SetGasValuesBase(List<double> values);
    void SetGasValues(List<double> valuesLow, List<double> valuesBase, List<double> valuesHigh);
    void SetCondensateValues(List<double> values);
    void SetNglValues(List<double> values);
    void SetWaterValues(List<double> values);
    void SetSummaryValues(List<double> values);
}
