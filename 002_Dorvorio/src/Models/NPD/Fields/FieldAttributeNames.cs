namespace Dorvorio.Models.NPD.Fields
{
    /// <summary>
    /// The attribute keys of a field (the NPD field table's column names), used as report columns
    /// and feature property names.
    /// </summary>
    public static class FieldAttributes
    {
        public const string FieldName = "fldName";
        public const string Operator = "cmpLongName";
        public const string CurrentActivityStatus = "fldCurrentActivitySatus";
        public const string DiscoveryWellbore = "wlbName";
        public const string CompletionDate = "wlbCompletionDate";
        public const string MainArea = "fldMainArea";
        public const string OwnerKind = "fldOwnerKind";
        public const string OwnerName = "fldOwnerName";
        public const string MainSupplyBase = "fldMainSupplyBase";
        public const string FieldNpdId = "fldNpdidField";
        public const string FactPageUrl = "fldFactPageUrl";
        public const string FactMapsUrl = "fldFactMapUrl";
        public const string DateMainLevelUpdated = "fldDateUpdated";
        public const string DateAllUpdated = "fldDateUpdatedMax";
        public const string DateSyncNpd = "DatesyncNPD";
        public const string DiscoveryName = "dscName";
        public const string FieldHydrocarbonType = "fldHcType";
        public const string DiscoveryHydrocarbonType = "dscHcType";
    }

    /// <summary>
    /// The attribute keys of a field outline (the NPD field area table's column names).
    /// </summary>
    public static class FieldOutlineAttributes
    {
        /// <summary>
        /// The outline table's wlbName column. The field table has a wlbName column too
        /// (FieldAttributes.DiscoveryWellbore), so this key carries the table's fldArea prefix to
        /// keep the two apart in one report.
        /// </summary>
        public const string WellboreName = "fldAreaWlbName";
        public const string FieldHydrocarbonType = "fldHcType";
        public const string CurrentActivityStatus = "fldCurrentActivitySatus";
    }

    /// <summary>
    /// The attribute keys of a field's activity status period.
    /// </summary>
    public static class FieldActivityAttributes
    {
        public const string FieldName = "fldName";
        public const string FromDate = "fldStatusFromDate";
        public const string ToDate = "fldStatusToDate";
        public const string Status = "fldStatus";
        public const string DateUpdated = "fldStatusDateUpdated";
    }

    /// <summary>
    /// The attribute keys of a field licensee and ownership period.
    /// </summary>
    public static class FieldLicenseeAttributes
    {
        public const string FieldName = "fldName";
        public const string OwnerName = "fldOwnerName";
        public const string OwnerKind = "fldOwnerKind";
        public const string OwnerFrom = "fldOwnerFrom";
        public const string OwnerTo = "fldOwnerTo";
        public const string LicenseeFrom = "fldLicenseeFrom";
        public const string LicenseeTo = "fldLicenseeTo";
        public const string LicenseeCompany = "cmpLongName";
        public const string CompanyShare = "fldCompanyShare";
        public const string SdfiShare = "fldSdfiShare";
        public const string FieldId = "fldNpdidField";
        public const string CompanyId = "cmpNpdidCompany";
        public const string LicenseeDateUpdated = "fldLicenseeDateUpdated";
        public const string DateSyncNpd = "DatesyncNPD";
    }

    /// <summary>
    /// The attribute keys of a field's reserves.
    /// </summary>
    public static class FieldReservesAttributes
    {
        public const string FieldName = "fldName";
        public const string OriginalRecoverableOil = "fldRecoverableOil";
        public const string OriginalRecoverableGas = "fldRecoverableGas";
        public const string OriginalRecoverableNgl = "fldRecoverableNGL";
        public const string OriginalRecoverableCondensate = "fldRecoverableCondensate";
        public const string OriginalRecoverableOilEquiv = "fldRecoverableOE";
        public const string RemainingRecoverableOil = "fldRemainingOil";
        public const string RemainingRecoverableGas = "fldRemainingGas";
        public const string RemainingRecoverableNgl = "fldRemainingNGL";
        public const string RemainingRecoverableCondensate = "fldRemainingCondensate";
        public const string RemainingRecoverableOilEquiv = "fldRemainingOE";
    }

    /// <summary>
    /// The attribute keys of a field's yearly production.
    /// </summary>
    public static class FieldProductionAttribute
    {
        public const string FieldDiscovery = "prfInformationCarrier";
        public const string Year = "prfYear";
        public const string OilSaleable = "prfPrdOilNetMillSm3";
        public const string GasSaleable = "prfPrdGasNetBillSm3";
        public const string NglSaleable = "prfPrdNGLNetMillSm3";
        public const string CondensateSaleable = "prfPrdCondensateNetMillSm3";
        public const string OilEquivalentsSaleable = "prfPrdOeNetMillSm3";
        public const string WaterProduction = "prfPrdProducedWaterInFieldMillSm3";
    }

    /// <summary>
    /// The attribute keys of a field's yearly or expected investment.
    /// </summary>
    public static class FieldInvestmentAttribute
    {
        public const string FieldName = "prfInformationCarrier";
        public const string Year = "prfYear";
        public const string Investment = "prfInvestmentsMillNOK";
    }

    /// <summary>
    /// The attribute keys of a field's tax balance.
    /// </summary>
    public static class FieldTaxBalanceAttribute
    {
        public const string FieldName = "fldName";
        public const string Npv = "fldNpv";
        public const string NpvExTaxBalance = "fldNpvExTax";
        public const string TaxBalance = "fldTaxBalance";
        public const string CurrencyType = "currency";
        public const string DateUpdated = "dateUpdated";
    }

    /// <summary>
    /// The attribute keys of a field description entry.
    /// </summary>
    public static class FieldDescriptionAttribute
    {
        public const string FieldName = "fldName";
        public const string Heading = "fldDescriptionHeading";
        public const string Description = "fldDescriptionText";
        public const string DateUpdated = "fldDescriptionDateUpdated";
    }
}
