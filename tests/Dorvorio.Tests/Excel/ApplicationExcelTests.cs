/*
 * Exercises two Excel exports of the application manager, each written into a blank template and
 * saved to a path that a SaveDialog stands in for. The company export needs a signed-in client, a
 * raw application record stored in the cloud and an ApaModel that has loaded it. Only then can the
 * manager write the company's applications and participants. The application-data export works on
 * an in-memory area and a list of prospect rows, with no server round trip. Both tests read the
 * written workbook back with NPOI and compare cell text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.ApaApplication;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ApplicationAreas;
using Dorvorio.Shared.Models.Generic.Countries;
using Dorvorio.Shared.Models.NOD.Applications;
using Dorvorio.Shared.Models.NOD.Prospect;
using GeoJSON.Net.Geometry;
using Dorvorio.Tests.Api;
using Newtonsoft.Json;
using NPOI.XSSF.UserModel;
using Xunit;

namespace Dorvorio.Tests.Excel
{
    /// <summary>
    /// APA export: the company's applications loaded by ApaModel from the API, written by
    /// ApplicationManager.ExportCompanyInfoToExcel (ApplicationAreaExcelIoClosedXml), as
    /// ApaApplicationModal does; one application area with its prospect rows written by
    /// ApplicationManager.ExportToExcel, as ApplicationAreaDataModal does.
    /// </summary>
    public class ApplicationExcelTests : IClassFixture<ApiServerFixture>, IDisposable
    {
        /// <summary>
        /// Renews the session before and after each test, so the sign-in made in the first test
        /// does not stay in place for the next.
        /// </summary>
        public ApplicationExcelTests(ApiServerFixture server) => Session.Renew();

        public void Dispose() => Session.Renew();

        [Fact]
        public void CompanyInformationExportListsTheCompanysApplicationsAndParticipants()
        {
            // Signs in with the fixture's credentials and waits for the login event, because the
            // raw record below can only be stored by a signed-in client.
            var client = SessionManager.Instance.WebClient;
            var signedIn = false;
            client.OnLoginSuccess += () => signedIn = true;
            client.Login(ApiServerFixture.Email, ApiServerFixture.Password, ApiServerFixture.TenancyName, ApiServerFixture.TenantId.ToString());
            Assert.True(ApiServerFixture.RunFramesUntil(() => signedIn));

            // The raw record carries the fields the model reads. The operator's preferred share of
            // 60.456 has more decimals than the export shows, so the rounding can be checked.
            var raw = JsonConvert.SerializeObject(new
            {
                ContentType = "ApplicationAreaRaw",
                Name = "North block",
                ReferenceContentId = Guid.NewGuid(),
                ApplicationId = "APA-7",
                ApplicationYear = 2025,
                Region = "North Sea",
                Operator = "Acme",
                ApplicationDeliveredBy = "Acme",
                FeePaidBy = "Beta",
                LicenseReferenceForAdditionalAcreage = "PL123",
                Participants = new[]
                {
                    new { CompanyName = "Acme", OperatorPartner = "Operator", SharePreferred = 60.456, ShareLower = 50.0, ShareUpper = 70.0 },
                    new { CompanyName = "Beta", OperatorPartner = "Partner", SharePreferred = 39.544, ShareLower = 30.0, ShareUpper = 50.0 },
                },
            });
            var stored = false;
            // Stored under a new content id with the raw-data content type. Only the success flag
            // of the reply is kept, and the wait ends only on success.
            client.CreateAndAddToCosmos(Guid.NewGuid(), "ApplicationAreaRaw", Encoding.UTF8.GetBytes(raw), "rawdata", (_, res) => stored = res.IsSuccess);
            Assert.True(ApiServerFixture.RunFramesUntil(() => stored));

            // The model is built for the same operator and year as the record and loads by itself.
            // The wait needs data present and loading finished, and the next line rules out a load
            // that ended in error.
            var model = new ApaModel("Acme", 2025, new ApplicationPriorityPreferences("Acme", 2025));
            Assert.True(ApiServerFixture.RunFramesUntil(() => model.HasData && !model.IsLoading.Value));
            Assert.False(model.HasError.Value);

            bool? success = null;
            string pathOrMessage = null;
            // Target is the path the export is written to. The dialog is disposed when the test
            // ends, after the workbook has been read.
            using var dialog = new SaveDialog("CompanyInformation.xlsx");
            // The template is disposed right after the export call, and the asserts follow without
            // pumping frames, so the export is expected to report through its callback before it
            // returns.
            using (var template = ExcelTemplate.Blank(sheets: 3, rows: 10, columns: 12))
            {
                new ApplicationManager().ExportCompanyInfoToExcel(template, model, (ok, message) =>
                {
                    success = ok;
                    pathOrMessage = message;
                });
            }

            // On failure the callback's message becomes the assertion text.
            Assert.True(success, pathOrMessage);
            using var written = new XSSFWorkbook(dialog.Target);
            // Reads the third sheet. Text takes zero-based row and column, so Text(2, 4) is cell
            // E3 and Text(5, 2) is C6, the first application row.
            var sheet = written.GetSheetAt(2);
            string Text(int row, int column) => sheet.GetRow(row).GetCell(column).StringCellValue;
            Assert.Equal("Acme", Text(2, 4));
            Assert.Equal("APA-7", Text(5, 2));
            Assert.Equal("North Sea", Text(5, 3));
            Assert.Equal("PL123", Text(5, 4));
            Assert.Equal("Acme", Text(5, 5));
            // The preferred share 60.456 is written as text with two decimals, giving "60.46".
            Assert.Equal("60.46", Text(5, 7));
            // The operator row puts an X in column 10 and leaves column 11 empty; the partner row
            // in the next sheet row does the opposite.
            Assert.Equal("X", Text(5, 10));
            Assert.Equal("", Text(5, 11));
            Assert.Equal("Beta", Text(6, 5));
            Assert.Equal("Partner", Text(6, 6));
            Assert.Equal("", Text(6, 10));
            Assert.Equal("X", Text(6, 11));
        }

        [Fact]
        public void ApplicationDataExportWritesTheAreaItsWorkProgrammeAndItsIncludedProspects()
        {
            var area = new ApplicationArea("North block", 7, "Acme", Country.Norway, Guid.NewGuid(), new MultiPolygon(new[] { new Polygon(new[]
            {
                new LineString(new IPosition[] { new Position(60.0, 2.0), new Position(60.0, 2.2), new Position(60.2, 2.2), new Position(60.0, 2.0) })
            }) }))
            {
                // The second block has surrounding spaces, and the export is expected to write it
                // trimmed.
                ApplicationId = "APA-7", Region = "North Sea", LicenseReferenceForAdditionalAcreage = "PL123", Blocks = new[] { "25/1", " 25/2 " }
            };
            area.AddParticipant("Acme", "O", 60, 50, 70);
            area.WorkProgram.AddPhase(2, 3, "Drill wildcat well", "BoK");
            // The phases are added out of order, phase 2 first, so the sheet has to sort them.
            area.WorkProgram.AddPhase(1, 2, "G&G studies", "Drill or Drop");
            area.WorkProgram.SetExtensionPeriod(2);
            // Unrisked volumes are main plus associated phase, so both are reported.
            Resources Oil(double baseMean) => new Resources
            {
                OilMainPhase = { LowP90 = baseMean / 2, BaseMean = baseMean, HighP10 = baseMean * 2 },
                OilAssociatedPhase = { LowP90 = 0, BaseMean = 0, HighP10 = 0 }
            };
            // Total case 0.3 and oil case 0.5 give the reported 0.15, their product. The Oil(10)
            // row supplies low 5, base 10 and high 20.
            var probability = new Probability { TotalCase = 0.3, OilCase = 0.5 };
            // Marked as included. Its reservoir's chrono and litho names are written joined by a
            // space as "Jurassic Brent", and its "Alpha A" entry and 12.5 go to columns 14 and 15.
            var included = new ProspectRowData("Gamma", "Prospect", Guid.NewGuid().ToString(), new[] { "Oil" }, true, 1,
                new[] { Oil(10) }, probability, new ReservoirInfo { ReservoirChronoFrom = "Jurassic", ReservoirLithoFrom = "Brent" },
                null, new[] { "Alpha A" }, new[] { 12.5 });
            // Marked as not included and has no reservoir, so it must leave no row in the prospect
            // sheet.
            var excluded = new ProspectRowData("Delta", "Lead", Guid.NewGuid().ToString(), new[] { "Gas" }, false, 1,
                new[] { Oil(4) }, probability, null, null, null, null);

            bool? success = null;
            string pathOrMessage = null;
            using var dialog = new SaveDialog("APA-7_ApplicationData.xlsx");
            using (var template = ExcelTemplate.Blank(sheets: 5, rows: 20, columns: 16))
            {
                // The excluded row is listed first, so the export has to filter on the flag rather
                // than take the first rows.
                new ApplicationManager().ExportToExcel(template, area, new List<ProspectRowData> { excluded, included }, (ok, message) =>
                {
                    success = ok;
                    pathOrMessage = message;
                });
            }

            Assert.True(success, pathOrMessage);
            using var written = new XSSFWorkbook(dialog.Target);
            // Uses the cell's ToString, so numeric cells compare as text; the share 60 prints as
            // "60".
            string Text(int sheet, int row, int column) => written.GetSheetAt(sheet).GetRow(row).GetCell(column).ToString();
            // Blocks go one per row down column B from row 4, with " 25/2 " trimmed; region and
            // license reference sit beside the first block.
            Assert.Equal(("25/1", "25/2", "North Sea", "PL123"), (Text(2, 3, 1), Text(2, 4, 1), Text(2, 3, 2), Text(2, 3, 3)));
            Assert.Equal(("Acme", "O", "60"), (Text(2, 3, 5), Text(2, 3, 6), Text(2, 3, 7)));
            // Phases in phase order from row 6; the extension period in F11.
            Assert.Equal(("2", "G&G studies", "3", "Drill wildcat well", "2"), (Text(3, 5, 3), Text(3, 5, 4), Text(3, 6, 3), Text(3, 6, 4), Text(3, 10, 5)));
            // Only the included prospect, one row per case from row 5.
            Assert.Equal(("Gamma", "P", "Oil", "5", "10", "20"), (Text(4, 4, 1), Text(4, 4, 2), Text(4, 4, 3), Text(4, 4, 4), Text(4, 4, 5), Text(4, 4, 6)));
            Assert.Equal(("0.15", "100", "Jurassic Brent", "Alpha A", "12.5"), (Text(4, 4, 10), Text(4, 4, 11), Text(4, 4, 12), Text(4, 4, 14), Text(4, 4, 15)));
            // Column B is empty further down the prospect sheet, so the excluded prospect was not
            // written.
            Assert.Equal("", Text(4, 7, 1));
        }
    }
}
