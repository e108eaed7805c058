/*
 * Fills an Excel prospect template with the data of each INpdProspect and writes one file per
 * prospect, using NPOI's XSSF workbook model; importing is not implemented, and both import
 * overloads throw. ExportAsExcelFileStream buffers the template once. For every prospect it then
 * opens a fresh workbook from those bytes, hands up to three sheets to SetCaseSheet (one per
 * case), and writes the result to disk. SetCaseSheet writes to fixed row and cell positions, so it
 * relies on the template already holding those rows and cells. The two formatting helpers turn
 * enum values into the text shown in the sheet. Prospects share nothing but the buffered template
 * bytes and the file counter.
 */
using System.Collections.Generic;
using System.IO;
using Dorvorio.Shared.Models.NOD.Prospect;
using NPOI.XSSF.UserModel;

namespace Dorvorio.IO.NOD.Prospects
{
    /// <summary>
    /// Implements IProspectExcelIo for export only and holds no fields, so no state is carried from
    /// one call to the next.
    /// </summary>
    public class ProspectExcelIoClosedXml : IProspectExcelIo
    {
        /// <summary>
        /// Every call throws NotSupportedException without touching the path, so callers of the
        /// interface cannot import prospects through this class.
        /// </summary>
        public INpdProspect ImportProspect(string filePath)
        {
            throw new System.NotSupportedException("Importing prospects is not supported.");
        }

        /// <summary>
        /// Like the path overload, the byte array is ignored and NotSupportedException is thrown on
        /// every call.
        /// </summary>
        public INpdProspect ImportProspect(byte[] source)
        {
            throw new System.NotSupportedException("Importing prospects is not supported.");
        }

        /// <summary>
        /// Each prospect is filled into a fresh workbook read from the template and written to
        /// outputPath; with several prospects, each file name gets the prospect's 1-based position
        /// added (name_1.xlsx, name_2.xlsx, ...). The template's layout decides which rows and cells exist.
        /// </summary>
        public void ExportAsExcelFileStream(string outputPath, Stream excelTemplate,
            IEnumerable<INpdProspect> prospects)
        {
            // The template is copied into a byte array first because a stream can only be read
            // forward once, and a second read would start at its end. Rebuilding each workbook
            // from the bytes gives every prospect an untouched template instead of one already
            // filled by the previous prospect.
            byte[] templateBytes;
            using (var templateCopy = new MemoryStream())
            {
                excelTemplate.CopyTo(templateCopy);
                templateBytes = templateCopy.ToArray();
            }

            // The sequence is materialized into a list so its Count is known before the loop; that
            // count decides whether file names get a numeric suffix. An empty sequence writes no
            // file at all.
            var prospectList = new List<INpdProspect>(prospects);
            int number = 0;
            foreach (var p in prospectList)
            {
                // The template stream is read once from its current position; each prospect gets
                // a new in-memory workbook built from that copy.
                XSSFWorkbook wb = new XSSFWorkbook(new MemoryStream(templateBytes));

                // NPOI sheet indices are zero-based, so these are the second, third and fourth
                // sheets, and the sheet at index 0 is never written to. All three are looked up
                // before NumberOfCases is checked, so the template needs at least four sheets even
                // for single-case prospects.
                var firstSheet = wb.GetSheetAt(1);
                var secondSheet = wb.GetSheetAt(2);
                var thirdSheet = wb.GetSheetAt(3);

                // Case1 is written for every prospect, whatever NumberOfCases says.
                SetCaseSheet(firstSheet, p, p.Case1);

                // The two checks are exclusive: with 2 cases the second sheet gets Case2, and with
                // 3 cases the second and third sheets get Case2 and Case3. Any other count, such
                // as 1 or 0, leaves the second and third sheets as they are in the template.
                if (p.NumberOfCases == 2)
                {
                    SetCaseSheet(secondSheet, p, p.Case2);
                }

                if (p.NumberOfCases == 3)
                {
                    SetCaseSheet(secondSheet, p, p.Case2);
                    SetCaseSheet(thirdSheet, p, p.Case3);
                }

                // FileMode.Create truncates an existing file at the path or creates a new one.
                // The stream is closed after each write.
                number++;
                // Example: outputPath "out/report.xlsx" with three prospects gives
                // "out/report_1.xlsx", "out/report_2.xlsx" and "out/report_3.xlsx", while a single
                // prospect uses the path unchanged. When GetDirectoryName returns null, the ??
                // falls back to an empty directory, so Combine yields the bare file name.
                string path = prospectList.Count == 1 ? outputPath : Path.Combine(Path.GetDirectoryName(outputPath) ?? "",
                    Path.GetFileNameWithoutExtension(outputPath) + "_" + number + Path.GetExtension(outputPath));
                // Each workbook goes to its own file. An exception while opening the file or
                // writing stops the loop, so files already written for earlier prospects remain
                // and later prospects get none.
                using (FileStream excelFile = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    wb.Write(excelFile);
                }
            }
        }

