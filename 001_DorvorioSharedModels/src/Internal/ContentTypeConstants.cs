/*
 * Fixed strings that tag stored content by kind, held as public static fields of a static class.
 * Code writes or compares these exact values, as ProspectRawCosmosDto does with DataProvider when
 * it creates a provider record.
 */
namespace Dorvorio.Shared.Models.Internal
{
    public static class ContentTypeConstants
    {
        public static string DataSource = "DataSource";
        /// <summary>
        /// The stored text can differ from the field name, as here and for InfoPanel,
        /// ProductionProfileSet, the two stratigraphy fields and the three metadata fields, so
        /// matching must use the value and not the name.
        /// </summary>
        public static string DocRef = "DocumentReference";
        public static string Presentation = "Presentation";
        public static string TableAttributes = "TableAttributes";
        public static string Comment = "Comment";
        public static string UserSetting = "UserSetting";
        public static string MapSetup = "MapSetup";

        public static string DataProvider = "DataProvider";
        public static string DataResourceList = "DataResourceList";
        
        public static string InfoPanel = "InfoPanelData";

        public static string DataChangelog = "DataChangelog";
        
        public static string FeatureFlag = "FeatureFlag";

        public static string ProductionProfile = "ProductionProfile";
        public static string ProductionProfileSet = "ProfileSet";
        
        public static string Scenario = "Scenario";

        public static string Filter = "Filter";
        public static string FilterData = "FilterData";
        public static string FilterAttributes = "FilterAttributes";

        public static string ContentIdLookup = "ContentIdLookup";

        public static string Prospect = "Prospect";
        public static string ProspectUpdateStatus = "ProspectUpdateStatus";
        public static string ProspectRaw = "ProspectRaw";

        public static string ChronostratigraphicChartData = "Chronostratigraphy";
        public static string LithostratigraphyData = "Lithostratigraphy";

        public static string WellboreMetaData = "WellboreData";
        public static string LicenceMetaData = "LicenceData";
        public static string FieldMetaData = "FieldData";

        public static string ZoneAttributes = "ZoneAttributes";
        public static string Licensees = "Licensees";
        public static string OwnershipSet = "OwnershipSet";
    }
}
