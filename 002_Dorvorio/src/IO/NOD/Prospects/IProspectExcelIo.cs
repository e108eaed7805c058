using System;
using System.Collections.Generic;
using System.IO;
using Dorvorio.Shared.Models.NOD.Prospect;

namespace Dorvorio.IO.NOD.Prospects
{
    /// <summary>
    /// Reads prospects from, and writes them to, the prospect Excel template. Each implementation
    /// supports only some of the operations; the others throw NotSupportedException.
    /// </summary>
    public interface IProspectExcelIo
    {
        /// <summary>
        /// Reads one prospect from the workbook at filePath.
        /// </summary>
        INpdProspect ImportProspect(string filePath) => throw new NotSupportedException(GetType().Name + " does not import prospects from a path.");

        /// <summary>
        /// Reads one prospect from the bytes of a workbook.
        /// </summary>
        INpdProspect ImportProspect(byte[] source) => throw new NotSupportedException(GetType().Name + " does not import prospects from bytes.");

        /// <summary>
        /// Writes the prospects into the template the user picks and saves them at outputPath.
        /// </summary>
        void ExportAsExcelFile(string outputPath, IEnumerable<INpdProspect> prospects) => throw new NotSupportedException(GetType().Name + " does not export prospects to a file.");

        /// <summary>
        /// Writes the prospects into excelTemplate and saves the result at outputPath.
        /// </summary>
        void ExportAsExcelFileStream(string outputPath, Stream excelTemplate, IEnumerable<INpdProspect> prospects) => throw new NotSupportedException(GetType().Name + " does not export prospects from a template stream.");
    }
}
