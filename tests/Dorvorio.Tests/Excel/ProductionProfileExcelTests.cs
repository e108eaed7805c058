/*
 * Imports production profiles from generated RNB workbooks through the portfolio manager. Each
 * test builds a workbook in memory with NPOI, writes it to a unique temporary file, loads it and
 * deletes the file in a finally block. The loader returns the imported profiles and any errors
 * together. The tests cover joining rows into one profile per discovery and licensee, filling a
 * missing year, keeping a last row that holds a year, and rejecting a workbook without profile
 * sheets. Row places values at spreadsheet-style addresses, so the test data reads as column
 * letters and one-based row numbers.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Shared.Models.ProductionProfiles;
using NPOI.XSSF.UserModel;
using Xunit;

namespace Dorvorio.Tests.Excel
{
    /// <summary>
    /// Production profile import from an RNB workbook through PortfolioManager (its
    /// ProductionProfileExcelIoFlexReader), as the profile import panel calls it.
    /// </summary>
    public class ProductionProfileExcelTests : IDisposable
    {
        // The reader stamps profiles with the session's tenant and user (SessionManager).
        public ProductionProfileExcelTests() => Session.Renew();

        /// <summary>
        /// The session is renewed again after the test, because the reader stamped the profiles
        /// with its tenant and user.
        /// </summary>
        public void Dispose() => Session.Renew();

        [Fact]
        public async Task Rnb2026WorkbookGivesOneProfilePerDiscoveryAndLicenseeWithMissingYearsFilled()
        {
            // A new GUID in the name keeps parallel or repeated runs from sharing a file.
            var path = Path.Combine(Path.GetTempPath(), "rnb-" + Guid.NewGuid().ToString("N") + ".xlsx");
            var workbook = new XSSFWorkbook();
            // The sheet name is what makes the workbook recognisable; the third test shows that a
            // workbook without it is reported as an unknown format.
            var profiles = workbook.CreateSheet("NodProfiles");
            // Rows are 1-based addresses: data from row 7; the last used row is a footer.
            Row(profiles, 7, ("E", "Alpha"), ("G", "Acme"), ("I", "x%y%P1%2030"), ("K", 5.0), ("T", 2.0), ("V", 0.5), ("W", 3.0));
            // Same discovery and licensee as the row above but two years later. The year between
            // them is filled with zero in every series, so the profile gets three years.
            Row(profiles, 8, ("E", "Alpha"), ("G", "Acme"), ("I", "x%y%P1%2032"), ("K", 4.0), ("T", 1.5), ("V", 0.25), ("W", 2.0));
            // The footer row after the data must not become a profile year.
            Row(profiles, 9, ("A", "End of profiles"));
            var scope = workbook.CreateSheet("C8RNBScopeOutput");
            // The scope row's key P1 matches the third %-separated part of the profile labels. The
            // test expects it to give resource class Two and project category A.
            Row(scope, 3, ("F", "P1"), ("J", "RC 2 - possible"), ("K", "A"));
            using (var file = File.Create(path))
            {
                // Passing false leaves the stream open, so the using block closes it.
                workbook.Write(file, false);
            }

            try
            {
                var (imported, errors) = await new PortfolioManager().LoadProductionProfileFromPath(path);

                Assert.Empty(errors);
                var profile = Assert.Single(imported);
                Assert.Equal("Acme", profile.Name);
                Assert.Equal("Alpha", profile.ReferenceContentName);
                // Only the file name, without its folder, is recorded as the original.
                Assert.Equal(Path.GetFileName(path), profile.OriginalFileName);
                Assert.Equal(ResourceClass.Two, profile.ResourceClass);
                Assert.Equal(ProjectCategory.A, profile.ProjectCategory);
                Assert.Equal(new[] { 2030, 2031, 2032 }, profile.ProductionValues.TimeValues.ToArray());
                // Oil (K), sold gas (T), NGL (V) and water (W) each in its own series.
                Assert.Equal(new[] { 5.0, 0, 4.0 }, profile.ProductionValues.OilValuesBase.ToArray());
                Assert.Equal(new[] { 2.0, 0, 1.5 }, profile.ProductionValues.GasValuesBase.ToArray());
                Assert.Equal(new[] { 0.5, 0, 0.25 }, profile.ProductionValues.NglValuesBase.ToArray());
                Assert.Equal(new[] { 3.0, 0, 2.0 }, profile.ProductionValues.WaterValuesBase.ToArray());
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public async Task Rnb2026WorkbookWhoseLastRowHoldsAYearKeepsThatYear()
        {
            var path = Path.Combine(Path.GetTempPath(), "rnb-" + Guid.NewGuid().ToString("N") + ".xlsx");
            var workbook = new XSSFWorkbook();
            var profiles = workbook.CreateSheet("NodProfiles");
            // No footer: the last used row is a profile year.
            Row(profiles, 7, ("E", "Alpha"), ("G", "Acme"), ("I", "x%y%P1%2030"), ("K", 5.0));
            // With no footer, the last used row still holds a year, and both years must be kept.
            Row(profiles, 8, ("E", "Alpha"), ("G", "Acme"), ("I", "x%y%P1%2031"), ("K", 4.0));
            using (var file = File.Create(path))
            {
                workbook.Write(file, false);
            }

            try
            {
                // Errors are not checked here; the first test covers them.
                var (imported, _) = await new PortfolioManager().LoadProductionProfileFromPath(path);

                var profile = Assert.Single(imported);
                Assert.Equal(new[] { 2030, 2031 }, profile.ProductionValues.TimeValues.ToArray());
                Assert.Equal(new[] { 5.0, 4.0 }, profile.ProductionValues.OilValuesBase.ToArray());
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public async Task WorkbookWithoutProfileSheetsReportsTheUnknownFormat()
        {
            var path = Path.Combine(Path.GetTempPath(), "rnb-" + Guid.NewGuid().ToString("N") + ".xlsx");
            var workbook = new XSSFWorkbook();
            // The only sheet has an unrelated name, so the reader cannot match a known layout.
            Row(workbook.CreateSheet("Summary"), 1, ("A", "nothing here"));
            using (var file = File.Create(path))
            {
                workbook.Write(file, false);
            }

            try
            {
                var (imported, errors) = await new PortfolioManager().LoadProductionProfileFromPath(path);

                Assert.Empty(imported);
                // The error is matched on its message prefix only.
                Assert.Contains(errors, e => e.ErrorMessage.StartsWith("Could not determine Excel format"));
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Creates a row at a one-based address and fills cells named by column letter. A double is
        /// set as a number; any other value is cast to string.
        /// </summary>
        private static void Row(NPOI.SS.UserModel.ISheet sheet, int address, params (string Column, object Value)[] cells)
        {
            var row = sheet.CreateRow(address - 1);
            foreach (var (column, value) in cells)
            {
                // Reads the letters as base 26 with A as 1, then subtracts one: "K" gives 11 - 1 =
                // 10, and "AA" gives 1 * 26 + 1 - 1 = 26.
                var index = column.Aggregate(0, (n, ch) => n * 26 + ch - 'A' + 1) - 1;
                var cell = row.CreateCell(index);
                if (value is double d) cell.SetCellValue(d);
                else cell.SetCellValue((string)value);
            }
        }
    }
}
