using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.PermissionHandling;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Models.Permissions;
using Dorvorio.Player;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Popups.Permissions;
using Dorvorio.Pres.Projects;
using Dorvorio.Tests.Api;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using SignedInSession = Dorvorio.Tests.Import.SignedInSession;
using Xunit;

namespace Dorvorio.Tests.Permissions
{
    /// <summary>
    /// Sharing a data source (row menu > Share): the owner's grants as the share popup reads them, shown at the share
    /// dropdown's positions, and the grants it saves for another user and the tenant; and a user added to a project.
    /// </summary>
    public class SharingTests : IClassFixture<ApiServerFixture>, IDisposable
    {
        private readonly SignedInSession _session;

        public SharingTests(ApiServerFixture server)
        {
            _session = new SignedInSession(server);
            // The permission manager keeps the API client of the session it was first made in (one per run of the
            // program); a test class before this one may have made it for another server.
            typeof(Singleton<PermissionManager>).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        }

        [Fact]
        public void SharingWithAUserAsEditAndTheTenantKeepsTheOwnerAdmin()
        {
            // The share dropdown's rows, whose positions the popup turns into share levels and back.
            var row = new GameObject("Row").AddComponent<UserPermissionPrefab>();
            var positions = (string[])typeof(UserPermissionPrefab).GetField("_permissionLevels", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(row);
            Object.DestroyImmediate(row.gameObject);
            var source = Singleton<DataManager>.Instance.CreateAndUploadNewDataSource(Guid.NewGuid(), "Shared", string.Empty, new List<SubLayerDto>());
            // The stand-in writes the content record before the owner's grant and the document after both.
            Assert.True(ApiServerFixture.RunFramesUntil(() => _session.StoredItems(source.ContentId).Any()));
            Assert.Equal("Admin", positions[(int)Load(source.ContentId).ShareLevel]);

            // What Save sends for a new user row set to "Edit" (write, no admin) and the tenant row at "View".
            var client = SessionManager.Instance.WebClient;
            var saved = 0;
            Assert.Equal(ShareLevel.Edit, (ShareLevel)Array.IndexOf(positions, "Edit"));
            client.UserContentPermissions_Create(true, false, 12, source.ContentId, (_, res) => saved += res.IsSuccess ? 1 : 0);
            client.TenantContentPermissions_Create(false, false, ApiServerFixture.TenantId, source.ContentId, (_, res) => saved += res.IsSuccess ? 1 : 0);
            Assert.True(ApiServerFixture.RunFramesUntil(() => saved == 2));

            var permissions = Load(source.ContentId);
            Assert.Equal(ShareLevel.Admin, permissions.ShareLevel);
            Assert.Contains(permissions.PermissionList, p => p.Type == ContentPermissionType.User && p.OwnerId == 12 && p.CanWrite && !p.IsAdmin);
            Assert.Contains(permissions.PermissionList, p => p.Type == ContentPermissionType.Tenant && !p.CanWrite);
        }

        [Fact]
        public void TheSharePopupListsTheGrantsAndRemovesAUserPickedInItsSearchList()
        {
            var source = Singleton<DataManager>.Instance.CreateAndUploadNewDataSource(Guid.NewGuid(), "Shared", string.Empty, new List<SubLayerDto>());
            Assert.True(ApiServerFixture.RunFramesUntil(() => _session.StoredItems(source.ContentId).Any()));
            var granted = false;
            SessionManager.Instance.WebClient.UserContentPermissions_Create(false, false, 12, source.ContentId, (_, res) => granted = res.IsSuccess);
            Assert.True(ApiServerFixture.RunFramesUntil(() => granted));

            // The share popup opened from a layer row: its first Init asks for the users, and the row hands over its
            // permission loader, already loaded, before the users have come.
            var loader = new PermissionLoader(source.ContentId, "Shared");
            loader.Refresh();
            Assert.True(ApiServerFixture.RunFramesUntil(() => loader.HasPermissionsLoaded));
            var builder = ProgramUi.Builder();
            var share = builder.AddToScene("Share", false, null, typeof(RectTransform), typeof(SharePermissionsInterface)).GetComponent<SharePermissionsInterface>();
            builder.ActivateScene();
            share.Init();
            share.SetPermissions(loader, "Shared", source.ContentId, Array.Empty<Guid>(), true);
            var loadingBar = (Component)PlayerStart.Get(share, "_loadingBar");
            Assert.True(ApiServerFixture.RunFramesUntil(() => !loadingBar.gameObject.activeSelf));

            // Ole's row in the search list: remove, then Save.
            var searchList = (Component)PlayerStart.Get(share, "_availableShareItemsLayout");
            UserPermissionPrefab oleRow = null;
            Assert.True(ApiServerFixture.RunFramesUntil(() => (oleRow = searchList.GetComponentsInChildren<UserPermissionPrefab>()
                .FirstOrDefault(r => r.GetComponentsInChildren<TMP_Text>(true).Any(t => t.text == ApiServerFixture.TwoTenantEmail))) != null));
            ((Button)PlayerStart.Get(oleRow, "_removeButton")).onClick.Invoke();
            var save = (Button)PlayerStart.Get(share, "_saveButton");
            Assert.True(save.interactable);
            save.onClick.Invoke();
            Assert.True(ApiServerFixture.RunFramesUntil(() => !loadingBar.gameObject.activeSelf));
            Assert.DoesNotContain(Load(source.ContentId).PermissionList, p => p.Type == ContentPermissionType.User && p.OwnerId == 12);
        }

        [Fact]
        public void ARowInitialisedForAUserPendingRemovalIsFaded()
        {
            // A share table row given the model of a grant marked for removal, as its layout hands it over.
            var builder = ProgramUi.Builder();
            var row = builder.AddToScene("Row", false, null, typeof(RectTransform), typeof(UserPermissionPrefab)).GetComponent<UserPermissionPrefab>();
            builder.ActivateScene();
            var model = new PermissionItemUiModel(new TenantPermissionInfo(ApiServerFixture.TenantId, "Acme"));
            model.AddedState.Value = AddedState.PendingRemoved;
            row.Init(model);
            Assert.False(((FadeableElement)PlayerStart.Get(row, "_fader")).IsVisible);
        }

        [Fact]
        public void AShareListWithASearchFieldButNoClearButtonShowsItsRows()
        {
            // The share popup's list with its search field, the optional clear button left empty.
            var builder = ProgramUi.Builder();
            var layout = builder.AddToScene("List", false, go => typeof(AbstractTableViewLayout<PermissionItemUiModel, UserPermissionPrefab>)
                .GetField("_clearSearchButton", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(go.GetComponent<PermissionLayout>(), null),
                typeof(RectTransform), typeof(PermissionLayout)).GetComponent<PermissionLayout>();
            builder.ActivateScene();
            layout.InitLayout(new[] { new PermissionItemUiModel(new TenantPermissionInfo(ApiServerFixture.TenantId, "Acme")) });
            var table = (Tacticsoft.TableView)PlayerStart.Get(layout, "_tableView");
            Assert.Equal(1, table.dataSource.GetNumberOfRowsForTableView(table));
        }

        [Fact]
        public void AUserAddedToAProjectStampsItAsChangedByTheSignedInUser()
        {
            var project = new Project(1, Guid.NewGuid(), "North Sea", string.Empty);
            project.AddUser(ApiServerFixture.TwoTenantEmail);
            Assert.Equal(ApiServerFixture.Email, project.AuditInfo.LastUpdatedBy);
        }

        /// <summary>The content's permissions through its permission loader, as the share popup gets them.</summary>
        private static IContentPermissions Load(Guid contentId)
        {
            var loader = new PermissionLoader(contentId, "Shared");
            loader.Refresh();
            Assert.True(ApiServerFixture.RunFramesUntil(() => loader.HasPermissionsLoaded));
            return loader.Permissions;
        }

        public void Dispose()
        {
            _session.Dispose();
        }
    }
}
