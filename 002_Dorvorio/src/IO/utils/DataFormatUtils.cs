using System;
using System.IO;
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.IO.utils
{
    /// <summary>
    /// Picks the data format of a registry export from its file extension, for the reader
    /// factory: CSV files are the registry's CSV exports.
    /// </summary>
    public static class DataFormatUtils
    {
        /// <summary>
        /// Maps the extension of source (case ignored) to its format; an unknown extension throws
        /// ArgumentException.
        /// </summary>
        public static DataFormat GetDataFormatFromFileExtension(string source)
        {
            string extension = Path.GetExtension(source)?.ToLowerInvariant();
            switch (extension)
            {
                case ".csv":
                    return DataFormat.Csv;
                case ".json":
                case ".geojson":
                    return DataFormat.Json;
                default:
                    throw new ArgumentException("No data format is known for the file extension of " + source + ".");
            }
        }
    }
}
