using System.Collections.Generic;
using Dorvorio.Core.ExceptionHandling;
using Dorvorio.Shared.Models.ProductionProfiles;
using FlexFramework.Excel;

namespace Dorvorio.IO.ProductionProfiles
{
    /// <summary>
    /// Parses the production profiles of one workbook layout; the reader picks the strategy from
    /// the sheet names.
    /// </summary>
    public interface IExcelParserStrategy
    {
        /// <summary>
        /// Reads every profile of workBook; fileName and source are recorded on each profile.
        /// </summary>
        (List<IProductionProfile> Profiles, List<ImportError> Errors) Parse(WorkBook workBook, string fileName, string source);
    }
}
