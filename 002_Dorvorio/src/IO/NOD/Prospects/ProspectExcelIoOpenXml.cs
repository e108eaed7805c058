/*
 * Writes prospects into copies of an Excel template with the Open XML SDK. ExportAsExcelFile gets
 * a template path from PlatformSpecificCodeSwitcher.ImportExcelFile, opens a copy for each
 * prospect and prints the first sheet's cell texts to the console. ExportAsExcelFileStream buffers
 * a template stream once, then for each prospect opens a fresh in-memory workbook, fills its first
 * sheet data through SetCaseSheet and saves it under a name built with CleanedName.
 */
using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Dorvorio.Shared.Models.NOD.Prospect;
using Dorvorio.Pres.Utils;

namespace Dorvorio.IO.NOD.Prospects
{
    public partial class ProspectExcelIoOpenXml: IProspectExcelIo
    {
        public void ExportAsExcelFile(string outputPath, System.Collections.Generic.IEnumerable<INpdProspect> prospects)
        {
            // The work runs in the callback, which receives a cancelled flag and the template
            // path. A cancelled pick returns before any prospect is handled.
            PlatformSpecificCodeSwitcher.ImportExcelFile((cancelled, templatePath) =>
            {
                if (cancelled)
                    return;

                foreach (var prospect in prospects)
                {                 
                    var workbookDocument = SpreadsheetDocument.CreateFromTemplate(templatePath);
                    var sheets = workbookDocument.WorkbookPart.WorksheetParts.ToArray().First().Worksheet.Elements<SheetData>().ToArray();
                    // Index 0 takes the first SheetData element found in the first worksheet
                    // part.
                    var sheetData = sheets[0];
                    // ElementAtOrDefault gives null when the worksheet has fewer SheetData
                    // elements than the index needs.
                    SheetData sheet2 = sheets.ElementAtOrDefault(2);
                    SheetData sheet3 = sheets.ElementAtOrDefault(3);
                    foreach (Row row in sheetData.Elements<Row>()) {
                        foreach (Cell item in row.Elements<Cell>()) {
                            Console.Write(item.CellValue?.Text + " ");
                        }
                    }
                }
            });
        }
        public void ExportAsExcelFileStream(string outputPath, Stream excelTemplate, System.Collections.Generic.IEnumerable<INpdProspect> prospects)
        {
            // The template is read once, from the stream's current position, so each prospect
            // starts from the same content in its own MemoryStream.
            byte[] templateBytes;
            using (var templateCopy = new MemoryStream())
            {
                excelTemplate.CopyTo(templateCopy);
                templateBytes = templateCopy.ToArray();
            }
            foreach (var prospect in prospects)
                 {  
                    var workbookStream = new MemoryStream();
                    workbookStream.Write(templateBytes, 0, templateBytes.Length);
                    workbookStream.Position = 0;
            	 	var workbookDocument = SpreadsheetDocument.Open(workbookStream, true);
                    // Changes the package type to a workbook, so a template file is saved as an
                    // ordinary .xlsx.
                    workbookDocument.ChangeDocumentType(SpreadsheetDocumentType.Workbook);
                    var sheets = workbookDocument.WorkbookPart.WorksheetParts.ToArray().First().Worksheet.Elements<SheetData>().ToArray();
                    var sheetData = sheets[0];
                    foreach (Row row in sheetData.Elements<Row>()) {
                        foreach (Cell item in row.Elements<Cell>()) {
                            Console.Write(item.CellValue?.Text + " ");
                        }
                    }                    
                    SetCaseSheet(sheetData, prospect);
                    // Example: a prospect named "A/B" is saved as outputPath +
                    // "/discovery_and_prospect_data_AB.xlsx". Prospects whose cleaned names match
                    // get the same path.
                    workbookDocument.SaveAs(outputPath + "/discovery_and_prospect_data_" + CleanedName(prospect.Name) + ".xlsx");
                }
        }
       
        /// <summary>
        /// Drops "/" and "?" from a prospect name before it goes into the output file name.
        /// </summary>
        private static string CleanedName(string name)
        {
            string newName = name;
            if (name.Contains("/"))
            {
                newName = name.Replace("/", "");
            }
            if (name.Contains("?"))
            {
                newName = newName.Replace("?", "");
            }
            return newName;
        }
    }
}
