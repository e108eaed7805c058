/*
 * Builds an NpdProspectCases object from a prospect workbook, either from a file path or from
 * bytes held in memory. Both import methods take the prospect-level fields and the first case from
 * worksheet 1. They then read case sheets 2 and 3 only when the first case reports that the
 * prospect has two or three cases. ParseCase maps one sheet's fixed cell layout onto a Case, and
 * small helpers turn cell text into enum values. Export is not supported, and both export methods
 * throw.
 */
using Dorvorio.Core.ExceptionHandling;
using Dorvorio.IO.utils;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.NOD.Prospect;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using FlexFramework.Excel;

namespace Dorvorio.IO.NOD.Prospects
{
    using static FlexReaderUtils;
    /// <summary>
    /// Reads workbooks only; the cell-level helpers TryParseString, TryParseInt and TryParseDouble
    /// come from FlexReaderUtils through the static using above.
    /// </summary>
    public class ProspectExcelIoFlexReader : IProspectExcelIo
    {
        /// <summary>
        /// File-path import with no exception handling, so any failure while opening the workbook
        /// or parsing a cell reaches the caller. The prospect is created with id 0 and Guid.Empty,
        /// whereas the byte-array overload uses NpdProspect.DefaultNullIntValue and a fresh Guid.
        /// </summary>
        public INpdProspect ImportProspect(string filePath)
        {
            WorkBook workBook = new WorkBook(filePath, null);

            // Get all worksheets
            WorkSheet mainSheet = workBook[1];
            // Sheets 2 and 3 are fetched on every import, before the case count is known, even
            // when only one case will be parsed.
            WorkSheet case1Sheet = workBook[2];
            WorkSheet case2Sheet = workBook[3];

            // Parse cases
            Case case1 = ParseCase(mainSheet);
            Case case2 = null;
            Case case3 = null;

            // The case count comes only from the main sheet's C5. For example, "1 of 3" gives
            // OneOfThree, so sheets 2 and 3 become cases 2 and 3. "1 of 1", "2 of 2" or any
            // unrecognised text on the main sheet yields a single case.
            if (case1.CaseNumber == Case.ProspectCaseNumber.OneOfTwo)
                case2 = ParseCase(case1Sheet);
            else if (case1.CaseNumber == Case.ProspectCaseNumber.OneOfThree)
            {
                case2 = ParseCase(case1Sheet);
                case3 = ParseCase(case2Sheet);
            }

            // Parse fields
            string prospectId = TryParseString(mainSheet["E2"]);
            // An empty or non-text cell gives ProspectType.NotSet. A text value that is not an
            // exact enum name makes Enum.Parse throw.
            ProspectType prospectType = TryParseProspectType(mainSheet["G2"]);

            // Compose npd prospect data
            NpdProspectCases prospect = new NpdProspectCases(prospectId, 0, Guid.Empty, prospectType, new GeoJSON.Net.Geometry.MultiPolygon(new List<GeoJSON.Net.Geometry.Polygon>()));
            // Case positions 1 to 3 follow sheet order, not the case number each sheet reports in
            // its own C5.
            prospect.AddCase(case1, 1);


            if (case2 != null)
            {
                prospect.AddCase(case2, 2);
            }
            if (case3 != null)
            {
                prospect.AddCase(case3, 3);
            }

            // Prospect header cells sit in rows 2, 4 and 5 of the main sheet. AssessmentYear and
            // WaterDepthMeterMsl are the only integer fields among them.
            prospect.ReportedByCompany = TryParseString(mainSheet["E4"]);
            prospect.Block = TryParseString(mainSheet["C2"]);
            prospect.ReferenceDocument = TryParseString(mainSheet["G4"]);
            prospect.AssessmentYear = TryParseInt(mainSheet["K4"]);
            prospect.StructuralElement = TryParseString(mainSheet["E5"]);
            prospect.TypeOfTrap = TryParseString(mainSheet["G5"]);
            prospect.WaterDepthMeterMsl = TryParseInt(mainSheet["I5"]);

            string seisType = TryParseString(mainSheet["K5"]);
            // The comparison is exact and case-sensitive. "2D" gives TwoDimensional, while "2d",
            // "3D" and an empty cell all give ThreeDimensional.
            prospect.SeismicDatabase = seisType.Equals("2D") ? SeismicDatabase.TwoDimensional : SeismicDatabase.ThreeDimensional;

            // Rows 12 and 13 hold pairs: from/to for reservoir chrono and litho, primary/secondary
            // for source rock, and chrono/litho for the seal in column K.
            prospect.Reservoir.ReservoirChronoFrom = TryParseString(mainSheet["C12"]);
            prospect.Reservoir.ReservoirChronoTo = TryParseString(mainSheet["C13"]);
            prospect.Reservoir.ReservoirLithoFrom = TryParseString(mainSheet["E12"]);
            prospect.Reservoir.ReservoirLithoTo = TryParseString(mainSheet["E13"]);
            prospect.Reservoir.SourceRockChronoPrimary = TryParseString(mainSheet["G12"]);
            prospect.Reservoir.SourceRockChronoSecondary = TryParseString(mainSheet["G13"]);
            prospect.Reservoir.SourceRockLithoPrimary = TryParseString(mainSheet["I12"]);
            prospect.Reservoir.SourceRockLithoSecondary = TryParseString(mainSheet["I13"]);
            prospect.Reservoir.SealChrono = TryParseString(mainSheet["K12"]);
            prospect.Reservoir.SealLitho = TryParseString(mainSheet["K13"]);

            // Row 15 holds the probability for each hydrocarbon outcome (total, oil, gas, oil and
            // gas). Row 16 holds the four factors P1 to P4 in columns C, E, G and I.
            prospect.Probability.TotalCase = TryParseDouble(mainSheet["C15"]);
            prospect.Probability.OilCase = TryParseDouble(mainSheet["E15"]);
            prospect.Probability.GasCase = TryParseDouble(mainSheet["G15"]);
            prospect.Probability.OilAndGasCase = TryParseDouble(mainSheet["I15"]);
            prospect.Probability.ReservoirP1 = TryParseDouble(mainSheet["C16"]);
            prospect.Probability.TrapP2 = TryParseDouble(mainSheet["E16"]);
            prospect.Probability.ChargeP3 = TryParseDouble(mainSheet["G16"]);
            prospect.Probability.RetentionP4 = TryParseDouble(mainSheet["I16"]);

            return prospect;
        }
        /// <summary>
        /// Byte-array import that mirrors the file-path version cell for cell. Any exception,
        /// including a failure to open the bytes as a workbook, is logged with its message and the
        /// method returns null, so callers must check for null. Each call assigns a new Guid to the
        /// prospect.
        /// </summary>
        public INpdProspect ImportProspect(byte[] source)
        {
            try
            {
                // The using block disposes the MemoryStream on every exit, including the return
                // from inside it. By then every cell needed for the prospect has already been
                // read.
                using (Stream stream = new MemoryStream(source))
                {
                    WorkBook workBook = new WorkBook(stream);
                    // Get all worksheets
                    WorkSheet mainSheet = workBook[1];
                    WorkSheet case1Sheet = workBook[2];
                    WorkSheet case2Sheet = workBook[3];

                    // Parse cases
                    Case case1 = ParseCase(mainSheet);
                    Case case2 = null;
                    Case case3 = null;

                    if (case1.CaseNumber == Case.ProspectCaseNumber.OneOfTwo)
                        case2 = ParseCase(case1Sheet);
                    else if (case1.CaseNumber == Case.ProspectCaseNumber.OneOfThree)
                    {
                        case2 = ParseCase(case1Sheet);
                        case3 = ParseCase(case2Sheet);
                    }

                    // Parse fields
                    string prospectId = TryParseString(mainSheet["E2"]);
                    ProspectType prospectType = TryParseProspectType(mainSheet["G2"]);

                    // Compose npd prospect data
                    NpdProspectCases prospect = new NpdProspectCases(prospectId, NpdProspect.DefaultNullIntValue, Guid.NewGuid(), prospectType, new GeoJSON.Net.Geometry.MultiPolygon(new List<GeoJSON.Net.Geometry.Polygon>()));
                    // Cases are added in the same order and with the same positions as in the
                    // file-path import.
                    prospect.AddCase(case1, 1);

                    if (case2 != null)
                    {
                        prospect.AddCase(case2, 2);
                    }
                    if (case3 != null)
                    {
                        prospect.AddCase(case3, 3);
                    }

                    prospect.ReportedByCompany = TryParseString(mainSheet["E4"]);
                    prospect.Block = TryParseString(mainSheet["C2"]);
                    prospect.ReferenceDocument = TryParseString(mainSheet["G4"]);
                    prospect.AssessmentYear = TryParseInt(mainSheet["K4"]);
                    prospect.StructuralElement = TryParseString(mainSheet["E5"]);
                    prospect.TypeOfTrap = TryParseString(mainSheet["G5"]);
                    prospect.WaterDepthMeterMsl = TryParseInt(mainSheet["I5"]);

                    string seisType = TryParseString(mainSheet["K5"]);
                    prospect.SeismicDatabase = seisType.Equals("2D") ? SeismicDatabase.TwoDimensional : SeismicDatabase.ThreeDimensional;

                    prospect.Reservoir.ReservoirChronoFrom = TryParseString(mainSheet["C12"]);
                    prospect.Reservoir.ReservoirChronoTo = TryParseString(mainSheet["C13"]);
                    prospect.Reservoir.ReservoirLithoFrom = TryParseString(mainSheet["E12"]);
                    prospect.Reservoir.ReservoirLithoTo = TryParseString(mainSheet["E13"]);
                    prospect.Reservoir.SourceRockChronoPrimary = TryParseString(mainSheet["G12"]);
                    prospect.Reservoir.SourceRockChronoSecondary = TryParseString(mainSheet["G13"]);
                    prospect.Reservoir.SourceRockLithoPrimary = TryParseString(mainSheet["I12"]);
                    prospect.Reservoir.SourceRockLithoSecondary = TryParseString(mainSheet["I13"]);
                    prospect.Reservoir.SealChrono = TryParseString(mainSheet["K12"]);
                    prospect.Reservoir.SealLitho = TryParseString(mainSheet["K13"]);

                    prospect.Probability.TotalCase = TryParseDouble(mainSheet["C15"]);
                    prospect.Probability.OilCase = TryParseDouble(mainSheet["E15"]);
                    prospect.Probability.GasCase = TryParseDouble(mainSheet["G15"]);
                    prospect.Probability.OilAndGasCase = TryParseDouble(mainSheet["I15"]);
                    prospect.Probability.ReservoirP1 = TryParseDouble(mainSheet["C16"]);
                    prospect.Probability.TrapP2 = TryParseDouble(mainSheet["E16"]);
                    prospect.Probability.ChargeP3 = TryParseDouble(mainSheet["G16"]);
                    prospect.Probability.RetentionP4 = TryParseDouble(mainSheet["I16"]);

                    return prospect;
                }
            }
            catch (Exception e)
            {
                // Only the exception message is logged. Control then falls through to the null
                // return below.
                PlatformSpecificCodeSwitcher.Log($"Excel import failed with message {e.Message}.", true);
            }
            return null;
        }

