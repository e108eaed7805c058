/*
 * Fixed file names under which content data is stored and read, mostly JSON documents, plus the
 * names that raw uploads are saved under in their own formats. Every member is a public static
 * field that is neither const nor readonly, so any code can reassign one at run time, and every
 * later reader of that field then sees the new name.
 */
namespace Dorvorio.Shared.Models.Internal
{
    public static class FileNameConstants
    {
        public static string DrawingDataFileName = "DrawingData.json";
        public static string RawDataFileName = "RawData.json";
        public static string MetaDataFileName = "MetaData.json";
        public static string FilterDataFileName = "FilterData.json";
        public static string FilterAttributesFileName = "FilterAttributes.json";
        public static string FilterFileName = "Filter.json";
        public static string TableAttributesFileName = "TableAttributes.json";
        public static string InfoPanelDataFileName = "InfoPanelData.json";
        public static string ColorDataFileName = "ColorData.json";
        public static string ColorMappingFileName = "ColorMapping.json";
        public static string ColorRgbFileName = "CustomRgb.json";
        public static string AbbreviationDataFileName = "AbbreviationData.json";
        public static string DataSourceFileName = "DataSource.json";
        public static string DocRef = "DocumentReference.json";
        public static string UserSettings = "UserSettings.json";
        public static string DataProvider = "DataProvider.json";
        public static string ContentIdLookup = "ContentIdLookup.json";
        public static string ProspectUpdateStatus = "ProspectUpdateStatus.json";
        public static string WellboreDataFileName = "WellboreData.json";
        public static string LicenceDataFileName = "LicenceData.json";
        public static string FieldDataFileName = "FieldData.json";
        public static string SurfaceRawFileName = "SurfaceRaw.json";
        /// <summary>
        /// Zip form of the surface raw data; only the extension differs from SurfaceRawFileName.
        /// </summary>
        public static string SurfaceRawZipFileName = "SurfaceRaw.zip";
        public static string SurfaceMetadataFileName = "SurfaceMetadataRaw.json";
        public static string PresentationFileName = "Presentation.json";

        /// <summary>
        /// Upload names keep the extension of their source format (.dev, .las) instead of .json.
        /// </summary>
        public static string WellpathUploadName = "WellpathRawData.dev";
        public static string CpiUploadName = "CpiRawData.las";
        public static string CuttingsXrfRawUploadName = "CuttingsXrfRawData.las";
        /// <summary>
        /// Holds the same string as CuttingsXrfRawUploadName, so files stored under either name
        /// cannot be told apart by name.
        /// </summary>
        public static string CuttingsXrfMainUploadName = "CuttingsXrfRawData.las";
        public static string CuttingsXrdUploadName = "CuttingsXrdRawData.las";

    }

}
