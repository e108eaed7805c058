using System;
using System.Text;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.ApaApplication;
using Dorvorio.Tests.Api;
using Newtonsoft.Json;
using NPOI.XSSF.UserModel;
using Xunit;

namespace Dorvorio.Tests.Excel
{
    /// <summary>
    /// APA export: the company's applications loaded by ApaModel from the API, written by
    /// ApplicationManager.ExportCompanyInfoToExcel (ApplicationAreaExcelIoClosedXml), as
    /// ApaApplicationModal does.
    /// </summary>
    public class ApplicationExcelTests : IClassFixture<ApiServerFixture>, IDisposable
    {
        public ApplicationExcelTests(ApiServerFixture server) => Session.Renew();

        public void Dispose() => Session.Renew();

        [Fact]
        public void CompanyInformationExportListsTheCompanysApplicationsAndParticipants()
        {
            var client = SessionManager.Instance.WebClient;
            var signedIn = false;
            client.OnLoginSuccess += () => signedIn = true;
            client.Login(ApiServerFixture.Email, ApiServerFixture.Password, ApiServerFixture.TenancyName, ApiServerFixture.TenantId.ToString());
            Assert.True(ApiServerFixture.RunFramesUntil(() => signedIn));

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
            client.CreateAndAddToCosmos(Guid.NewGuid(), "ApplicationAreaRaw", Encoding.UTF8.GetBytes(raw), "rawdata", (_, res) => stored = res.IsSuccess);
            Assert.True(ApiServerFixture.RunFramesUntil(() => stored));

            var model = new ApaModel("Acme", 2025, new ApplicationPriorityPreferences("Acme", 2025));
            Assert.True(ApiServerFixture.RunFramesUntil(() => model.HasData && !model.IsLoading.Value));
            Assert.False(model.HasError.Value);

            bool? success = null;
            string pathOrMessage = null;
            using var dialog = new SaveDialog("CompanyInformation.xlsx");
            using (var template = ExcelTemplate.Blank(sheets: 3, rows: 10, columns: 12))
            {
                new ApplicationManager().ExportCompanyInfoToExcel(template, model, (ok, message) =>
                {
                    success = ok;
                    pathOrMessage = message;
                });
            }

            Assert.True(success, pathOrMessage);
            using var written = new XSSFWorkbook(dialog.Target);
            var sheet = written.GetSheetAt(2);
            string Text(int row, int column) => sheet.GetRow(row).GetCell(column).StringCellValue;
            Assert.Equal("Acme", Text(2, 4));
            Assert.Equal("APA-7", Text(5, 2));
            Assert.Equal("North Sea", Text(5, 3));
            Assert.Equal("PL123", Text(5, 4));
            Assert.Equal("Acme", Text(5, 5));
            Assert.Equal("60.46", Text(5, 7));
            Assert.Equal("X", Text(5, 10));
            Assert.Equal("", Text(5, 11));
            Assert.Equal("Beta", Text(6, 5));
            Assert.Equal("Partner", Text(6, 6));
            Assert.Equal("", Text(6, 10));
            Assert.Equal("X", Text(6, 11));
        }
    }
}
