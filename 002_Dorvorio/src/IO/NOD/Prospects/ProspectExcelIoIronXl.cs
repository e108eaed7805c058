/*
 * Reads a prospect workbook into an INpdProspect, and writes one prospect into a sheet, using
 * fixed cell addresses on both sides. ImportProspect loads the workbook and lets ParseCase read
 * the first case sheet. That case's "n of m" number, decoded by ParseCaseNumber, decides whether a
 * second and third sheet are parsed too. Header, reservoir and probability fields come from the
 * first case sheet only. SetCaseSheet writes the same addresses that the readers use, and
 * CleanedName strips "/" and "?" from a name.
 */
using System;
using System.Collections.Generic;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using GeoJSON.Net.Geometry;
using Dorvorio.Shared.Models.NOD.Prospect;
using IronXL;

namespace Dorvorio.IO.NOD.Prospects
{
    public partial class ProspectExcelIoIronXl: IProspectExcelIo
    {
        
        /// <summary>
        /// Builds a prospect with up to three cases from the workbook at filePath. Worked example:
        /// if C5 on the sheet at index 1 reads "1 of 3", the cases come from the sheets at indexes
        /// 1, 2 and 3 and are added as cases 1, 2 and 3.
        /// </summary>
        public INpdProspect ImportProspect(string filePath)
        {
            WorkBook book = WorkBook.Load(filePath);
            // All three case sheets are looked up before the case count is known, so the workbook
            // must contain sheets at indexes 1 to 3 even for a single-case prospect.
            WorkSheet sheet1 = book.WorkSheets[1];
            WorkSheet sheet2 = book.WorkSheets[2];
            WorkSheet sheet3 = book.WorkSheets[3];

            string name1 = sheet1["E2"].StringValue;
            // Enum.Parse is case-sensitive here and throws ArgumentException when G2 is empty or
            // holds text that is not a ProspectType name.
            ProspectType ptype = (ProspectType) Enum.Parse(typeof(ProspectType), sheet1["G2"].StringValue);

            // The first case is parsed before the other sheets are read because its CaseNumber
            // decides how many more case sheets follow.
            Case case1 = ParseCase(sheet1);
            Case case2 = null;
            Case case3 = null;
            // Only OneOfTwo and OneOfThree pull in more sheets. OneOfOne, and a first sheet marked
            // as case 2 or 3 of a set, leave the prospect with one case. So does a C5 that
            // ParseCaseNumber cannot match.
            if (case1.CaseNumber == Case.ProspectCaseNumber.OneOfTwo)
            {
                // The C5 text on the second sheet does not change how many sheets are read; it is
                // only stored on that case.
                case2 = ParseCase(sheet2);
            }
            else if (case1.CaseNumber == Case.ProspectCaseNumber.OneOfThree)
            {
                case2 = ParseCase(sheet2);
                case3 = ParseCase(sheet3);
            }

            // The workbook carries no polygon, so the prospect starts with an empty MultiPolygon.
            // The name and type come from E2 and G2 of the first sheet.
            NpdProspectCases npdProspect = new NpdProspectCases(name1, 0, Guid.Empty, ptype, new MultiPolygon(new List<Polygon>()));
            // Case positions 1 to 3 follow the sheet order. case2 and case3 stay null, and are
            // skipped, when the first case's count did not call for them.
            npdProspect.AddCase(case1, 1);
            if(case2!=null)
                npdProspect.AddCase(case2, 2);
            if(case3!=null)
                npdProspect.AddCase(case3, 3);


            // These header fields are read from the first case sheet only, so values at the same
            // addresses on the second or third sheet are ignored.
            npdProspect.Block = sheet1["C2"].StringValue;
            npdProspect.ReportedByCompany = sheet1["E4"].StringValue;
            npdProspect.ReferenceDocument = sheet1["G4"].StringValue;
            npdProspect.AssessmentYear = sheet1["K4"].IntValue;
            npdProspect.StructuralElement = sheet1["E5"].StringValue;
            npdProspect.TypeOfTrap = sheet1["G5"].StringValue;
            npdProspect.WaterDepthMeterMsl = sheet1["I5"].DoubleValue;
            string seismicDbString = sheet1["K5"].StringValue;
            // Only the exact text "2D" selects TwoDimensional. "3D", "2d", a blank cell or any
            // other text maps to ThreeDimensional.
            npdProspect.SeismicDatabase = seismicDbString.Equals("2D")
                ? SeismicDatabase.TwoDimensional
                : SeismicDatabase.ThreeDimensional;

            // In columns C, E, G and I, row 12 holds the from or primary value and row 13 the to
            // or secondary value. Column K holds seal chrono above seal litho.
            npdProspect.Reservoir.ReservoirChronoFrom = sheet1["C12"].StringValue;
            npdProspect.Reservoir.ReservoirChronoTo = sheet1["C13"].StringValue;
            npdProspect.Reservoir.ReservoirLithoFrom = sheet1["E12"].StringValue;
            npdProspect.Reservoir.ReservoirLithoTo = sheet1["E13"].StringValue;
            npdProspect.Reservoir.SourceRockChronoPrimary = sheet1["G12"].StringValue;
            npdProspect.Reservoir.SourceRockChronoSecondary = sheet1["G13"].StringValue;
            npdProspect.Reservoir.SourceRockLithoPrimary = sheet1["I12"].StringValue;
            npdProspect.Reservoir.SourceRockLithoSecondary = sheet1["I13"].StringValue;
            npdProspect.Reservoir.SealChrono = sheet1["K12"].StringValue;
            npdProspect.Reservoir.SealLitho = sheet1["K13"].StringValue;

            // Row 15 holds the four case probabilities and row 16 the P1 to P4 factors, both in
            // columns C, E, G and I. Each is read as given, not derived from the others.
            npdProspect.Probability.TotalCase = sheet1["C15"].DoubleValue;
            npdProspect.Probability.OilCase = sheet1["E15"].DoubleValue;
            npdProspect.Probability.GasCase = sheet1["G15"].DoubleValue;
            npdProspect.Probability.OilAndGasCase = sheet1["I15"].DoubleValue;
            npdProspect.Probability.ReservoirP1 = sheet1["C16"].DoubleValue;
            npdProspect.Probability.TrapP2 = sheet1["E16"].DoubleValue;
            npdProspect.Probability.ChargeP3 = sheet1["G16"].DoubleValue;
            npdProspect.Probability.RetentionP4 = sheet1["I16"].DoubleValue;

            return npdProspect;
        }

