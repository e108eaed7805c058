using System.Collections.Generic;
using Dorvorio.Core.ExceptionHandling;
using Dorvorio.Shared.Models.ProductionProfiles;

namespace Dorvorio.IO.ProductionProfiles
{
    /// <summary>
    /// Reads production profiles from Excel workbooks.
    /// </summary>
    public interface IProductionProfileExcelIo
    {
        /// <summary>
        /// The names of the worksheets in the workbook at filePath, in workbook order.
        /// </summary>
        List<string> GetWorksheets(string filePath);

        /// <summary>
        /// Reads the profiles of the workbook at filePath with the problems met on the way.
        /// </summary>
        (List<IProductionProfile>, List<ImportError>) ImportFromPath(string filePath);

        /// <summary>
        /// Reads the profiles of a workbook given as bytes.
        /// </summary>
        List<IProductionProfile> ImportFromBytes(byte[] bytes);
    }
}
