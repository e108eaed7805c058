using Dorvorio.IO.utils;
using Dorvorio.Pres.Utils;
using GeoJSON.Net.Feature;

namespace Dorvorio.IO.Import.FileParsers
{
    /// <summary>
    /// Reads one kind of import file (GeoJSON or JSON, shapefile, surface) into features.
    /// </summary>
    public interface IFileParser
    {
        /// <summary>
        /// Opens the file at path and reports whether it can be imported, with its entries and
        /// geometry types.
        /// </summary>
        FileImportValidity CheckValidity(string path);

        /// <summary>
        /// Reads the file at path into features, converting from UTM with conversionInfo when
        /// isUtmCoordinates is set.
        /// </summary>
        FeatureCollection ParseFile(string path, bool isUtmCoordinates, ConversionInfo conversionInfo);
    }
}