        /// <summary>
        /// Reads one case from a case sheet at the fixed addresses that SetCaseSheet writes. C5 is
        /// read first because the Case constructor needs the case number.
        /// </summary>
        private Case ParseCase(WorkSheet sheet) 
        {
            string caseNumStr1 = sheet["C5"].StringValue;
            Case aCase = new Case(ParseCaseNumber(caseNumStr1));
            // C4 must hold a HydrocarbonCase name. Otherwise Enum.Parse throws ArgumentException
            // and the whole import stops.
            HydrocarbonCase hydrocarbonCase = ((HydrocarbonCase) Enum.Parse(typeof(HydrocarbonCase),
            sheet["C4"].StringValue));
            aCase.HcCase = hydrocarbonCase;
            // Rows 8 and 9 are in-place resources, and rows 10 and 11 are recoverable. Oil sits on
            // rows 8 and 10, gas on rows 9 and 11. Columns D to G are the main phase and H to K
            // the associated phase, each ordered Low P90, Base Mode, Base Mean, High P10. Example:
            // J11 is the recoverable associated gas base mean.
            aCase.InPlaceResources.OilMainPhase.LowP90 = sheet["D8"].DoubleValue;
            aCase.InPlaceResources.OilMainPhase.BaseMode = sheet["E8"].DoubleValue;
            aCase.InPlaceResources.OilMainPhase.BaseMean = sheet["F8"].DoubleValue;
            aCase.InPlaceResources.OilMainPhase.HighP10 = sheet["G8"].DoubleValue;
            aCase.InPlaceResources.GasMainPhase.LowP90 = sheet["D9"].DoubleValue;
            aCase.InPlaceResources.GasMainPhase.BaseMode = sheet["E9"].DoubleValue;
            aCase.InPlaceResources.GasMainPhase.BaseMean = sheet["F9"].DoubleValue;
            aCase.InPlaceResources.GasMainPhase.HighP10 = sheet["G9"].DoubleValue;
            aCase.InPlaceResources.OilAssociatedPhase.LowP90 = sheet["H8"].DoubleValue;
            aCase.InPlaceResources.OilAssociatedPhase.BaseMode = sheet["I8"].DoubleValue;
            aCase.InPlaceResources.OilAssociatedPhase.BaseMean = sheet["J8"].DoubleValue;
            aCase.InPlaceResources.OilAssociatedPhase.HighP10 = sheet["K8"].DoubleValue;
            aCase.InPlaceResources.GasAssociatedPhase.LowP90 = sheet["H9"].DoubleValue;
            aCase.InPlaceResources.GasAssociatedPhase.BaseMode = sheet["I9"].DoubleValue;
            aCase.InPlaceResources.GasAssociatedPhase.BaseMean = sheet["J9"].DoubleValue;
            aCase.InPlaceResources.GasAssociatedPhase.HighP10 = sheet["K9"].DoubleValue;
            aCase.RecoverableResources.OilMainPhase.LowP90 = sheet["D10"].DoubleValue;
            aCase.RecoverableResources.OilMainPhase.BaseMode = sheet["E10"].DoubleValue;
            aCase.RecoverableResources.OilMainPhase.BaseMean = sheet["F10"].DoubleValue;
            aCase.RecoverableResources.OilMainPhase.HighP10 = sheet["G10"].DoubleValue;
            aCase.RecoverableResources.GasMainPhase.LowP90 = sheet["D11"].DoubleValue;
            aCase.RecoverableResources.GasMainPhase.BaseMode = sheet["E11"].DoubleValue;
            aCase.RecoverableResources.GasMainPhase.BaseMean = sheet["F11"].DoubleValue;
            aCase.RecoverableResources.GasMainPhase.HighP10 = sheet["G11"].DoubleValue;
            aCase.RecoverableResources.OilAssociatedPhase.LowP90 = sheet["H10"].DoubleValue;
            aCase.RecoverableResources.OilAssociatedPhase.BaseMode = sheet["I10"].DoubleValue;
            aCase.RecoverableResources.OilAssociatedPhase.BaseMean = sheet["J10"].DoubleValue;
            aCase.RecoverableResources.OilAssociatedPhase.HighP10 = sheet["K10"].DoubleValue;
            aCase.RecoverableResources.GasAssociatedPhase.LowP90 = sheet["H11"].DoubleValue;
            aCase.RecoverableResources.GasAssociatedPhase.BaseMode = sheet["I11"].DoubleValue;
            aCase.RecoverableResources.GasAssociatedPhase.BaseMean = sheet["J11"].DoubleValue;
            aCase.RecoverableResources.GasAssociatedPhase.HighP10 = sheet["K11"].DoubleValue;

            // Parameters run down rows 18 to 34, one per row, in the same order in every column: C
            // is Low, D is Base and E is High. Example: D24 is the base porosity.
            aCase.Parameters.DepthToTopOfProspect.Low = sheet["C18"].DoubleValue;
            aCase.Parameters.AreaOfClosure.Low = sheet["C19"].DoubleValue;
            aCase.Parameters.ReservoirThickness.Low = sheet["C20"].DoubleValue;
            aCase.Parameters.HcColumnInProspect.Low = sheet["C21"].DoubleValue;
            aCase.Parameters.GrossRockVol.Low = sheet["C22"].DoubleValue;
            aCase.Parameters.NetGross.Low = sheet["C23"].DoubleValue;
            aCase.Parameters.Porosity.Low = sheet["C24"].DoubleValue;
            aCase.Parameters.Permeability.Low = sheet["C25"].DoubleValue;
            aCase.Parameters.WaterSaturation.Low = sheet["C26"].DoubleValue;
            aCase.Parameters.Bg.Low = sheet["C27"].DoubleValue;
            aCase.Parameters.Bo.Low = sheet["C28"].DoubleValue;
            aCase.Parameters.GorFreeGas.Low = sheet["C29"].DoubleValue;
            aCase.Parameters.GorOil.Low = sheet["C30"].DoubleValue;
            aCase.Parameters.RecovOilMain.Low = sheet["C31"].DoubleValue;
            aCase.Parameters.RecovGasAss.Low = sheet["C32"].DoubleValue;
            aCase.Parameters.RecovGasMain.Low = sheet["C33"].DoubleValue;
            aCase.Parameters.RecovLiquidAss.Low = sheet["C34"].DoubleValue;

            aCase.Parameters.DepthToTopOfProspect.Base = sheet["D18"].DoubleValue;
            aCase.Parameters.AreaOfClosure.Base = sheet["D19"].DoubleValue;
            aCase.Parameters.ReservoirThickness.Base = sheet["D20"].DoubleValue;
            aCase.Parameters.HcColumnInProspect.Base = sheet["D21"].DoubleValue;
            aCase.Parameters.GrossRockVol.Base = sheet["D22"].DoubleValue;
            aCase.Parameters.NetGross.Base = sheet["D23"].DoubleValue;
            aCase.Parameters.Porosity.Base = sheet["D24"].DoubleValue;
            aCase.Parameters.Permeability.Base = sheet["D25"].DoubleValue;
            aCase.Parameters.WaterSaturation.Base = sheet["D26"].DoubleValue;
            aCase.Parameters.Bg.Base = sheet["D27"].DoubleValue;
            aCase.Parameters.Bo.Base = sheet["D28"].DoubleValue;
            aCase.Parameters.GorFreeGas.Base = sheet["D29"].DoubleValue;
            aCase.Parameters.GorOil.Base = sheet["D30"].DoubleValue;
            aCase.Parameters.RecovOilMain.Base = sheet["D31"].DoubleValue;
            aCase.Parameters.RecovGasAss.Base = sheet["D32"].DoubleValue;
            aCase.Parameters.RecovGasMain.Base = sheet["D33"].DoubleValue;
            aCase.Parameters.RecovLiquidAss.Base = sheet["D34"].DoubleValue;

            aCase.Parameters.DepthToTopOfProspect.High = sheet["E18"].DoubleValue;
            aCase.Parameters.AreaOfClosure.High = sheet["E19"].DoubleValue;
            aCase.Parameters.ReservoirThickness.High = sheet["E20"].DoubleValue;
            aCase.Parameters.HcColumnInProspect.High = sheet["E21"].DoubleValue;
            aCase.Parameters.GrossRockVol.High = sheet["E22"].DoubleValue;
            aCase.Parameters.NetGross.High = sheet["E23"].DoubleValue;
            aCase.Parameters.Porosity.High = sheet["E24"].DoubleValue;
            aCase.Parameters.Permeability.High = sheet["E25"].DoubleValue;
            aCase.Parameters.WaterSaturation.High = sheet["E26"].DoubleValue;
            aCase.Parameters.Bg.High = sheet["E27"].DoubleValue;
            aCase.Parameters.Bo.High = sheet["E28"].DoubleValue;
            aCase.Parameters.GorFreeGas.High = sheet["E29"].DoubleValue;
            aCase.Parameters.GorOil.High = sheet["E30"].DoubleValue;
            aCase.Parameters.RecovOilMain.High = sheet["E31"].DoubleValue;
            aCase.Parameters.RecovGasAss.High = sheet["E32"].DoubleValue;
            aCase.Parameters.RecovGasMain.High = sheet["E33"].DoubleValue;
            aCase.Parameters.RecovLiquidAss.High = sheet["E34"].DoubleValue;
            // Top-reservoir temperature and pressure are single values in C35 and C36, with no
            // low, base or high spread.
            aCase.TemperatureTopRes = sheet["C35"].DoubleValue;
            aCase.PressureTopRes = sheet["C36"].DoubleValue;

            // F17 is the case comment cell, and its text goes through AppendComment instead of
            // being assigned to a property.
            aCase.AppendComment(sheet["F17"].StringValue);
            return aCase;
        }

