/*
 * Lets the user pick files for import, checks them, and turns them into a GeoJSON
 * FeatureCollection held in Data. Import opens a platform picker that fits the import type. The
 * picker's callback goes to ValidateFile or ValidateMultipleFiles, which set FileType and
 * FileValidity and then raise OnFileValidityUpdated. The caller then builds features in one of
 * four ways: ParseData for shape and JSON files, ParseDataAsync for surface grids and rasters,
 * InitializeDocumentDefaultData for one placeholder per document, or
 * InitializeProductionFeatureData for one feature per profile given. ParseData returns early when
 * DataValid is false, but ParseDataAsync and InitializeDocumentDefaultData read FileValidity
 * directly, so they need a prior validation that left it set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GeoJSON.Net.Feature;
using Dorvorio.Core.Utils;
using Dorvorio.IO.Import.FileParsers;
using Dorvorio.IO.utils;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.Surfaces;
using Sirenix.Utilities;

namespace Dorvorio.Core.Import
{
    public class ImportFileSource : IImportSource, IDisposable
    {
        private FeatureCollection _data;

        /// <summary>
        /// Listeners receive the new FileValidity. They receive null when the picker was canceled,
        /// when nothing was chosen, or when the extension is unsupported.
        /// </summary>
        public Action<FileImportValidity> OnFileValidityUpdated;

        public FeatureCollection Data
        {
            get => _data;
        }
        /// <summary>
        /// Is false while FileValidity is null, for example before any pick or after an unsupported
        /// file.
        /// </summary>
        public bool DataValid => FileValidity?.IsValid ?? false;
        public ImportType ImportType => ImportType.File;
        public ImportFileType FileType { get; private set; }
        public FileImportValidity FileValidity { get; private set; }

        public void Import(ImportFileType fileImportType)
        {
            switch (fileImportType)
            {
                case ImportFileType.Surface:
                    // The lambdas capture fileImportType, so validation knows which kind of import
                    // was requested. The picker's second argument is passed on as the chosen path.
                    PlatformSpecificCodeSwitcher.ImportSurface((x, extensions) => ValidateFile(x, extensions, fileImportType));
                    break;
                case ImportFileType.Attachment:
                    // Attachments allow several files. The allowed extensions are the union of
                    // three lists, and Union drops any duplicates.
                    PlatformSpecificCodeSwitcher.ImportMultipleDocumentGeneric((canceled, extensions) => ValidateMultipleFiles(canceled, extensions, fileImportType),
                        FileExtensionUtils.SupportedFileExtensions
                        .Union(FileExtensionUtils.SupportedDataExtensions)
                        .Union(FileExtensionUtils.SupportedImageExtensions).ToArray());
                    break;
                case ImportFileType.ProductionProfile:
                    PlatformSpecificCodeSwitcher.ImportDocumentGeneric((x, extensions) => ValidateFile(x, extensions, fileImportType), new[] { "xlsx", "xlsm" });
                    break;
                default:
                    // Any other import type uses the polygon picker and passes Unknown. A surface
                    // or spreadsheet picked this way gets FileType Unknown, but .shp and .json set
                    // their own types.
                    PlatformSpecificCodeSwitcher.ImportPolygon((x, extensions) => ValidateFile(x, extensions, ImportFileType.Unknown));
                    break;
            }
        }

        public void ParseData(ConversionInfo conversionInfo)
        {
            if (!DataValid)
                return;

            // Only the first chosen path is parsed.
            var fileName = Path.GetFileName(FileValidity.FilePath[0]);
            // The .shp check and the .json/.geojson check cannot both match, so at most one parser
            // runs. For any other extension, _data keeps its previous value.
            if (fileName != null && fileName.EndsWith(".shp", StringComparison.OrdinalIgnoreCase))
            {
                var fileParser = new ShapeParser();
                _data = fileParser.ParseFile(FileValidity.FilePath[0], FileValidity.NeedCoordinateConversion, conversionInfo);
            }

            if (fileName != null && (fileName.ToLower().EndsWith(".json", StringComparison.OrdinalIgnoreCase) || fileName.ToLower().EndsWith(".geojson", StringComparison.OrdinalIgnoreCase)))
            {
                var fileParser = new JsonParser();
                _data = fileParser.ParseFile(FileValidity.FilePath[0], FileValidity.NeedCoordinateConversion, conversionInfo);
            }

            // If it is a document we don't parse any information for now
        }

        public void InitializeDocumentDefaultData()
        {
            var featureCollection = new FeatureCollection();

            // Creates one feature per validated path, with no geometry. Each feature gets a new
            // random ContentId, but all of them copy the same NumberOfEntries, HasProjectionInfo
            // and IsValid from the single FileValidity.
            foreach (var filePath in FileValidity.FilePath)
            {
                var propertes = new Dictionary<string, object>
                {
                    { "Name", Path.GetFileName(filePath) },
                    { "ContentType", "Document" },
                    { "ContentId", Guid.NewGuid().ToString() },
                    { "DataType", DataType.None.ToString() },
                    { "Path", filePath },
                    { "NumberOfEntries", FileValidity.NumberOfEntries },
                    { "HasProjectFile", FileValidity.HasProjectionInfo },
                    { "IsValid", FileValidity.IsValid },
                };

                //feature.Properties redlines properties ("Name", "ContentId", "xVal", "yVal")
                //But we also need "ContentType",
                //"DataType",
                //"Path",
                //"HasProjectFile",
                //"NumberOfEntries",
                //"IsValid"
                //for import documents
                var feature = new Feature(null, propertes);

                featureCollection.Features.Add(feature);
            }

            _data = featureCollection;
        }

        public void InitializeProductionFeatureData(List<Shared.Models.ProductionProfiles.IProductionProfile> productionProfiles)
        {
            var featureCollection = new FeatureCollection();
            // Each profile becomes a feature with no geometry, marked as selected. An empty list
            // still replaces _data, with an empty collection.
            foreach (var profile in productionProfiles)
            {
                //feature.Properties production properties ("Name", "ContentId", "xVal", "yVal")
                //But we also need "ContentType",
                //"DataType",
                //"IsSelected",
                //for production profile
                var properties = new Dictionary<string, object>
                {
                    { "Name", profile.Name },
                    { "ContentId", profile.ContentId.ToString() },
                    { "ContentType", ContentTypeConstants.ProductionProfile },
                    { "DataType", string.Empty },
                    { "IsSelected", true }
                };
                
                var feature = new Feature(null, properties);

                featureCollection.Features.Add(feature);
            }

            _data = featureCollection;
        }

        public void ParseDataAsync(ConversionInfo conversionInfo, Domain depthUnit, Action<FeatureCollection, string> onComplete)
        {
            var fileName = Path.GetFileName(FileValidity.FilePath[0]);

            // Only surface grid and raster extensions start parsing. For any other first path,
            // onComplete is never invoked and _data is left unchanged.
            if (fileName != null && (fileName.EndsWith(".xyz", StringComparison.OrdinalIgnoreCase) || fileName.EndsWith(".dat", StringComparison.OrdinalIgnoreCase) || fileName.EndsWith(".zmap", StringComparison.OrdinalIgnoreCase) || fileName.EndsWith(".tiff", StringComparison.OrdinalIgnoreCase) || fileName.EndsWith(".tif", StringComparison.OrdinalIgnoreCase)))
            {
                var fileParser = new SurfaceParser();
                fileParser.ParseSurfaceFile(FileValidity.FilePath[0], conversionInfo, depthUnit, (featureCollection, error) =>
                {
                    // _data is stored before onComplete runs, so the callback can also read it
                    // through Data.
                    _data = featureCollection;
                    onComplete?.Invoke(_data, error);
                }
                );
            }
        }

        private void ValidateFile(bool canceled, string path, ImportFileType fileType)
        {
            // An empty path, as after a cancel, clears both properties, which makes DataValid
            // false.
            if (path.IsNullOrWhitespace())
            {
                FileType = ImportFileType.Unknown;
                FileValidity = null;
            }
            else
            {
                ValidateFileByType(path, fileType);
            }

            // A cancel sends null to listeners, but FileType and FileValidity keep whatever
            // validation set.
            OnFileValidityUpdated?.Invoke(canceled ? null : FileValidity);
        }

        private void ValidateMultipleFiles(bool canceled, string[] paths, ImportFileType fileType)
        {
            // A null or empty selection resets the state the same way a single empty path does.
            if (paths == null || paths.Length == 0)
            {
                FileType = ImportFileType.Unknown;
                FileValidity = null;
            }
            else
            {
                FileType = fileType;
                DocumentValidity(paths);
            }
            OnFileValidityUpdated?.Invoke(canceled ? null : FileValidity);
        }

        private FileImportValidity DocumentValidity(string[] paths)
        {
            // Starts a fresh validity object. Each file that exists and is not empty is added to
            // FilePath and sets IsValid, so one good file makes the whole set valid, and missing
            // or empty files are skipped without notice. A read exception sets IsValid to false
            // and stops the loop, but keeps the paths added before it. Example: a (readable), b
            // (missing), c (throws) gives FilePath [a] and IsValid false.
            FileValidity = new FileImportValidity();
            foreach (var path in paths)
            {
                try
                {
                    if (File.Exists(path) && File.ReadAllBytes(path).Length > 0)
                    {
                        FileValidity.IsValid = true;
                        FileValidity.FilePath.Add(path);
                    }
                }
                catch (Exception)
                {
                    Debug.LogError("Failed to read file in " + path);
                    FileValidity.IsValid = false;
                    break;
                }
            } 

            return FileValidity;
        }

        private void ValidateFileByType(string path, ImportFileType fileType)
        {
            // The extension is lowercased, so ".SHP" and ".Json" reach the same cases as their
            // lowercase forms.
            string fileExtension = Path.GetExtension(path).ToLower();

            switch (fileExtension)
            {
                case ".shp":
                    FileType = ImportFileType.ShapeFile;
                    var shapeParser = new ShapeParser();
                    FileValidity = shapeParser.CheckValidity(path);
                    break;
                case ".geojson":
                case ".json":
                    FileType = ImportFileType.Json;
                    var jsonParser = new JsonParser();
                    FileValidity = jsonParser.CheckValidity(path);
                    break;
                case ".xyz":
                case ".dat":
                case ".zmap":
                case ".tiff":
                case ".tif":
                    // For surfaces and spreadsheets, FileType is the requested import type rather
                    // than one derived from the extension.
                    FileType = fileType;
                    var surfaceParser = new SurfaceParser();
                    FileValidity = surfaceParser.CheckValidity(path);
                    break;
                case ".xlsx":
                case ".xlsm":
                    FileType = fileType;
                    FileValidity = DocumentValidity(new string[] { path });
                    break;
                default:
                    // The dot is dropped before comparing, e.g. ".docx" becomes "docx". An
                    // unsupported extension clears FileType and FileValidity.
                    var supportExtension = fileExtension.TrimStart('.').ToLower();
                    // An entry in SupportedFileExtensions matches only if it is stored lowercase
                    // and without the dot, since the extension being compared has both normalized.
                    if (Array.Exists(FileExtensionUtils.SupportedFileExtensions, ext => ext == supportExtension))
                    {
                        FileType = fileType;
                        FileValidity = DocumentValidity(new string[] { path }); 
                    }
                    else
                    {
                        FileType = ImportFileType.Unknown;
                        FileValidity = null;
                    }
                    break;
            }
        }

        public void Dispose()
        {
        }
    }
}