        /// <summary>
        /// Reads one case from a sheet that uses the case layout. The main sheet and the extra case
        /// sheets share this layout, so the same cell addresses apply to each. Missing or
        /// non-numeric cells are handled by the FlexReaderUtils helpers, not here.
        /// </summary>
        private Case ParseCase(WorkSheet sheet)
        {
            // Parse fields
            string caseNumberStr = TryParseString(sheet["C5"]);
            // An unrecognised or empty C5 becomes OneOfOne by the default branch of
            // ParseCaseNumber. No exception is raised.
            Case.ProspectCaseNumber caseNumber = ParseCaseNumber(caseNumberStr);
            Case c1 = new Case(caseNumber);

            // C4 must hold exactly "Oil", "Gas" or "Oil&Gas"; ParseHydrocarbonCase turns anything
            // else into NotSet.
            string hcCase = TryParseString(sheet["C4"]);
            HydrocarbonCase prospectCase = ParseHydrocarbonCase(hcCase);
            c1.HcCase = prospectCase;

            // Resource block in rows 8 to 11. Rows 8 and 9 are in place and rows 10 and 11 are
            // recoverable. The even rows are oil and the odd rows are gas. Columns D to G fill the
            // main phase and H to K the associated phase, each in the order LowP90, BaseMode,
            // BaseMean, HighP10. For example, J10 becomes
            // RecoverableResources.OilAssociatedPhase.BaseMean.
            c1.InPlaceResources.OilMainPhase.LowP90 = TryParseDouble(sheet["D8"]);
            c1.InPlaceResources.OilMainPhase.BaseMode = TryParseDouble(sheet["E8"]);
            c1.InPlaceResources.OilMainPhase.BaseMean = TryParseDouble(sheet["F8"]);
            c1.InPlaceResources.OilMainPhase.HighP10 = TryParseDouble(sheet["G8"]);

            c1.InPlaceResources.GasMainPhase.LowP90 = TryParseDouble(sheet["D9"]);
            c1.InPlaceResources.GasMainPhase.BaseMode = TryParseDouble(sheet["E9"]);
            c1.InPlaceResources.GasMainPhase.BaseMean = TryParseDouble(sheet["F9"]);
            c1.InPlaceResources.GasMainPhase.HighP10 = TryParseDouble(sheet["G9"]);

            c1.InPlaceResources.OilAssociatedPhase.LowP90 = TryParseDouble(sheet["H8"]);
            c1.InPlaceResources.OilAssociatedPhase.BaseMode = TryParseDouble(sheet["I8"]);
            c1.InPlaceResources.OilAssociatedPhase.BaseMean = TryParseDouble(sheet["J8"]);
            c1.InPlaceResources.OilAssociatedPhase.HighP10 = TryParseDouble(sheet["K8"]);

            c1.InPlaceResources.GasAssociatedPhase.LowP90 = TryParseDouble(sheet["H9"]);
            c1.InPlaceResources.GasAssociatedPhase.BaseMode = TryParseDouble(sheet["I9"]);
            c1.InPlaceResources.GasAssociatedPhase.BaseMean = TryParseDouble(sheet["J9"]);
            c1.InPlaceResources.GasAssociatedPhase.HighP10 = TryParseDouble(sheet["K9"]);

            c1.RecoverableResources.OilMainPhase.LowP90 = TryParseDouble(sheet["D10"]);
            c1.RecoverableResources.OilMainPhase.BaseMode = TryParseDouble(sheet["E10"]);
            c1.RecoverableResources.OilMainPhase.BaseMean = TryParseDouble(sheet["F10"]);
            c1.RecoverableResources.OilMainPhase.HighP10 = TryParseDouble(sheet["G10"]);

            c1.RecoverableResources.GasMainPhase.LowP90 = TryParseDouble(sheet["D11"]);
            c1.RecoverableResources.GasMainPhase.BaseMode = TryParseDouble(sheet["E11"]);
            c1.RecoverableResources.GasMainPhase.BaseMean = TryParseDouble(sheet["F11"]);
            c1.RecoverableResources.GasMainPhase.HighP10 = TryParseDouble(sheet["G11"]);

            c1.RecoverableResources.OilAssociatedPhase.LowP90 = TryParseDouble(sheet["H10"]);
            c1.RecoverableResources.OilAssociatedPhase.BaseMode = TryParseDouble(sheet["I10"]);
            c1.RecoverableResources.OilAssociatedPhase.BaseMean = TryParseDouble(sheet["J10"]);
            c1.RecoverableResources.OilAssociatedPhase.HighP10 = TryParseDouble(sheet["K10"]);

            c1.RecoverableResources.GasAssociatedPhase.LowP90 = TryParseDouble(sheet["H11"]);
            c1.RecoverableResources.GasAssociatedPhase.BaseMode = TryParseDouble(sheet["I11"]);
            c1.RecoverableResources.GasAssociatedPhase.BaseMean = TryParseDouble(sheet["J11"]);
            c1.RecoverableResources.GasAssociatedPhase.HighP10 = TryParseDouble(sheet["K11"]);

            // Parameter table in rows 18 to 34, one parameter per row, with column C for Low, D
            // for Base and E for High. For example, C24 is Porosity.Low and E24 is Porosity.High.
            // The three blocks below must keep the same row order so that the columns line up.
            c1.Parameters.DepthToTopOfProspect.Low = TryParseDouble(sheet["C18"]);
            c1.Parameters.AreaOfClosure.Low = TryParseDouble(sheet["C19"]);
            c1.Parameters.ReservoirThickness.Low = TryParseDouble(sheet["C20"]);
            c1.Parameters.HcColumnInProspect.Low = TryParseDouble(sheet["C21"]);
            c1.Parameters.GrossRockVol.Low = TryParseDouble(sheet["C22"]);
            c1.Parameters.NetGross.Low = TryParseDouble(sheet["C23"]);
            c1.Parameters.Porosity.Low = TryParseDouble(sheet["C24"]);
            c1.Parameters.Permeability.Low = TryParseDouble(sheet["C25"]);
            c1.Parameters.WaterSaturation.Low = TryParseDouble(sheet["C26"]);
            c1.Parameters.Bg.Low = TryParseDouble(sheet["C27"]);
            c1.Parameters.Bo.Low = TryParseDouble(sheet["C28"]);
            c1.Parameters.GorFreeGas.Low = TryParseDouble(sheet["C29"]);
            c1.Parameters.GorOil.Low = TryParseDouble(sheet["C30"]);
            c1.Parameters.RecovOilMain.Low = TryParseDouble(sheet["C31"]);
            c1.Parameters.RecovGasAss.Low = TryParseDouble(sheet["C32"]);
            c1.Parameters.RecovGasMain.Low = TryParseDouble(sheet["C33"]);
            c1.Parameters.RecovLiquidAss.Low = TryParseDouble(sheet["C34"]);

            c1.Parameters.DepthToTopOfProspect.Base = TryParseDouble(sheet["D18"]);
            c1.Parameters.AreaOfClosure.Base = TryParseDouble(sheet["D19"]);
            c1.Parameters.ReservoirThickness.Base = TryParseDouble(sheet["D20"]);
            c1.Parameters.HcColumnInProspect.Base = TryParseDouble(sheet["D21"]);
            c1.Parameters.GrossRockVol.Base = TryParseDouble(sheet["D22"]);
            c1.Parameters.NetGross.Base = TryParseDouble(sheet["D23"]);
            c1.Parameters.Porosity.Base = TryParseDouble(sheet["D24"]);
            c1.Parameters.Permeability.Base = TryParseDouble(sheet["D25"]);
            c1.Parameters.WaterSaturation.Base = TryParseDouble(sheet["D26"]);
            c1.Parameters.Bg.Base = TryParseDouble(sheet["D27"]);
            c1.Parameters.Bo.Base = TryParseDouble(sheet["D28"]);
            c1.Parameters.GorFreeGas.Base = TryParseDouble(sheet["D29"]);
            c1.Parameters.GorOil.Base = TryParseDouble(sheet["D30"]);
            c1.Parameters.RecovOilMain.Base = TryParseDouble(sheet["D31"]);
            c1.Parameters.RecovGasAss.Base = TryParseDouble(sheet["D32"]);
            c1.Parameters.RecovGasMain.Base = TryParseDouble(sheet["D33"]);
            c1.Parameters.RecovLiquidAss.Base = TryParseDouble(sheet["D34"]);

            c1.Parameters.DepthToTopOfProspect.High = TryParseDouble(sheet["E18"]);
            c1.Parameters.AreaOfClosure.High = TryParseDouble(sheet["E19"]);
            c1.Parameters.ReservoirThickness.High = TryParseDouble(sheet["E20"]);
            c1.Parameters.HcColumnInProspect.High = TryParseDouble(sheet["E21"]);
            c1.Parameters.GrossRockVol.High = TryParseDouble(sheet["E22"]);
            c1.Parameters.NetGross.High = TryParseDouble(sheet["E23"]);
            c1.Parameters.Porosity.High = TryParseDouble(sheet["E24"]);
            c1.Parameters.Permeability.High = TryParseDouble(sheet["E25"]);
            c1.Parameters.WaterSaturation.High = TryParseDouble(sheet["E26"]);
            c1.Parameters.Bg.High = TryParseDouble(sheet["E27"]);
            c1.Parameters.Bo.High = TryParseDouble(sheet["E28"]);
            c1.Parameters.GorFreeGas.High = TryParseDouble(sheet["E29"]);
            c1.Parameters.GorOil.High = TryParseDouble(sheet["E30"]);
            c1.Parameters.RecovOilMain.High = TryParseDouble(sheet["E31"]);
            c1.Parameters.RecovGasAss.High = TryParseDouble(sheet["E32"]);
            c1.Parameters.RecovGasMain.High = TryParseDouble(sheet["E33"]);
            c1.Parameters.RecovLiquidAss.High = TryParseDouble(sheet["E34"]);

            // Temperature and pressure at the reservoir top sit in column C only, directly below
            // the parameter table.
            c1.TemperatureTopRes = TryParseDouble(sheet["C35"]);
            c1.PressureTopRes = TryParseDouble(sheet["C36"]);

            // The three cutoff criteria share row 37 across columns C to E and are kept as text.
            c1.CutoffCriteria1 = TryParseString(sheet["C37"]);
            c1.CutoffCriteria2 = TryParseString(sheet["D37"]);
            c1.CutoffCriteria3 = TryParseString(sheet["E37"]);

            // The F17 text is passed to AppendComment rather than assigned, so it goes through
            // whatever joining Case applies to comments.
            c1.AppendComment(TryParseString(sheet["F17"]));
            return c1;
        }