        /// <summary>
        /// Turns the "n of m" text from C5 into a case number. Matching is exact and ordinal, so "1
        /// of 2" matches but "1 Of 2" and "1 of 2 " do not.
        /// </summary>
        private Case.ProspectCaseNumber ParseCaseNumber(string caseNumberStr)
        {
            switch (caseNumberStr)
            {
                case "1 of 1":
                    return Case.ProspectCaseNumber.OneOfOne;
                case "1 of 2":
                    return Case.ProspectCaseNumber.OneOfTwo;
                case "1 of 3":
                    return Case.ProspectCaseNumber.OneOfThree;
                case "2 of 2":
                    return Case.ProspectCaseNumber.TwoOfTwo;
                case "2 of 3":
                    return Case.ProspectCaseNumber.TwoOfThree;
                case "3 of 3":
                    return Case.ProspectCaseNumber.ThreeOfThree;
                // Blank, null, misspelt or unlisted text such as "4 of 4" falls back to OneOfOne.
                // The import then reads a single case instead of failing.
                default:
                    return Case.ProspectCaseNumber.OneOfOne;
            }
        }

        /// <summary>
        /// Writes one prospect into a case sheet at the addresses that ImportProspect and ParseCase
        /// read. Header cells are in rows 2 to 5, resources in rows 8 to 11, reservoir data in rows
        /// 12 and 13, probabilities in rows 15 and 16, parameters in rows 18 to 34, temperature and
        /// pressure in C35 and C36, and comments in F17.
        /// </summary>
        private void SetCaseSheet(WorkSheet sheet, INpdProspect prospectCase)
        {
            sheet["E2"].StringValue = prospectCase.Name;
            // G2 gets the enum name, which is the text that Enum.Parse in ImportProspect turns
            // back into a ProspectType.
            sheet["G2"].StringValue = prospectCase.ProspectType.ToString();

            // for multi case prospects
            sheet["C4"].StringValue = prospectCase.Case.ToString();
            // C5 is written as the "n of m" text that ParseCaseNumber reads back. The prospect's
            // fields are those of its first case, so the sheet holds case 1 of NumberOfCases.
            sheet["C5"].StringValue = "1 of " + prospectCase.NumberOfCases;
            sheet["E4"].StringValue = prospectCase.ReportedByCompany;

            sheet["I5"].DoubleValue = prospectCase.WaterDepthMeterMsl;
            
            sheet["C2"].StringValue = prospectCase.Block;
            
            sheet["G4"].StringValue = prospectCase.ReferenceDocument;
            // AssessmentYear is written as an integer cell, matching the IntValue read in
            // ImportProspect.
            sheet["K4"].IntValue = prospectCase.AssessmentYear;
            sheet["E5"].StringValue = prospectCase.StructuralElement;
            sheet["G5"].StringValue = prospectCase.TypeOfTrap;
            sheet["I5"].DoubleValue = prospectCase.WaterDepthMeterMsl;
            // Any value other than TwoDimensional is written as "3D", which ImportProspect maps
            // back to ThreeDimensional because only "2D" is special there.
            sheet["K5"].StringValue = prospectCase.SeismicDatabase == SeismicDatabase.TwoDimensional ? "2D" : "3D";

            // discovery and prospect data 
            // MMStb, MMBOE
            sheet["D8"].DoubleValue = prospectCase.InPlaceResources.OilMainPhase.LowP90;
            // Columns D to G follow the order Low P90, Base Mode, Base Mean, High P10, the same
            // order ParseCase reads.
            sheet["E8"].DoubleValue = prospectCase.InPlaceResources.OilMainPhase.BaseMode;
            sheet["F8"].DoubleValue = prospectCase.InPlaceResources.OilMainPhase.BaseMean;
            sheet["G8"].DoubleValue = prospectCase.InPlaceResources.OilMainPhase.HighP10;
            // MMScf, MMBOE
            sheet["D9"].DoubleValue = prospectCase.InPlaceResources.GasMainPhase.LowP90;
            sheet["E9"].DoubleValue = prospectCase.InPlaceResources.GasMainPhase.BaseMode;
            sheet["F9"].DoubleValue = prospectCase.InPlaceResources.GasMainPhase.BaseMean;
            sheet["G9"].DoubleValue = prospectCase.InPlaceResources.GasMainPhase.HighP10;
            // MMStb, MMBOE
            sheet["H8"].DoubleValue = prospectCase.InPlaceResources.OilAssociatedPhase.LowP90;
            // The associated phase uses columns H to K of the same rows as the main phase.
            sheet["I8"].DoubleValue = prospectCase.InPlaceResources.OilAssociatedPhase.BaseMode;
            sheet["J8"].DoubleValue = prospectCase.InPlaceResources.OilAssociatedPhase.BaseMean;
            sheet["K8"].DoubleValue = prospectCase.InPlaceResources.OilAssociatedPhase.HighP10;
            // MMScf, MMBOE
            sheet["H9"].DoubleValue = prospectCase.InPlaceResources.GasAssociatedPhase.LowP90;
            sheet["I9"].DoubleValue = prospectCase.InPlaceResources.GasAssociatedPhase.BaseMode;
            sheet["J9"].DoubleValue = prospectCase.InPlaceResources.GasAssociatedPhase.BaseMean;
            sheet["K9"].DoubleValue = prospectCase.InPlaceResources.GasAssociatedPhase.HighP10;

            // Recoverable resources
            // MMStb, MMBOE
            sheet["D10"].DoubleValue = prospectCase.RecoverableResources.OilMainPhase.LowP90;
            // Rows 10 and 11 repeat the in-place layout for recoverable resources, and ParseCase
            // reads them from the same cells.
            sheet["E10"].DoubleValue = prospectCase.RecoverableResources.OilMainPhase.BaseMode;
            sheet["F10"].DoubleValue = prospectCase.RecoverableResources.OilMainPhase.BaseMean;
            sheet["G10"].DoubleValue = prospectCase.RecoverableResources.OilMainPhase.HighP10;
            // MMScf, MMBOE
            sheet["D11"].DoubleValue = prospectCase.RecoverableResources.GasMainPhase.LowP90;
            sheet["E11"].DoubleValue = prospectCase.RecoverableResources.GasMainPhase.BaseMode;
            sheet["F11"].DoubleValue = prospectCase.RecoverableResources.GasMainPhase.BaseMean;
            sheet["G11"].DoubleValue = prospectCase.RecoverableResources.GasMainPhase.HighP10;
            // MMStb, MMBOE
            sheet["H10"].DoubleValue = prospectCase.RecoverableResources.OilAssociatedPhase.LowP90;
            sheet["I10"].DoubleValue = prospectCase.RecoverableResources.OilAssociatedPhase.BaseMode;
            sheet["J10"].DoubleValue = prospectCase.RecoverableResources.OilAssociatedPhase.BaseMean;
            sheet["K10"].DoubleValue = prospectCase.RecoverableResources.OilAssociatedPhase.HighP10;
            // MMScf, MMBOE
            sheet["H11"].DoubleValue = prospectCase.RecoverableResources.GasAssociatedPhase.LowP90;
            sheet["I11"].DoubleValue = prospectCase.RecoverableResources.GasAssociatedPhase.BaseMode;
            sheet["J11"].DoubleValue = prospectCase.RecoverableResources.GasAssociatedPhase.BaseMean;
            sheet["K11"].DoubleValue = prospectCase.RecoverableResources.GasAssociatedPhase.HighP10;

            // Key reservoir data
            sheet["C12"].StringValue = prospectCase.Reservoir.ReservoirChronoFrom;
            // Row 13 takes the second value of each reservoir pair, as ImportProspect expects.
            sheet["C13"].StringValue = prospectCase.Reservoir.ReservoirChronoTo;
            sheet["E12"].StringValue = prospectCase.Reservoir.ReservoirLithoFrom;
            sheet["E13"].StringValue = prospectCase.Reservoir.ReservoirLithoTo;
            sheet["G12"].StringValue = prospectCase.Reservoir.SourceRockChronoPrimary;
            sheet["G13"].StringValue = prospectCase.Reservoir.SourceRockChronoSecondary;
            sheet["I12"].StringValue = prospectCase.Reservoir.SourceRockLithoPrimary;
            sheet["I13"].StringValue = prospectCase.Reservoir.SourceRockLithoSecondary;
            sheet["K12"].StringValue = prospectCase.Reservoir.SealChrono;
            sheet["K13"].StringValue = prospectCase.Reservoir.SealLitho;

            // probability
            sheet["C15"].DoubleValue = prospectCase.Probability.TotalCase;
            // Probabilities skip a column each time (C, E, G, I), matching the cells
            // ImportProspect reads.
            sheet["E15"].DoubleValue = prospectCase.Probability.OilCase;
            sheet["G15"].DoubleValue = prospectCase.Probability.GasCase;
            sheet["I15"].DoubleValue = prospectCase.Probability.OilAndGasCase;
            sheet["C16"].DoubleValue = prospectCase.Probability.ReservoirP1;
            sheet["E16"].DoubleValue = prospectCase.Probability.TrapP2;
            sheet["G16"].DoubleValue = prospectCase.Probability.ChargeP3;
            sheet["I16"].DoubleValue = prospectCase.Probability.RetentionP4;


            // parameters
            // low
            sheet["C18"].DoubleValue = prospectCase.Parameters.DepthToTopOfProspect.Low;
            // The parameter order down rows 18 to 34 must match ParseCase. Moving one row here
            // would swap values on import.
            sheet["C19"].DoubleValue = prospectCase.Parameters.AreaOfClosure.Low;
            sheet["C20"].DoubleValue = prospectCase.Parameters.ReservoirThickness.Low;
            sheet["C21"].DoubleValue = prospectCase.Parameters.HcColumnInProspect.Low;
            sheet["C22"].DoubleValue = prospectCase.Parameters.GrossRockVol.Low;
            sheet["C23"].DoubleValue = prospectCase.Parameters.NetGross.Low;
            sheet["C24"].DoubleValue = prospectCase.Parameters.Porosity.Low;
            sheet["C25"].DoubleValue = prospectCase.Parameters.Permeability.Low;
            sheet["C26"].DoubleValue = prospectCase.Parameters.WaterSaturation.Low;
            sheet["C27"].DoubleValue = prospectCase.Parameters.Bg.Low;
            sheet["C28"].DoubleValue = prospectCase.Parameters.Bo.Low;
            sheet["C29"].DoubleValue = prospectCase.Parameters.GorFreeGas.Low;
            sheet["C30"].DoubleValue = prospectCase.Parameters.GorOil.Low;
            sheet["C31"].DoubleValue = prospectCase.Parameters.RecovOilMain.Low;
            sheet["C32"].DoubleValue = prospectCase.Parameters.RecovGasAss.Low;
            sheet["C33"].DoubleValue = prospectCase.Parameters.RecovGasMain.Low;
            sheet["C34"].DoubleValue = prospectCase.Parameters.RecovLiquidAss.Low;
            // base
            sheet["D18"].DoubleValue = prospectCase.Parameters.DepthToTopOfProspect.Base;
            sheet["D19"].DoubleValue = prospectCase.Parameters.AreaOfClosure.Base;
            sheet["D20"].DoubleValue = prospectCase.Parameters.ReservoirThickness.Base;
            sheet["D21"].DoubleValue = prospectCase.Parameters.HcColumnInProspect.Base;
            sheet["D22"].DoubleValue = prospectCase.Parameters.GrossRockVol.Base;
            sheet["D23"].DoubleValue = prospectCase.Parameters.NetGross.Base;
            sheet["D24"].DoubleValue = prospectCase.Parameters.Porosity.Base;
            sheet["D25"].DoubleValue = prospectCase.Parameters.Permeability.Base;
            sheet["D26"].DoubleValue = prospectCase.Parameters.WaterSaturation.Base;
            sheet["D27"].DoubleValue = prospectCase.Parameters.Bg.Base;
            sheet["D28"].DoubleValue = prospectCase.Parameters.Bo.Base;
            sheet["D29"].DoubleValue = prospectCase.Parameters.GorFreeGas.Base;
            sheet["D30"].DoubleValue = prospectCase.Parameters.GorOil.Base;
            sheet["D31"].DoubleValue = prospectCase.Parameters.RecovOilMain.Base;
            sheet["D32"].DoubleValue = prospectCase.Parameters.RecovGasAss.Base;
            sheet["D33"].DoubleValue = prospectCase.Parameters.RecovGasMain.Base;
            sheet["D34"].DoubleValue = prospectCase.Parameters.RecovLiquidAss.Base;
            // high
            sheet["E18"].DoubleValue = prospectCase.Parameters.DepthToTopOfProspect.High;
            sheet["E19"].DoubleValue = prospectCase.Parameters.AreaOfClosure.High;
            sheet["E20"].DoubleValue = prospectCase.Parameters.ReservoirThickness.High;
            sheet["E21"].DoubleValue = prospectCase.Parameters.HcColumnInProspect.High;
            sheet["E22"].DoubleValue = prospectCase.Parameters.GrossRockVol.High;
            sheet["E23"].DoubleValue = prospectCase.Parameters.NetGross.High;
            sheet["E24"].DoubleValue = prospectCase.Parameters.Porosity.High;
            sheet["E25"].DoubleValue = prospectCase.Parameters.Permeability.High;
            sheet["E26"].DoubleValue = prospectCase.Parameters.WaterSaturation.High;
            sheet["E27"].DoubleValue = prospectCase.Parameters.Bg.High;
            sheet["E28"].DoubleValue = prospectCase.Parameters.Bo.High;
            sheet["E29"].DoubleValue = prospectCase.Parameters.GorFreeGas.High;
            sheet["E30"].DoubleValue = prospectCase.Parameters.GorOil.High;
            sheet["E31"].DoubleValue = prospectCase.Parameters.RecovOilMain.High;
            sheet["E32"].DoubleValue = prospectCase.Parameters.RecovGasAss.High;
            sheet["E33"].DoubleValue = prospectCase.Parameters.RecovGasMain.High;
            sheet["E34"].DoubleValue = prospectCase.Parameters.RecovLiquidAss.High;

            // Temperature and pressure have no low, base or high columns; each is a single value
            // in C35 or C36.
            sheet["C35"].DoubleValue = prospectCase.TemperatureTopRes;
            sheet["C36"].DoubleValue = prospectCase.PressureTopRes;
 
            // ParseCase reads F17 back through AppendComment.
            sheet["F17"].StringValue = prospectCase.Comments;
        }

        /// <summary>
        /// Removes every "/" and "?" from a name. Worked example: "A/B?" contains "/", so newName
        /// becomes "AB?". The original name also contains "?", and the replace runs on newName,
        /// which gives "AB". A null name throws NullReferenceException at the first Contains.
        /// </summary>
        private static string CleanedName(string name)
        {
            string newName = name;
            if (name.Contains("/"))
            {
                newName = name.Replace("/", "");
            }

            // The test checks the original name, but the replace works on newName, so both
            // removals add up.
            if (name.Contains("?"))
            {
                newName = newName.Replace("?", "");
            }

            return newName;
        }
    }
}
