/*
 * Immutable record pairing a well id with a file name and that file's raw text.
 */
using System;

namespace Dorvorio.Pres.MapObjects.WellboreData
{
    public class RawFileData
    {
        public readonly Guid WellId;
        public readonly string FileName;
        public readonly string FileData;

        public RawFileData(Guid wellId, string fileName, string fileData)
        {
            WellId = wellId;
            FileName = fileName;
            FileData = fileData;
        }
    }
}
