using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.Ownership;
using Dorvorio.Shared.Models.Generic.Assets.Ownership;
using Dorvorio.Shared.Models.Generic.DataSource;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Tests.Api;
using TMPro;
using UnityEngine;
using Xunit;

namespace Dorvorio.Tests.Ownership
{
    /// <summary>
    /// An asset's ownership in a set, created from the ownership editor's asset row (what a set column's Create
    /// button calls) and stored by the portfolio manager.
    /// </summary>
    public class AssetOwnershipTests : IClassFixture<ApiServerFixture>, IDisposable
    {
        private readonly Import.SignedInSession _session;

        public AssetOwnershipTests(ApiServerFixture server) => _session = new Import.SignedInSession(server);

        public void Dispose() => _session.Dispose();

        [Fact]
        public void AContractsOwnershipIsStoredWithItsDataType()
        {
            // The asset row as the editor fills it for a contract: its data type is the map object's, as text.
            var row = new GameObject("Asset", typeof(RectTransform)).AddComponent<AssetOwnershipContent>();
            row.AssetName = new GameObject("Name", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            row.AssetName.text = "Contract 7";
            (row.AssetId, row.AssetContentType, row.AssetDataType) = (Guid.NewGuid(), "OilGasContract", DataType.OilGasContract.ToString());
            var provider = new DataProvider(Guid.NewGuid(), ApiServerFixture.TenancyName, "", "", "");
            var id = Guid.NewGuid();

            row.CreateAssetOwnership(id, provider, new OwnershipSet("Ours", Guid.NewGuid(), provider), new List<GenericLicensee> { new GenericLicensee("Acme", 100) });

            Assert.True(ApiServerFixture.RunFramesUntil(() => _session.StoredItems(id).Any()), "stored");
            Assert.Equal("OilGasContract", (string)_session.StoredItems(id).Single()["ReferenceDataType"]);
        }
    }
}
