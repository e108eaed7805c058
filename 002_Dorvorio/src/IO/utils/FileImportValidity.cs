/*
 * Holds the result of checking files for import: the paths, whether they are valid, projection and
 * coordinate-system details, the entry count, the geometry types and a message.
 */
using System.Collections.Generic;
using EGIS.ShapeFileLib;


namespace Dorvorio.IO.utils
{
    public class FileImportValidity
    {
        public FileImportValidity()
        {
            FilePath = new List<string>();
            IsValid = false;
            HasProjectionInfo = false;
            NumberOfEntries = 0;
            // The geometry list starts out holding NullShape rather than empty.
            GeometryTypes = new List<ShapeType> { ShapeType.NullShape };
            NeedCoordinateConversion = false;
            CoordinateSystemWKT = "";
            Message = string.Empty;
        }

        public List<string> FilePath { get; set; }
        public bool IsValid { get; set; }

        public bool HasProjectionInfo { get; set; }

        public int NumberOfEntries { get; set; }

        public List<ShapeType> GeometryTypes { get; set; }
        public bool NeedCoordinateConversion { get; set; }
        public string CoordinateSystemWKT { get; set; }
        public string Message { get; set; }
    }
}
