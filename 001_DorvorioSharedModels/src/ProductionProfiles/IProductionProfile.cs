using Dorvorio.Shared.Models.Generic.Assets;
using Dorvorio.Shared.Models.Generic.AuditInfo;
using Dorvorio.Shared.Models.Generic.Currency;
using Dorvorio.Shared.Models.Generic.Time;
using Dorvorio.Shared.Models.Internal.DataManagement;
using System;
using System.Collections.Generic;

namespace Dorvorio.Shared.Models.ProductionProfiles;

/// <summary>
/// Production, cash-flow and emission series for one asset, each with its own TimeValues.
/// </summary>
public interface IProductionProfile
{
    string ReferenceContentType { get; }
    Guid ReferenceContentId { get; }
    /// <summary>
    /// A string here, whereas IContentReference exposes a DataType for the same name.
    /// </summary>
    string ReferenceDataType { get; }
    string ReferenceContentName { get; }

    /// <summary>
    ///     Description of the content source.
    /// </summary>
    string Source { get; }

    string OriginalFileName { get; }
    string SheetName { get; }
    int SheetNumber { get; }

    string Name { get; }

    /// <summary>
    ///     ContentId of the profile set this profile belongs to.
    /// </summary>
    Guid ProfileSet { get; }

    TimeUnit TimeUnit { get; }
    /// <summary>
    /// The currency as CurrencyCode. CurrencyUnit gives the scale, for example Millions.
    /// </summary>
    CurrencyCode Currency { get; }
    CurrencyUnit CurrencyUnit { get; }
    ResourceClass ResourceClass { get; }
    ProjectCategory ProjectCategory { get; }

    IProductionValues ProductionValues { get; }
    ICashFlowValues CashFlowValues { get; }
    IEmissionValues EmissionValues { get; }
    AuditInfo AuditInfo { get; }
    Guid ContentId { get; }

    #region queries

    /// <summary>
    ///     Retrieve the complete time range of the profile. This is a union of all
    ///     production, cash flow and emission timesteps.
    /// </summary>
    List<int> GetFullTimeRange();

    /// <summary>
    ///     Checks if the profile has any data of any kind.
    /// </summary>
    bool HasData();

    /// <summary>
    ///     Checks whether the production data subset explicitly contains data in any row.
    /// </summary>
    bool HasProductionData();

    /// <summary>
    ///     Checks whether the cash flow data subset explicitly contains data in any row.
    /// </summary>
    bool HasCashFlowData();

    /// <summary>
    ///     Checks whether the emission data subset explicitly contains data in any row.
    /// </summary>
    bool HasEmissionsData();

    #endregion queries

    #region edits-new

    /// <summary>
    /// Takes only the reference members of the asset.
    /// </summary>
    void AssignAsset(IContentReference asset);
    void AssignProfileSet(IMetaDataSet set);
    void UpdateName(string name);
    /// <summary>
    /// Changes the profile's own ContentId. Anything holding the old Guid no longer matches it.
    /// </summary>
    void UpdateContentId(Guid newContentId);
    void UpdateCurrency(CurrencyCode currency);
    void UpdateCurrencyUnit(CurrencyUnit unit);
    void UpdateResourceClass(ResourceClass rc);
    void UpdateProjectCategory(ProjectCategory projectCategory);

    //Add Values
    void AddProductionValues(
        int timeValue,
        double oilValueBase,
        double gasValueBase,
        double condValueBase,
        double nglValueBase,
        double waterValueBase,
        double summaryValueBase
    );

    /// <summary>
    /// Condensate, NGL, water and summary have only one value per step, even in this overload.
    /// </summary>
    void AddProductionValues(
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
    /// This overload sets the base series only.
    /// </summary>
    void SetOilValues(List<double> oilValuesBase);

    void SetOilValues(
        List<double> valuesLow,
        List<double> valuesBase,
        List<double> valuesHigh
    );

    void SetGasValues(List<double> gasValuesBase);

    void SetGasValues(
        List<double> valuesLow,
        List<double> valuesBase,
        List<double> valuesHigh
    );

    void SetCondensateValues(List<double> condValuesBase);
    void SetNglValues(List<double> nglValuesBase);
    void SetWaterValues(List<double> waterValuesBase);
    /// <summary>
    /// Sets the production summary series, which is kept apart from the cash-flow summary.
    /// </summary>
    void SetAddProductionSummaryValues(List<double> summaryValuesBase);

    void AddCashFlowValues(
        int timeValue,
        double opexValueBase,
        double capexValueBase,
        double abexValueBase,
        double expexValueBase,
        double taxPayableValueBase,
        double postTaxCashFlowValueBase,
        double revenueValueBase,
        double summaryValueBase
    );

    void SetOpexValues(List<double> opexValuesBase);
    void SetCapexValues(List<double> opexValuesBase);
    void SetAbexValues(List<double> abexValuesBase);
    void SetExpexValues(List<double> expexValuesBase);
    void SetTaxPayableValues(List<double> opexValuesBase);
    void SetPostTaxCashflowValues(List<double> opexValuesBase);
    void SetRevenueValues(List<double> revenueValuesBase);
    /// <summary>
    /// Sets the cash-flow summary. It is distinct from the production summary above.
    /// </summary>
    void SetCashflowSummaryValues(List<double> opexValuesBase);

    void AddEmissionValues(int timeValue, double co2ValueTotal, double noxValueTotal);

    void SetCo2Values(List<double> values);
    void SetNoxValues(List<double> values);

    #endregion edits-new
}