        /// <summary>
        /// Maps the exact "n of m" text to the enum. Spacing and spelling must match exactly, and a
        /// null string also reaches the default branch. Falling back to OneOfOne means a malformed
        /// main-sheet value makes the importer read a single case.
        /// </summary>
        private Case.ProspectCaseNumber ParseCaseNumber(string caseNumberStr)
        {
            switch (caseNumberStr)
            {
                case "1 of 1": return Case.ProspectCaseNumber.OneOfOne;
                case "1 of 2": return Case.ProspectCaseNumber.OneOfTwo;
                case "1 of 3": return Case.ProspectCaseNumber.OneOfThree;
                case "2 of 2": return Case.ProspectCaseNumber.TwoOfTwo;
                case "2 of 3": return Case.ProspectCaseNumber.TwoOfThree;
                case "3 of 3": return Case.ProspectCaseNumber.ThreeOfThree;
                default: return Case.ProspectCaseNumber.OneOfOne;
            }
        }

        private HydrocarbonCase ParseHydrocarbonCase(string hcCase)
        {
            // Only these three exact spellings are recognised. Anything else, including "oil" or
            // "O&G", becomes NotSet. TryParseHcCase below accepts a wider set of spellings.
            switch (hcCase)
            {
                case "Oil": return HydrocarbonCase.Oil;
                case "Gas": return HydrocarbonCase.Gas;
                case "Oil&Gas": return HydrocarbonCase.OilAndGas;
                default: return HydrocarbonCase.NotSet;
            }
        }

