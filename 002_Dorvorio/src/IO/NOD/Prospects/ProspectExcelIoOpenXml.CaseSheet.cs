/*
 * Fills a prospect case template sheet from an INpdProspect. SetCaseSheet pairs each fixed cell
 * reference with a value and writes it through GetOrCreateCell, which finds the target cell or
 * inserts it, and its row if needed, at the sorted position the sheet XML needs. CompareColumns
 * gives that sort its column order. Cells are located by reference rather than by list position,
 * so the table in SetCaseSheet can list them in any order. The sheetData passed in is changed in
 * place, and nothing here saves it.
 */
using System;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml.Spreadsheet;
using Dorvorio.Shared.Models.NOD.Prospect;

namespace Dorvorio.IO.NOD.Prospects
{
    /// <summary>
    /// Writing one prospect case into a template sheet with OpenXml, in the cells the other
    /// prospect Excel readers and writers use.
    /// </summary>
    public partial class ProspectExcelIoOpenXml
    {
        /// <summary>
        /// Writes the prospect's header, resources, reservoir, probability and parameter values
        /// into sheetData, creating the rows and cells the template lacks. Text is written as text
        /// cells and numbers as numeric cells.
        /// </summary>
        private void SetCaseSheet(SheetData sheetData, INpdProspect prospect)
        {
            // Each entry pairs a target cell with a boxed value. Numeric model values are cast to
            // double here so the loop below can tell numbers from text by type alone. Enum values
            // go in as their names. SeismicDatabase is written as "2D" only for TwoDimensional,
            // and any other value is written as "3D".
            var values = new (string Reference, object Value)[]
            {
                ("E2", prospect.Name),
                ("G2", prospect.ProspectType.ToString()),
                ("C4", prospect.Case.ToString()),
                ("C5", (double)prospect.CaseNumber),
                ("E4", prospect.ReportedByCompany),
                ("I5", (double)prospect.WaterDepthMeterMsl),
                ("C2", prospect.Block),
                ("G4", prospect.ReferenceDocument),
                ("K4", (double)prospect.AssessmentYear),
                ("E5", prospect.StructuralElement),
                ("G5", prospect.TypeOfTrap),
                ("I5", (double)prospect.WaterDepthMeterMsl),
                ("K5", prospect.SeismicDatabase == SeismicDatabase.TwoDimensional ? "2D" : "3D"),
                ("D8", (double)prospect.InPlaceResources.OilMainPhase.LowP90),
                ("E8", (double)prospect.InPlaceResources.OilMainPhase.BaseMode),
                ("F8", (double)prospect.InPlaceResources.OilMainPhase.BaseMean),
                ("G8", (double)prospect.InPlaceResources.OilMainPhase.HighP10),
                ("D9", (double)prospect.InPlaceResources.GasMainPhase.LowP90),
                ("E9", (double)prospect.InPlaceResources.GasMainPhase.BaseMode),
                ("F9", (double)prospect.InPlaceResources.GasMainPhase.BaseMean),
                ("G9", (double)prospect.InPlaceResources.GasMainPhase.HighP10),
                ("H8", (double)prospect.InPlaceResources.OilAssociatedPhase.LowP90),
                ("I8", (double)prospect.InPlaceResources.OilAssociatedPhase.BaseMode),
                ("J8", (double)prospect.InPlaceResources.OilAssociatedPhase.BaseMean),
                ("K8", (double)prospect.InPlaceResources.OilAssociatedPhase.HighP10),
                ("H9", (double)prospect.InPlaceResources.GasAssociatedPhase.LowP90),
                ("I9", (double)prospect.InPlaceResources.GasAssociatedPhase.BaseMode),
                ("J9", (double)prospect.InPlaceResources.GasAssociatedPhase.BaseMean),
                ("K9", (double)prospect.InPlaceResources.GasAssociatedPhase.HighP10),
                ("D10", (double)prospect.RecoverableResources.OilMainPhase.LowP90),
                ("E10", (double)prospect.RecoverableResources.OilMainPhase.BaseMode),
                ("F10", (double)prospect.RecoverableResources.OilMainPhase.BaseMean),
                ("G10", (double)prospect.RecoverableResources.OilMainPhase.HighP10),
                ("D11", (double)prospect.RecoverableResources.GasMainPhase.LowP90),
                ("E11", (double)prospect.RecoverableResources.GasMainPhase.BaseMode),
                ("F11", (double)prospect.RecoverableResources.GasMainPhase.BaseMean),
                ("G11", (double)prospect.RecoverableResources.GasMainPhase.HighP10),
                ("H10", (double)prospect.RecoverableResources.OilAssociatedPhase.LowP90),
                ("I10", (double)prospect.RecoverableResources.OilAssociatedPhase.BaseMode),
                ("J10", (double)prospect.RecoverableResources.OilAssociatedPhase.BaseMean),
                ("K10", (double)prospect.RecoverableResources.OilAssociatedPhase.HighP10),
                ("H11", (double)prospect.RecoverableResources.GasAssociatedPhase.LowP90),
                ("I11", (double)prospect.RecoverableResources.GasAssociatedPhase.BaseMode),
                ("J11", (double)prospect.RecoverableResources.GasAssociatedPhase.BaseMean),
                ("K11", (double)prospect.RecoverableResources.GasAssociatedPhase.HighP10),
                ("C12", prospect.Reservoir.ReservoirChronoFrom),
                ("C13", prospect.Reservoir.ReservoirChronoTo),
                ("E12", prospect.Reservoir.ReservoirLithoFrom),
                ("E13", prospect.Reservoir.ReservoirLithoTo),
                ("G12", prospect.Reservoir.SourceRockChronoPrimary),
                ("G13", prospect.Reservoir.SourceRockChronoSecondary),
                ("I12", prospect.Reservoir.SourceRockLithoPrimary),
                ("I13", prospect.Reservoir.SourceRockLithoSecondary),
                ("K12", prospect.Reservoir.SealChrono),
                ("K13", prospect.Reservoir.SealLitho),
                ("C15", (double)prospect.Probability.TotalCase),
                ("E15", (double)prospect.Probability.OilCase),
                ("G15", (double)prospect.Probability.GasCase),
                ("I15", (double)prospect.Probability.OilAndGasCase),
                ("C16", (double)prospect.Probability.ReservoirP1),
                ("E16", (double)prospect.Probability.TrapP2),
                ("G16", (double)prospect.Probability.ChargeP3),
                ("I16", (double)prospect.Probability.RetentionP4),
                ("C18", (double)prospect.Parameters.DepthToTopOfProspect.Low),
                ("C19", (double)prospect.Parameters.AreaOfClosure.Low),
                ("C20", (double)prospect.Parameters.ReservoirThickness.Low),
                ("C21", (double)prospect.Parameters.HcColumnInProspect.Low),
                ("C22", (double)prospect.Parameters.GrossRockVol.Low),
                ("C23", (double)prospect.Parameters.NetGross.Low),
                ("C24", (double)prospect.Parameters.Porosity.Low),
                ("C25", (double)prospect.Parameters.Permeability.Low),
                ("C26", (double)prospect.Parameters.WaterSaturation.Low),
                ("C27", (double)prospect.Parameters.Bg.Low),
                ("C28", (double)prospect.Parameters.Bo.Low),
                ("C29", (double)prospect.Parameters.GorFreeGas.Low),
                ("C30", (double)prospect.Parameters.GorOil.Low),
                ("C31", (double)prospect.Parameters.RecovOilMain.Low),
                ("C32", (double)prospect.Parameters.RecovGasAss.Low),
                ("C33", (double)prospect.Parameters.RecovGasMain.Low),
                ("C34", (double)prospect.Parameters.RecovLiquidAss.Low),
                ("D18", (double)prospect.Parameters.DepthToTopOfProspect.Base),
                ("D19", (double)prospect.Parameters.AreaOfClosure.Base),
                ("D20", (double)prospect.Parameters.ReservoirThickness.Base),
                ("D21", (double)prospect.Parameters.HcColumnInProspect.Base),
                ("D22", (double)prospect.Parameters.GrossRockVol.Base),
                ("D23", (double)prospect.Parameters.NetGross.Base),
                ("D24", (double)prospect.Parameters.Porosity.Base),
                ("D25", (double)prospect.Parameters.Permeability.Base),
                ("D26", (double)prospect.Parameters.WaterSaturation.Base),
                ("D27", (double)prospect.Parameters.Bg.Base),
                ("D28", (double)prospect.Parameters.Bo.Base),
                ("D29", (double)prospect.Parameters.GorFreeGas.Base),
                ("D30", (double)prospect.Parameters.GorOil.Base),
                ("D31", (double)prospect.Parameters.RecovOilMain.Base),
                ("D32", (double)prospect.Parameters.RecovGasAss.Base),
                ("D33", (double)prospect.Parameters.RecovGasMain.Base),
                ("D34", (double)prospect.Parameters.RecovLiquidAss.Base),
                ("E18", (double)prospect.Parameters.DepthToTopOfProspect.High),
                ("E19", (double)prospect.Parameters.AreaOfClosure.High),
                ("E20", (double)prospect.Parameters.ReservoirThickness.High),
                ("E21", (double)prospect.Parameters.HcColumnInProspect.High),
                ("E22", (double)prospect.Parameters.GrossRockVol.High),
                ("E23", (double)prospect.Parameters.NetGross.High),
                ("E24", (double)prospect.Parameters.Porosity.High),
                ("E25", (double)prospect.Parameters.Permeability.High),
                ("E26", (double)prospect.Parameters.WaterSaturation.High),
                ("E27", (double)prospect.Parameters.Bg.High),
                ("E28", (double)prospect.Parameters.Bo.High),
                ("E29", (double)prospect.Parameters.GorFreeGas.High),
                ("E30", (double)prospect.Parameters.GorOil.High),
                ("E31", (double)prospect.Parameters.RecovOilMain.High),
                ("E32", (double)prospect.Parameters.RecovGasAss.High),
                ("E33", (double)prospect.Parameters.RecovGasMain.High),
                ("E34", (double)prospect.Parameters.RecovLiquidAss.High),
                ("C35", (double)prospect.TemperatureTopRes),
                ("C36", (double)prospect.PressureTopRes),
                ("F17", prospect.Comments),
            };

            // Each entry overwrites whatever the template held in that cell, both its value and
            // its type.
            foreach (var (reference, value) in values)
            {
                var cell = GetOrCreateCell(sheetData, reference);
                // Only boxed doubles count as numbers, so an int or decimal added to the table
                // without a cast would take the text branch.
                if (value is double number)
                {
                    // With no data type set, a cell is numeric by default. If a template's string
                    // or shared-string type were left in place, the number would be read as text
                    // or as a shared string index.
                    cell.DataType = null;
                    // The invariant culture keeps the decimal point as '.', so 0.25 is written as
                    // "0.25" even on a machine whose culture would write "0,25".
                    cell.CellValue = new CellValue(number.ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    // The text goes into the cell value itself, so the shared string table is
                    // never touched.
                    cell.DataType = CellValues.String;
                    // A null property value, such as missing Comments, becomes an empty text cell
                    // instead of keeping the template's old content.
                    cell.CellValue = new CellValue(value?.ToString() ?? string.Empty);
                }
            }
        }

        /// <summary>
        /// The cell at reference (such as "C12"), added in column order, in a row added in row
        /// order, when the sheet does not have it yet.
        /// </summary>
        private static Cell GetOrCreateCell(SheetData sheetData, string reference)
        {
            // Splits the reference at the first non-letter, so "C12" gives column "C" and row 12.
            // A reference with no digits after its letters makes uint.Parse throw.
            var column = new string(reference.TakeWhile(char.IsLetter).ToArray());
            var rowIndex = uint.Parse(reference.Substring(column.Length), CultureInfo.InvariantCulture);

            // Rows without a RowIndex are skipped, so only explicitly numbered rows can match.
            var row = sheetData.Elements<Row>().FirstOrDefault(r => r.RowIndex != null && r.RowIndex.Value == rowIndex);
            if (row == null)
            {
                // The new row gets its RowIndex set, so later lookups for the same number find it.
                row = new Row { RowIndex = rowIndex };
                // Rows must stay in ascending RowIndex order, so the new row goes before the first
                // row numbered higher. With rows 4 and 15 present, row 12 is inserted before 15.
                // When no row is higher, it is appended at the end.
                var next = sheetData.Elements<Row>().FirstOrDefault(r => r.RowIndex != null && r.RowIndex.Value > rowIndex);
                if (next != null)
                {
                    sheetData.InsertBefore(row, next);
                }
                else
                {
                    sheetData.Append(row);
                }
            }

            // Existing cells are matched on their full reference string.
            var cell = row.Elements<Cell>().FirstOrDefault(c => c.CellReference?.Value == reference);
            if (cell != null)
            {
                // An existing cell is returned as it is, so SetCaseSheet replaces its type and
                // value but keeps its style.
                return cell;
            }
            cell = new Cell { CellReference = reference };
            // Cells within a row must also stay in column order, so the new cell goes before the
            // first cell whose column sorts after it. For example, "C" is placed ahead of an
            // existing "D", and "AA" lands after "Z". Cells without a reference are passed over in
            // this search.
            var after = row.Elements<Cell>().FirstOrDefault(c => c.CellReference != null
                && CompareColumns(new string(c.CellReference.Value.TakeWhile(char.IsLetter).ToArray()), column) > 0);
            if (after != null)
            {
                row.InsertBefore(cell, after);
            }
            else
            {
                row.Append(cell);
            }
            return cell;
        }

        /// <summary>
        /// Orders column letters as Excel does: shorter first, then alphabetically ("Z" before "AA").
        /// </summary>
        private static int CompareColumns(string a, string b)
        {
            // Length decides first because a longer column name is always further right: "Z"
            // against "AA" compares 1 with 2 and gives -1. Equal lengths compare ordinally, which
            // puts "AB" before "AC".
            return a.Length != b.Length ? a.Length.CompareTo(b.Length) : string.CompareOrdinal(a, b);
        }
    }
}