        /// <summary>
        /// Copies one case and the prospect-wide fields into fixed positions of one sheet. NPOI
        /// rows and cells are zero-based, so GetRow(1).GetCell(4) is Excel cell E2 and
        /// GetRow(7).GetCell(3) is D8. GetRow and GetCell return null for rows or cells the
        /// template never defined, so every position written here must exist in the template, and
        /// moving a field means changing both the template and these indices. Header, reservoir and
        /// probability data come from the prospect and repeat on every case sheet, while resources,
        /// parameters, temperature, pressure, cutoffs and comments come from pCase.
        /// </summary>
        private void SetCaseSheet(NPOI.SS.UserModel.ISheet sheet, INpdProspect prospect, Case pCase)
        {
            //Prospect name
            sheet.GetRow(1).GetCell(4).SetCellValue(prospect.Name);
            //Prospect type
            sheet.GetRow(1).GetCell(6).SetCellValue(prospect.ProspectType.ToString());

            //Hydrocarbon case
            sheet.GetRow(3).GetCell(2).SetCellValue(GetFormattedHcCase(pCase.HcCase));
            //Prospect case
            sheet.GetRow(4).GetCell(2).SetCellValue(GetFormattedProspectCase(pCase.CaseNumber));
            //Block
            sheet.GetRow(1).GetCell(2).SetCellValue(prospect.Block);
            //Reported by company
            sheet.GetRow(3).GetCell(4).SetCellValue(prospect.ReportedByCompany);
            //Reference document
            sheet.GetRow(3).GetCell(6).SetCellValue(prospect.ReferenceDocument);
            //Assessment year
            sheet.GetRow(3).GetCell(10).SetCellValue(prospect.AssessmentYear);
            //Structural element
            sheet.GetRow(4).GetCell(4).SetCellValue(prospect.StructuralElement);
            //Type of trap
            sheet.GetRow(4).GetCell(6).SetCellValue(prospect.TypeOfTrap);
            //Water depth
            sheet.GetRow(4).GetCell(8).SetCellValue(prospect.WaterDepthMeterMsl);
            //Seismic database
            sheet.GetRow(4).GetCell(10).SetCellValue(prospect.SeismicDatabase == SeismicDatabase.TwoDimensional ? "2D" : "3D");

            //Oil
            sheet.GetRow(7).GetCell(3).SetCellValue(pCase.InPlaceResources.OilMainPhase.LowP90);
            // Each resource block uses four adjacent columns in the order low (P90), mode, mean,
            // high (P10): columns D to G for main phases and H to K for associated phases.
            sheet.GetRow(7).GetCell(4).SetCellValue(pCase.InPlaceResources.OilMainPhase.BaseMode);
            sheet.GetRow(7).GetCell(5).SetCellValue(pCase.InPlaceResources.OilMainPhase.BaseMean);
            sheet.GetRow(7).GetCell(6).SetCellValue(pCase.InPlaceResources.OilMainPhase.HighP10);

            //Gas main
            sheet.GetRow(8).GetCell(3).SetCellValue(pCase.InPlaceResources.GasMainPhase.LowP90);
            // Gas sits one row below oil in the same columns, so in-place resources fill Excel
            // rows 8 and 9. The recoverable blocks below repeat the pattern on rows 10 and 11.
            sheet.GetRow(8).GetCell(4).SetCellValue(pCase.InPlaceResources.GasMainPhase.BaseMode);
            sheet.GetRow(8).GetCell(5).SetCellValue(pCase.InPlaceResources.GasMainPhase.BaseMean);
            sheet.GetRow(8).GetCell(6).SetCellValue(pCase.InPlaceResources.GasMainPhase.HighP10);

            //Oil ass.
            sheet.GetRow(7).GetCell(7).SetCellValue(pCase.InPlaceResources.OilAssociatedPhase.LowP90);
            sheet.GetRow(7).GetCell(8).SetCellValue(pCase.InPlaceResources.OilAssociatedPhase.BaseMode);
            sheet.GetRow(7).GetCell(9).SetCellValue(pCase.InPlaceResources.OilAssociatedPhase.BaseMean);
            sheet.GetRow(7).GetCell(10).SetCellValue(pCase.InPlaceResources.OilAssociatedPhase.HighP10);

            //Gas ass.
            sheet.GetRow(8).GetCell(7).SetCellValue(pCase.InPlaceResources.GasAssociatedPhase.LowP90);
            sheet.GetRow(8).GetCell(8).SetCellValue(pCase.InPlaceResources.GasAssociatedPhase.BaseMode);
            sheet.GetRow(8).GetCell(9).SetCellValue(pCase.InPlaceResources.GasAssociatedPhase.BaseMean);
            sheet.GetRow(8).GetCell(10).SetCellValue(pCase.InPlaceResources.GasAssociatedPhase.HighP10);

            //Recoverable oil
            sheet.GetRow(9).GetCell(3).SetCellValue(pCase.RecoverableResources.OilMainPhase.LowP90);
            sheet.GetRow(9).GetCell(4).SetCellValue(pCase.RecoverableResources.OilMainPhase.BaseMode);
            sheet.GetRow(9).GetCell(5).SetCellValue(pCase.RecoverableResources.OilMainPhase.BaseMean);
            sheet.GetRow(9).GetCell(6).SetCellValue(pCase.RecoverableResources.OilMainPhase.HighP10);

            //Recoverable gas main
            sheet.GetRow(10).GetCell(3).SetCellValue(pCase.RecoverableResources.GasMainPhase.LowP90);
            sheet.GetRow(10).GetCell(4).SetCellValue(pCase.RecoverableResources.GasMainPhase.BaseMode);
            sheet.GetRow(10).GetCell(5).SetCellValue(pCase.RecoverableResources.GasMainPhase.BaseMean);
            sheet.GetRow(10).GetCell(6).SetCellValue(pCase.RecoverableResources.GasMainPhase.HighP10);

            //Recoverable oil ass.
            sheet.GetRow(9).GetCell(7).SetCellValue(pCase.RecoverableResources.OilAssociatedPhase.LowP90);
            sheet.GetRow(9).GetCell(8).SetCellValue(pCase.RecoverableResources.OilAssociatedPhase.BaseMode);
            sheet.GetRow(9).GetCell(9).SetCellValue(pCase.RecoverableResources.OilAssociatedPhase.BaseMean);
            sheet.GetRow(9).GetCell(10).SetCellValue(pCase.RecoverableResources.OilAssociatedPhase.HighP10);

            //Recoverable gas ass.
            sheet.GetRow(10).GetCell(7).SetCellValue(pCase.RecoverableResources.GasAssociatedPhase.LowP90);
            sheet.GetRow(10).GetCell(8).SetCellValue(pCase.RecoverableResources.GasAssociatedPhase.BaseMode);
            sheet.GetRow(10).GetCell(9).SetCellValue(pCase.RecoverableResources.GasAssociatedPhase.BaseMean);
            sheet.GetRow(10).GetCell(10).SetCellValue(pCase.RecoverableResources.GasAssociatedPhase.HighP10);

            //Reservoir Chrono/Lito
            sheet.GetRow(11).GetCell(2).SetCellValue(prospect.Reservoir.ReservoirChronoFrom);
            // Chrono and litho ranges take two rows each, "from" on Excel row 12 and "to" on row
            // 13, with chrono in column C and litho in column E.
            sheet.GetRow(12).GetCell(2).SetCellValue(prospect.Reservoir.ReservoirChronoTo);
            sheet.GetRow(11).GetCell(4).SetCellValue(prospect.Reservoir.ReservoirLithoFrom);
            sheet.GetRow(12).GetCell(4).SetCellValue(prospect.Reservoir.ReservoirLithoTo);

            //Source rock Chrono/Lito
            sheet.GetRow(11).GetCell(6).SetCellValue(prospect.Reservoir.SourceRockChronoPrimary);
            // Source rock repeats the same two-row pattern in columns G and I, with primary on the
            // upper row and secondary on the lower one. Seal uses column K for chrono on the upper
            // row and litho on the lower one.
            sheet.GetRow(12).GetCell(6).SetCellValue(prospect.Reservoir.SourceRockChronoSecondary);
            sheet.GetRow(11).GetCell(8).SetCellValue(prospect.Reservoir.SourceRockLithoPrimary);
            sheet.GetRow(12).GetCell(8).SetCellValue(prospect.Reservoir.SourceRockLithoSecondary);

            //Seal Chrono/Lito
            sheet.GetRow(11).GetCell(10).SetCellValue(prospect.Reservoir.SealChrono);
            sheet.GetRow(12).GetCell(10).SetCellValue(prospect.Reservoir.SealLitho);

            //Probability
            sheet.GetRow(14).GetCell(2).SetCellValue(prospect.Probability.TotalCase);
            // Probability values fill Excel rows 15 and 16 in columns C, E, G and I. They come
            // from the prospect, not the case, so every case sheet shows the same probabilities.
            sheet.GetRow(14).GetCell(4).SetCellValue(prospect.Probability.OilCase);
            sheet.GetRow(14).GetCell(6).SetCellValue(prospect.Probability.GasCase);
            sheet.GetRow(14).GetCell(8).SetCellValue(prospect.Probability.OilAndGasCase);
            sheet.GetRow(15).GetCell(2).SetCellValue(prospect.Probability.ReservoirP1);
            sheet.GetRow(15).GetCell(4).SetCellValue(prospect.Probability.TrapP2);
            sheet.GetRow(15).GetCell(6).SetCellValue(prospect.Probability.ChargeP3);
            sheet.GetRow(15).GetCell(8).SetCellValue(prospect.Probability.RetentionP4);

            //Expert elicitation
            //Low
            sheet.GetRow(17).GetCell(2).SetCellValue(pCase.Parameters.DepthToTopOfProspect.Low);
            // The parameter table puts one parameter per row, from Excel row 18 (index 17) to row
            // 34 (index 33), with low, base and high in columns C, D and E of the same row. A new
            // parameter therefore needs a new template row and the same row index in all three
            // groups.
            sheet.GetRow(18).GetCell(2).SetCellValue(pCase.Parameters.AreaOfClosure.Low);
            sheet.GetRow(19).GetCell(2).SetCellValue(pCase.Parameters.ReservoirThickness.Low);
            sheet.GetRow(20).GetCell(2).SetCellValue(pCase.Parameters.HcColumnInProspect.Low);
            sheet.GetRow(21).GetCell(2).SetCellValue(pCase.Parameters.GrossRockVol.Low);
            sheet.GetRow(22).GetCell(2).SetCellValue(pCase.Parameters.NetGross.Low);
            sheet.GetRow(23).GetCell(2).SetCellValue(pCase.Parameters.Porosity.Low);
            sheet.GetRow(24).GetCell(2).SetCellValue(pCase.Parameters.Permeability.Low);
            sheet.GetRow(25).GetCell(2).SetCellValue(pCase.Parameters.WaterSaturation.Low);
            sheet.GetRow(26).GetCell(2).SetCellValue(pCase.Parameters.Bg.Low);
            sheet.GetRow(27).GetCell(2).SetCellValue(pCase.Parameters.Bo.Low);
            sheet.GetRow(28).GetCell(2).SetCellValue(pCase.Parameters.GorFreeGas.Low);
            sheet.GetRow(29).GetCell(2).SetCellValue(pCase.Parameters.GorOil.Low);
            sheet.GetRow(30).GetCell(2).SetCellValue(pCase.Parameters.RecovOilMain.Low);
            sheet.GetRow(31).GetCell(2).SetCellValue(pCase.Parameters.RecovGasAss.Low);
            sheet.GetRow(32).GetCell(2).SetCellValue(pCase.Parameters.RecovGasMain.Low);
            sheet.GetRow(33).GetCell(2).SetCellValue(pCase.Parameters.RecovLiquidAss.Low);

            //Base
            sheet.GetRow(17).GetCell(3).SetCellValue(pCase.Parameters.DepthToTopOfProspect.Base);
            // Base values share rows with the low values, one column to the right.
            sheet.GetRow(18).GetCell(3).SetCellValue(pCase.Parameters.AreaOfClosure.Base);
            sheet.GetRow(19).GetCell(3).SetCellValue(pCase.Parameters.ReservoirThickness.Base);
            sheet.GetRow(20).GetCell(3).SetCellValue(pCase.Parameters.HcColumnInProspect.Base);
            sheet.GetRow(21).GetCell(3).SetCellValue(pCase.Parameters.GrossRockVol.Base);
            sheet.GetRow(22).GetCell(3).SetCellValue(pCase.Parameters.NetGross.Base);
            sheet.GetRow(23).GetCell(3).SetCellValue(pCase.Parameters.Porosity.Base);
            sheet.GetRow(24).GetCell(3).SetCellValue(pCase.Parameters.Permeability.Base);
            sheet.GetRow(25).GetCell(3).SetCellValue(pCase.Parameters.WaterSaturation.Base);
            sheet.GetRow(26).GetCell(3).SetCellValue(pCase.Parameters.Bg.Base);
            sheet.GetRow(27).GetCell(3).SetCellValue(pCase.Parameters.Bo.Base);
            sheet.GetRow(28).GetCell(3).SetCellValue(pCase.Parameters.GorFreeGas.Base);
            sheet.GetRow(29).GetCell(3).SetCellValue(pCase.Parameters.GorOil.Base);
            sheet.GetRow(30).GetCell(3).SetCellValue(pCase.Parameters.RecovOilMain.Base);
            sheet.GetRow(31).GetCell(3).SetCellValue(pCase.Parameters.RecovGasAss.Base);
            sheet.GetRow(32).GetCell(3).SetCellValue(pCase.Parameters.RecovGasMain.Base);
            sheet.GetRow(33).GetCell(3).SetCellValue(pCase.Parameters.RecovLiquidAss.Base);

            //High
            sheet.GetRow(17).GetCell(4).SetCellValue(pCase.Parameters.DepthToTopOfProspect.High);
            // High values take the column after base, so a parameter's low, base and high read
            // left to right in one row.
            sheet.GetRow(18).GetCell(4).SetCellValue(pCase.Parameters.AreaOfClosure.High);
            sheet.GetRow(19).GetCell(4).SetCellValue(pCase.Parameters.ReservoirThickness.High);
            sheet.GetRow(20).GetCell(4).SetCellValue(pCase.Parameters.HcColumnInProspect.High);
            sheet.GetRow(21).GetCell(4).SetCellValue(pCase.Parameters.GrossRockVol.High);
            sheet.GetRow(22).GetCell(4).SetCellValue(pCase.Parameters.NetGross.High);
            sheet.GetRow(23).GetCell(4).SetCellValue(pCase.Parameters.Porosity.High);
            sheet.GetRow(24).GetCell(4).SetCellValue(pCase.Parameters.Permeability.High);
            sheet.GetRow(25).GetCell(4).SetCellValue(pCase.Parameters.WaterSaturation.High);
            sheet.GetRow(26).GetCell(4).SetCellValue(pCase.Parameters.Bg.High);
            sheet.GetRow(27).GetCell(4).SetCellValue(pCase.Parameters.Bo.High);
            sheet.GetRow(28).GetCell(4).SetCellValue(pCase.Parameters.GorFreeGas.High);
            sheet.GetRow(29).GetCell(4).SetCellValue(pCase.Parameters.GorOil.High);
            sheet.GetRow(30).GetCell(4).SetCellValue(pCase.Parameters.RecovOilMain.High);
            sheet.GetRow(31).GetCell(4).SetCellValue(pCase.Parameters.RecovGasAss.High);
            sheet.GetRow(32).GetCell(4).SetCellValue(pCase.Parameters.RecovGasMain.High);
            sheet.GetRow(33).GetCell(4).SetCellValue(pCase.Parameters.RecovLiquidAss.High);

            //Temperature/Pressure
            sheet.GetRow(34).GetCell(2).SetCellValue(pCase.TemperatureTopRes);
            // Temperature and pressure follow directly after the parameter rows, in column C of
            // Excel rows 35 and 36.
            sheet.GetRow(35).GetCell(2).SetCellValue(pCase.PressureTopRes);

            //Commerciality parameters
            sheet.GetRow(36).GetCell(2).SetCellValue(pCase.CutoffCriteria1);
            // The three cutoff criteria sit side by side on Excel row 37, columns C to E; the case
            // comments then go back up to Excel cell F17.
            sheet.GetRow(36).GetCell(3).SetCellValue(pCase.CutoffCriteria2);
            sheet.GetRow(36).GetCell(4).SetCellValue(pCase.CutoffCriteria3);

            //Comments
            sheet.GetRow(16).GetCell(5).SetCellValue(pCase.Comments);
        }

