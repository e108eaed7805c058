/*
 * Fills copies of an Excel template with application-area data through NPOI's XSSF model and saves
 * each to a path. Positions are zero-based row and column indices, so row 3, column 1 is cell B4.
 * The template must already contain each row and cell written, because NPOI's GetRow and GetCell
 * return null for missing ones.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ApplicationAreas;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;

namespace Dorvorio.IO.NOD.Applications
{
    public class ApplicationAreaExcelIoClosedXml : IApplicationExcelIo
    {
        /// <summary>
        /// Loads the template into memory, fills three sheets, then writes the whole workbook to
        /// outputPath; FileMode.Create overwrites any existing file, and the template stream is
        /// only read.
        /// </summary>
        public void ExportAsExcelFileStream(string outputPath, Stream excelTemplate, Shared.Models.NOD.Applications.IApplicationArea area, List<ProspectRowData> resources)
        {
            var workbook = new XSSFWorkbook(excelTemplate);

            // Indices are zero-based, so 2 is the third sheet; table 2 goes to index 4 and table 3
            // to index 3.
            var sheet2 = workbook.GetSheetAt(2);
            var sheet4 = workbook.GetSheetAt(4);
            var sheet3 = workbook.GetSheetAt(3);

            SetTable1Sheet(sheet2, area);
            SetTable2Sheet(sheet4, resources);
            SetTable3Sheet(sheet3, area);

            using (FileStream targetStream = new FileStream(outputPath, FileMode.Create, FileAccess.Write))
            {
                workbook.Write(targetStream);
                targetStream.Dispose();
            }
        }

        private void SetTable1Sheet(ISheet sheet, Shared.Models.NOD.Applications.IApplicationArea area)
        {
            // Blocks go down column B from row 4, trimmed; for example, two blocks land in B4 and
            // B5.
            for (int i=0;i<area.Blocks.Length;i++)
            {
                var block = area.Blocks[i].Trim();
                sheet.GetRow(i + 3).GetCell(1).SetCellValue(block);
            }

            // Region, license reference and stratigraphic delimitation are single values, written
            // only to C4, D4 and E4.
            sheet.GetRow(3).GetCell(2).SetCellValue(area.Region);
            sheet.GetRow(3).GetCell(3).SetCellValue(area.LicenseReferenceForAdditionalAcreage);
            sheet.GetRow(3).GetCell(4).SetCellValue(area.StratigraphicDelimitation);

            // Participants use the same rows as the blocks, starting at row 4, with name, role and
            // three share values in columns F to J.
            for (int i = 0; i < area.Participants.Count; i++)
            {
                var p = area.Participants[i];

                sheet.GetRow(i+3).GetCell(5).SetCellValue(p.CompanyName);
                sheet.GetRow(i + 3).GetCell(6).SetCellValue(p.OperatorPartner);
                sheet.GetRow(i + 3).GetCell(7).SetCellValue(p.SharePreferred);
                sheet.GetRow(i + 3).GetCell(8).SetCellValue(p.ShareLower);
                sheet.GetRow(i + 3).GetCell(9).SetCellValue(p.ShareUpper);
            }
        }

        private void SetTable2Sheet(ISheet sheet, List<ProspectRowData> resources)
        {
            if (resources.Any())
            {
                var start = 4;
                // Only prospects marked as included are written, starting at row index 4, which is
                // row 5.
                foreach (var item in resources.Where(x => x.IsIncluded).ToList())
                {
                    // Name and short type appear only on the prospect's first row.
                    sheet.GetRow(start).GetCell(1).SetCellValue(item.Name);
                    sheet.GetRow(start).GetCell(2).SetCellValue(GetShortProspectType(item.Type));

                    // Each prospect always takes three rows, because start advances even for cases
                    // it lacks; for example, prospects with two cases and one case fill rows 5 and
                    // 6, then row 8, leaving rows 7, 9 and 10 blank.
                    for (int caseNum=0;caseNum< 3;caseNum++)
                    {
                        if (caseNum <= item.NumCases - 1)
                        {
                            sheet.GetRow(start).GetCell(3).SetCellValue(GetPrettyHcType(item.HcCases[caseNum]));
                            // The first index of the unrisked oil and gas arrays picks one of
                            // three columns and the second picks the case; a case's values span
                            // columns D to P.
                            sheet.GetRow(start).GetCell(4).SetCellValue(item.UnriskedOil[0][caseNum]);
                            sheet.GetRow(start).GetCell(5).SetCellValue(item.UnriskedOil[1][caseNum]);
                            sheet.GetRow(start).GetCell(6).SetCellValue(item.UnriskedOil[2][caseNum]);
                            sheet.GetRow(start).GetCell(7).SetCellValue(item.UnriskedGas[0][caseNum]);
                            sheet.GetRow(start).GetCell(8).SetCellValue(item.UnriskedGas[1][caseNum]);
                            sheet.GetRow(start).GetCell(9).SetCellValue(item.UnriskedGas[2][caseNum]);
                            sheet.GetRow(start).GetCell(10).SetCellValue(item.DiscProbability[caseNum]);
                            sheet.GetRow(start).GetCell(11).SetCellValue(item.ResInAcreageAppliedFor[caseNum]);
                            sheet.GetRow(start).GetCell(12).SetCellValue(item.ReservoirStratLevel[caseNum]);
                            sheet.GetRow(start).GetCell(13).SetCellValue(item.ReservoirDepth[caseNum]);
                            sheet.GetRow(start).GetCell(14).SetCellValue(item.NearestName[caseNum]);
                            sheet.GetRow(start).GetCell(15).SetCellValue(item.NearestKm[caseNum]);
                        }

                        start++;
                    }
                }
            }
        }

        private void SetTable3Sheet(ISheet sheet, Shared.Models.NOD.Applications.IApplicationArea area)
        {
            // When another license's work program is reused, only G3 gets an X and no phases are
            // written; the importer checks that same X to skip the work program.
            if (area.WorkProgram.UseWorkProgramFromAnotherLicense)
            {
                sheet.GetRow(2).GetCell(6).SetCellValue("X");
                return;
            }
            // Set only on this path, so the spreadsheet application recalculates formulas that
            // depend on the values written below when the file is opened.
            sheet.ForceFormulaRecalculation = true;
            // Phases are sorted by phase number and written from row 6 down, with duration,
            // program and decision in columns D to F; the phase number itself is not written.
            var phases = area.WorkProgram.Phases.OrderBy(x => x.Phase).ToList();

            for (int i=0; i< phases.Count; i++)
            {
                var p = phases[i];

                sheet.GetRow(i + 5).GetCell(3).SetCellValue(p.DurationYear);
                sheet.GetRow(i + 5).GetCell(4).SetCellValue(p.WorkProgram);
                sheet.GetRow(i + 5).GetCell(5).SetCellValue(p.Decision);
            }

            // The extension period goes to F11, the cell the importer reads it from.
            sheet.GetRow(10).GetCell(5).SetCellValue(area.WorkProgram.ExtensionPeriod);
        }

        /// <summary>
        /// Same template-to-file flow as the area export, but only the sheet at index 2 is filled.
        /// </summary>
        public void ExportCompanyInformationExcelFileStream(string outputPath, Stream excelTemplate, Pres.MonoBehaviours.UI.Modals.ApaApplication.ApaModel applicationData)
        {
            var workbook = new XSSFWorkbook(excelTemplate);

            var sheet2 = workbook.GetSheetAt(2);

            SetCompanyInfoSheet(sheet2, applicationData);
            
            using (FileStream targetStream = new FileStream(outputPath, FileMode.Create, FileAccess.Write))
            {
                workbook.Write(targetStream);
                targetStream.Dispose();
            }
        }

        private void SetCompanyInfoSheet(ISheet sheet, Pres.MonoBehaviours.UI.Modals.ApaApplication.ApaModel applicationData)
        {
            // Applications are written in ascending priority, after the company name goes to E3.
            var applications = applicationData.Applications.OrderBy(x => x.Priority);
            sheet.GetRow(2).GetCell(4).SetCellValue(applicationData.Company);
            // Each application gets a five-row block starting at row 6: its id, region and Pl go
            // on the block's first row and its participants on consecutive rows from there, so the
            // second application starts at row 11.
            int start = 5;

            foreach (var application in applications)
            {
                sheet.GetRow(start).GetCell(2).SetCellValue(application.ApplicationId);
                sheet.GetRow(start).GetCell(3).SetCellValue(application.Region);
                sheet.GetRow(start).GetCell(4).SetCellValue(application.Pl);
                if (application.Participants.Any()) {
                    for (int i=0;i< application.Participants.Length; i++) {
                        var participant = application.Participants[i];
                        sheet.GetRow(start+i).GetCell(5).SetCellValue(participant.CompanyName);
                        sheet.GetRow(start+i).GetCell(6).SetCellValue(participant.OperatorPartner);
                        // Shares are written as text with at most two decimals in the current
                        // culture; for example, 33.333 becomes 33.33 and 40 becomes 40.
                        sheet.GetRow(start+i).GetCell(7).SetCellValue(participant.SharePreferred.ToString("0.##"));
                        sheet.GetRow(start+i).GetCell(8).SetCellValue(participant.ShareLower.ToString("0.##"));
                        sheet.GetRow(start+i).GetCell(9).SetCellValue(participant.ShareUpper.ToString("0.##"));

                        // Only a true flag writes an X; false leaves the template cell as it was.
                        if (participant.ApplicationDeliveredBy)
                        {
                            sheet.GetRow(start + i).GetCell(10).SetCellValue("X");
                        }
                        if (participant.FeePaidBy)
                        {
                            sheet.GetRow(start + i).GetCell(11).SetCellValue("X");
                        }
                    }
                }

                start += 5;
            }
        }

        /// <summary>
        /// Maps the prospect type to one letter; any unrecognised value, null included, is written
        /// as P.
        /// </summary>
        private string GetShortProspectType(string type)
        {
            switch (type)
            {
                case "Lead":
                    return "L";
                case "Prospect":
                    return "P";
                case "Discovery":
                    return "D";
                default:
                    return "P";
            }
        }

        /// <summary>
        /// Both spellings of combined oil and gas print as Oil&amp;Gas; anything else, null
        /// included, prints N/A.
        /// </summary>
        private string GetPrettyHcType(string hcType)
        {
            switch(hcType)
            {
                case "Oil":
                    return "Oil";
                case "Gas":
                    return "Gas";
                case "Oil&Gas":
                    return "Oil&Gas";
                case "OilAndGas":
                    return "Oil&Gas";
                default:
                    return "N/A";
            }
        }

        /// <summary>
        /// Removes every slash and question mark; for example, A/B? becomes AB.
        /// </summary>
        private static string CleanedName(string name)
        {
            string newName = name;
            if (name.Contains("/") == true)
            {
                newName = name.Replace("/", "");
            }
            if (name.Contains("?") == true)
            {
                newName = newName.Replace("?", "");
            }
            return newName;
        }
    }
}
