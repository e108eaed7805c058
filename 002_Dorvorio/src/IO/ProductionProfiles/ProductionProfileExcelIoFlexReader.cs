/*
 * Reads an Excel workbook from a file path and turns it into production profiles, handing the row
 * parsing to one of two parsers chosen from the workbook's sheet names. ImportFromPath opens the
 * workbook, RecognizeFormat picks a layout, and the matching IExcelParserStrategy builds the
 * profiles. That parser receives the bare file name and the current session's tenant name, which
 * becomes the profile source. ImportFromPath reports its problems as ImportError entries instead
 * of throwing, while ImportFromBytes always throws.
 */
using FlexFramework.Excel;
using Dorvorio.IO.utils;
using Dorvorio.Shared.Models.Generic.Currency;
using Dorvorio.Shared.Models.Generic.Time;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.ProductionProfiles;
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.ExceptionHandling;
using Dorvorio.Core.Managers.AppManagers;
namespace Dorvorio.IO.ProductionProfiles
{
    public class ProductionProfileExcelIoFlexReader : IProductionProfileExcelIo
    {
        /// <summary>
        /// Lists sheet names in workbook order. Unlike ImportFromPath, it passes no error list and
        /// does not catch a failure to open the file.
        /// </summary>
        public List<string> GetWorksheets(string filePath)
        {
            List<string> result = new();
            WorkBook workBook = new(filePath, null);
            for (int i = 0; i < workBook.Count; i++)
            {
                result.Add(workBook[i].Name);
            }
            return result;
        }

        public (List<IProductionProfile>, List<ImportError>) ImportFromPath(string filePath)
        {
            var errors = new List<ImportError>();
            WorkBook workBook;
            try
            {
                workBook = new WorkBook(filePath, errors);
            }
            catch (Exception ex2)
            {
                errors.Add(new ImportError("N/A", "N/A", "Workbook Error: " + ex2.Message));
                // An open failure returns null for the profiles, while the unknown-format branch
                // below returns an empty list, so callers must handle both.
                return (null, errors);
            }

            // 1. Detect Format Layout
            ExcelFormat format = RecognizeFormat(workBook);
            
            // 2. Select Properties Parser Strategy
            IExcelParserStrategy strategy;
            switch (format)
            {
                case ExcelFormat.RnbLegacy:
                    strategy = new RnbLegacyParser();
                    break;
                case ExcelFormat.Rnb2026:
                    strategy = new Rnb2026Parser();
                    break;
                default:
                    errors.Add(new ImportError("N/A", "N/A", "Could not determine Excel format. No 'NodProfiles' or 'Profil_*' sheets found."));
                    return (new List<IProductionProfile>(), errors);
            }

            // 3. Execute standard structured iteration
            string fileName = System.IO.Path.GetFileName(filePath);
            // Only the file name is passed on, not its directory, and the session's current tenant
            // name is passed as the source for every profile.
            return strategy.Parse(workBook, fileName, Dorvorio.Core.Managers.AppManagers.SessionManager.Instance.CurrentUserTenantName);
        }

        /// <summary>
        /// The NodProfiles test runs over every sheet before any Profil_ prefix is checked, so a
        /// workbook with both is read as the 2026 layout. Both tests ignore case.
        /// </summary>
        private ExcelFormat RecognizeFormat(WorkBook workBook)
        {
            // Peek at sheets
            for (int i = 0; i < workBook.Count; i++)
            {
                if (workBook[i].Name.Equals("NodProfiles", StringComparison.OrdinalIgnoreCase))
                {
                    return ExcelFormat.Rnb2026;
                }
            }

            for (int i = 0; i < workBook.Count; i++)
            {
                if (workBook[i].Name.StartsWith("Profil_", StringComparison.OrdinalIgnoreCase))
                {
                    return ExcelFormat.RnbLegacy;
                }
            }

            return ExcelFormat.Unknown;
        }

        public List<IProductionProfile> ImportFromBytes(byte[] bytes)
        {
            throw new NotSupportedException("Importing from bytes is not supported by this reader.");
        }

        private enum ExcelFormat
        {
            RnbLegacy,
            Rnb2026,
            Unknown
        }
    }
}