        /// <summary>
        /// Maps the hydrocarbon case to the label written into Excel cell C4.
        /// </summary>
        private string GetFormattedHcCase(HydrocarbonCase hcCase)
        {
            switch (hcCase)
            {
                case HydrocarbonCase.Oil:
                    return "Oil";

                case HydrocarbonCase.Gas:
                    return "Gas";

                case HydrocarbonCase.OilAndGas:
                    return "Oil&Gas";
                default:
                    // Any value beyond the three listed, including an undefined value cast to the
                    // enum, is shown as "N/A".
                    return "N/A";
            }
        }

        /// <summary>
        /// Maps the case number to the "k of n" label written into Excel cell C5.
        /// </summary>
        private string GetFormattedProspectCase(Case.ProspectCaseNumber caseNr)
        {
            switch (caseNr)
            {
                case Case.ProspectCaseNumber.OneOfOne:
                    return "1 of 1";

                case Case.ProspectCaseNumber.OneOfTwo:
                    return "1 of 2";

                case Case.ProspectCaseNumber.OneOfThree:
                    return "1 of 3";

                case Case.ProspectCaseNumber.TwoOfTwo:
                    return "2 of 2";

                case Case.ProspectCaseNumber.TwoOfThree:
                    return "2 of 3";

                case Case.ProspectCaseNumber.ThreeOfThree:
                    return "3 of 3";

                default:
                    // An unlisted value is shown as "1 of 1", the same text as OneOfOne, so the
                    // sheet cannot tell the two apart.
                    return "1 of 1";
            }
        }
    }
}
