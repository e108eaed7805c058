/*
 * Round-trips prospects through Excel. An exporter fills a blank template from
 * ExcelTemplate.Blank, ProspectExcelIoFlexReader reads the written bytes back, and the imported
 * values are compared with those set before export. The first test exports through
 * ProspectManager, which writes to the path held by a SaveDialog and reports it to a callback. The
 * second calls ProspectExcelIoClosedXml directly, in a temporary folder it deletes afterwards. The
 * third gives the reader bytes that are no workbook.
 */
using System;
using System.IO;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.IO.NOD.Prospects;
using Dorvorio.Shared.Models.NOD.Prospect;
using Xunit;

namespace Dorvorio.Tests.Excel
{
    /// <summary>
    /// Prospect export (ProspectManager.ExportToExcel, as ProspectDataModal calls it) and import
    /// (ProspectExcelIoFlexReader from the file's bytes, as ProspectDataModal.ParseAndSetExcel does).
    /// </summary>
    public class ProspectExcelTests
    {
        [Fact]
        public void ExportedProspectImportsBackWithItsTwoCases()
        {
            var prospect = new NpdProspectCases("Alpha", 0, Guid.NewGuid(), ProspectType.Prospect, NpdProspectCases.EmptyPolygon)
            {
                Block = "6507/3",
                ReportedByCompany = "Acme",
                AssessmentYear = 2024,
                WaterDepthMeterMsl = 350,
                SeismicDatabase = SeismicDatabase.TwoDimensional,
            };
            prospect.Reservoir.ReservoirChronoFrom = "Jurassic";
            prospect.Probability.TotalCase = 0.3;
            prospect.Probability.OilCase = 0.6;
            var case1 = new Case(Case.ProspectCaseNumber.OneOfOne) { HcCase = HydrocarbonCase.Oil, TemperatureTopRes = 95.5 };
            case1.InPlaceResources.OilMainPhase.BaseMean = 12.5;
            case1.Parameters.Porosity.Base = 0.21;
            case1.AppendComment("good seal");
            // Both cases are built as OneOfOne, yet the assertions below expect OneOfTwo and
            // TwoOfTwo after import, matching the positions 1 and 2 given to AddCase.
            var case2 = new Case(Case.ProspectCaseNumber.OneOfOne) { HcCase = HydrocarbonCase.Gas };
            case2.RecoverableResources.GasMainPhase.HighP10 = 4.25;
            prospect.AddCase(case1, 1);
            prospect.AddCase(case2, 2);

            // Both stay null until the export's callback runs; Assert.True fails on a null bool?,
            // so a callback that never ran fails the test just as a reported failure does.
            bool? success = null;
            string pathOrMessage = null;
            // Disposed only at the end of the method, after the file at its Target has been read
            // back.
            using var dialog = new SaveDialog("alpha.xlsx");
            // Four sheets of 37 rows by 11 columns give the exporter existing cells to write into;
            // the template stream is disposed as soon as the export call returns.
            using (var template = ExcelTemplate.Blank(sheets: 4, rows: 37, columns: 11))
            {
                new ProspectManager().ExportToExcel(template, "alpha.xlsx", prospect, (ok, message) =>
                {
                    success = ok;
                    pathOrMessage = message;
                });
            }

            // Checked right after the call, so the callback must already have run; on failure its
            // text becomes the assertion message.
            Assert.True(success, pathOrMessage);
            // On success the callback's text is the written path, which must be the dialog's
            // Target.
            Assert.Equal(dialog.Target, pathOrMessage);

            var imported = new ProspectExcelIoFlexReader().ImportProspect(File.ReadAllBytes(dialog.Target));

            Assert.NotNull(imported);
            Assert.Equal("Alpha", imported.Name);
            Assert.Equal(ProspectType.Prospect, imported.ProspectType);
            Assert.Equal("6507/3", imported.Block);
            Assert.Equal("Acme", imported.ReportedByCompany);
            Assert.Equal(2024, imported.AssessmentYear);
            Assert.Equal(350, imported.WaterDepthMeterMsl);
            Assert.Equal(SeismicDatabase.TwoDimensional, imported.SeismicDatabase);
            Assert.Equal("Jurassic", imported.Reservoir.ReservoirChronoFrom);
            Assert.Equal(0.3, imported.Probability.TotalCase);
            Assert.Equal(0.6, imported.Probability.OilCase);

            Assert.Equal(2, imported.NumberOfCases);
            Assert.Equal(Case.ProspectCaseNumber.OneOfTwo, imported.Case1.CaseNumber);
            Assert.Equal(HydrocarbonCase.Oil, imported.Case1.HcCase);
            Assert.Equal(12.5, imported.Case1.InPlaceResources.OilMainPhase.BaseMean);
            Assert.Equal(0.21, imported.Case1.Parameters.Porosity.Base);
            Assert.Equal(95.5, imported.Case1.TemperatureTopRes);
            Assert.Equal("good seal", imported.Case1.Comments);
            Assert.Equal(Case.ProspectCaseNumber.TwoOfTwo, imported.Case2.CaseNumber);
            Assert.Equal(HydrocarbonCase.Gas, imported.Case2.HcCase);
            Assert.Equal(4.25, imported.Case2.RecoverableResources.GasMainPhase.HighP10);
            // Only two cases were added, so no third case comes back.
            Assert.Null(imported.Case3);
        }

        [Fact]
        public void ExportOfTwoProspectsKeepsBoth()
        {
            // A unique folder per run, deleted with everything in it by the finally block.
            var folder = Directory.CreateTempSubdirectory("dorvorio-prospects-").FullName;
            try
            {
                var alpha = new NpdProspectCases("Alpha", 0, Guid.NewGuid(), ProspectType.Prospect, NpdProspectCases.EmptyPolygon);
                alpha.AddCase(new Case(Case.ProspectCaseNumber.OneOfOne), 1);
                var beta = new NpdProspectCases("Beta", 0, Guid.NewGuid(), ProspectType.Prospect, NpdProspectCases.EmptyPolygon);
                beta.AddCase(new Case(Case.ProspectCaseNumber.OneOfOne), 1);
                using (var template = ExcelTemplate.Blank(sheets: 4, rows: 37, columns: 11))
                {
                    // Given prospects.xlsx and two prospects, the exporter writes one file per
                    // prospect numbered from 1: prospects_1.xlsx for Alpha and prospects_2.xlsx
                    // for Beta, as the reads below expect.
                    new ProspectExcelIoClosedXml().ExportAsExcelFileStream(Path.Combine(folder, "prospects.xlsx"), template, new[] { alpha, beta });
                }

                var reader = new ProspectExcelIoFlexReader();
                Assert.Equal("Alpha", reader.ImportProspect(File.ReadAllBytes(Path.Combine(folder, "prospects_1.xlsx"))).Name);
                Assert.Equal("Beta", reader.ImportProspect(File.ReadAllBytes(Path.Combine(folder, "prospects_2.xlsx"))).Name);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// ImportProspect must return null rather than throw for these four bytes.
        /// </summary>
        [Fact]
        public void ImportOfAFileThatIsNoWorkbookGivesNull()
        {
            // ProspectDataModal shows "File import failed." on null.
            Assert.Null(new ProspectExcelIoFlexReader().ImportProspect(new byte[] { 1, 2, 3, 4 }));
        }
    }
}