        /// <summary>
        /// Logs an error before throwing, so the unsupported call shows up in the log as well as in
        /// the exception.
        /// </summary>
        public void ExportAsExcelFile(string outputPath, IEnumerable<INpdProspect> prospects)
        {
            Debug.LogError("FlexReader does not implement Export.");
            throw new NotSupportedException();
        }

        /// <summary>
        /// Throws without logging; this reader cannot write Excel files in any form.
        /// </summary>
        public void ExportAsExcelFileStream(string outputPath, Stream excelTemplate, IEnumerable<INpdProspect> prospects)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Tries the more permissive parsers first and logs only when all of them fail. An empty
        /// cell returns NotSet early and quietly.
        /// </summary>
        static HydrocarbonCase TryParseHcCase(Cell cell)
        {
            if (cell.Value == null) return HydrocarbonCase.NotSet;
            // An integer cell is cast straight to the enum. A cell holding 2 becomes
            // (HydrocarbonCase)2, whether or not a member has that value.
            if (cell.IsInteger) return (HydrocarbonCase)cell.Integer;

            // Enum.TryParse runs with ignoreCase true, so "gas" and "OIL" match member names. As
            // with any Enum.TryParse call, numeric text is accepted too.
            if (Enum.TryParse(TryParseString(cell), true, out HydrocarbonCase parsed))
                return parsed;

            if (cell.IsString)
            {
                if (cell.Value.Equals(string.Empty)) return HydrocarbonCase.NotSet;
                // Catches the ampersand spellings that no enum member name matches, compared in
                // lower case so "O&G" and "Oil&Gas" both become OilAndGas.
                if (cell.String.ToLower() == "o&g" || cell.String.ToLower() == "oil&gas") return HydrocarbonCase.OilAndGas;
            }

            // The log shows the cell's string form. Any non-integer value that no rule matches, a
            // number with a fraction for example, ends here as NotSet.
            Debug.LogError($"Failed parsing call '{cell}' as HydrocarbonCase");
            return HydrocarbonCase.NotSet;
        }

        /// <summary>
        /// Unlike TryParseHcCase, this has no integer branch and no alternative spellings. A
        /// non-empty string must match a ProspectType member name exactly, including letter case.
        /// </summary>
        static ProspectType TryParseProspectType(Cell cell)
        {
            if (cell.Value == null || !cell.IsString) return ProspectType.NotSet;
            if (cell.Value.Equals(string.Empty)) return ProspectType.NotSet;
            return (ProspectType) Enum.Parse(typeof(ProspectType), TryParseString(cell));
        }
    }
}
