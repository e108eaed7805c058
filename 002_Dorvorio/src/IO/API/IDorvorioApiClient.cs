/*
 * Declares the client contract for the Dorvorio cloud API as fire-and-forget methods: none returns
 * data except GetTenantLogoUrl, and results come back through callbacks or the events above. Most
 * members hand back BestHTTP's raw request and response through OnRequestFinishedDelegate, so each
 * caller reads the status and parses the body itself. The ownership and licensee members instead
 * deliver typed results, usually with a leading bool for success. Sign-in state is set through
 * Login, SetAuthToken and SetTenantId, and the profile members report through the events rather
 * than callbacks.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using Dorvorio.Models.API.Auth;
using Dorvorio.Shared.Models.Generic.Assets.Ownership;
using Dorvorio.Shared.Models.API.Content.SearchFilter;
using Dorvorio.Shared.Models.Generic.Countries;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.NOD.Applications;
using Dorvorio.Shared.Models.NOD.Prospect;
using Dorvorio.Shared.Models.Surfaces;
using GeoJSON.Net.Feature;

namespace Dorvorio.IO.API
{
    /// <summary>
    /// The client of the Dorvorio cloud API: sign-in, users, content and files, the document
    /// store (Cosmos) and its searches, permissions, and the calculation services. Every call
    /// is asynchronous; callbacks run on the frame loop.
    /// </summary>
    public interface IDorvorioApiClient
    {
        /// <summary>Raised when a login succeeded and the token is set.</summary>
        event Action OnLoginSuccess;

        /// <summary>Raised with the server's message when a login failed.</summary>
        event Action<string> OnLoginError;

        /// <summary>Raised when the signed-in user's profile arrived.</summary>
        event Action<CurrentUserInfo> OnGotUserInfo;

        /// <summary>Raised with the signed-in user's profile picture.</summary>
        event Action<byte[]> OnUserImageDownloaded;

        /// <summary>Raised with another user's id and profile picture.</summary>
        event Action<int, byte[]> OnGotFriendProfilePicture;

        // Sign-in and session
        void Login(string userNameOrEmail, string password, string tenantName, string tenantId);
        /// <summary>
        /// Answers only through the raw callback, so the caller must read the tenant id out of the
        /// response body.
        /// </summary>
        void GetUserTenantId(string email, OnRequestFinishedDelegate callback);
        /// <summary>
        /// Takes the tenant id as a string, like Login, while GetExternalAuthenticationProviders
        /// and GetTenantLogoUrl take an int, so callers convert between the two.
        /// </summary>
        void SetTenantId(string tenantId, string tenantName);
        void SetAuthToken(string token);
        /// <summary>
        /// Reports only a bool, with no token or error text, so a caller can branch on the outcome
        /// but cannot show why it failed.
        /// </summary>
        void RefreshAuth(Action<bool> onDone);
        void GetExternalAuthenticationProviders(int tenantId, Action<GetExternalAuthProvidersResponseModel.AuthProvider[]> onDone);
        /// <summary>
        /// Has no callback parameter, so the call itself gives its caller no result.
        /// </summary>
        void ExternalAuthenticate(string authProvider, string providerKey, string providerAccessCode, string identityServer, bool adAuthenticate);

        // Users
        void GetUserInfo();
        /// <summary>
        /// The user list comes back unparsed in the raw response.
        /// </summary>
        void GetUsers(OnRequestFinishedDelegate callback);
        /// <summary>
        /// Takes no callback; OnUserImageDownloaded is the member here that carries the signed-in
        /// user's picture.
        /// </summary>
        void GetUserProfileImage();
        /// <summary>
        /// Pairs with OnGotFriendProfilePicture, whose int user id lets a listener match each
        /// picture to its request when several are pending.
        /// </summary>
        void GetProfilePictureByUserId(int userId);
        /// <summary>
        /// The only method here that returns its value directly; its LogoTheme parameter is a type
        /// nested in DorvorioApiClient, so this interface depends on that class.
        /// </summary>
        string GetTenantLogoUrl(int tenantId, DorvorioApiClient.LogoTheme theme);
        /// <summary>
        /// The bool reports whether a logo URL was found and the string carries it.
        /// </summary>
        void GetCompanyLogoUrl(string companyName, Action<bool, string> onDone);

        // Content and files
        void CreateContent(Guid contentId, string contentType, OnRequestFinishedDelegate callback);
        void GetContent(Guid contentId, OnRequestFinishedDelegate callback);
        void DeleteContent(Guid contentId, OnRequestFinishedDelegate callback);
        void GetAllContentOfType(string contentType, OnRequestFinishedDelegate callback);
        void Upload(Guid contentId, string filePath, OnRequestFinishedDelegate callback);
        /// <summary>
        /// Overload for data already in memory; fileName names the stored file, since there is no
        /// path to take it from.
        /// </summary>
        void Upload(Guid contentId, byte[] data, string fileName, OnRequestFinishedDelegate callback);
        void GetDownloadUrl(Guid contentId, string fileName, OnRequestFinishedDelegate callback);
        /// <summary>
        /// Same as the overload above but lets the caller set how many minutes the link stays
        /// valid.
        /// </summary>
        void GetDownloadUrl(Guid contentId, string fileName, int expiryMinutes, OnRequestFinishedDelegate callback);
        void GetContentFromUrl(string url, OnRequestFinishedDelegate callback);
        /// <summary>
        /// Nine parameters in a row are strings, so an argument in the wrong position still
        /// compiles.
        /// </summary>
        void CreateAndUploadFileToContentMapping(Guid documentContentId, string referenceContentType, Guid referenceContentId, string referenceDataType,
            string referenceContentName, string fileName, string url, string tag, string source, OnRequestFinishedDelegate callback);
        void DeleteFileAndFileRef(Guid documentContentId, OnRequestFinishedDelegate callback);
        /// <summary>
        /// Takes several content ids to produce one download under a single fileName;
        /// GetGeoJsonDownloadUrl below takes the same arguments.
        /// </summary>
        void GetShapefileDownloadUrl(List<Guid> contentIds, string fileName, OnRequestFinishedDelegate callback);
        void GetGeoJsonDownloadUrl(List<Guid> contentIds, string fileName, OnRequestFinishedDelegate callback);

        // Document store
        void AddToCosmos(Guid contentId, string fileName, byte[] data, OnRequestFinishedDelegate callback);
        /// <summary>
        /// Puts data before fileName, the reverse of AddToCosmos above, and the extra contentType
        /// is needed to create the item first.
        /// </summary>
        void CreateAndAddToCosmos(Guid contentId, string contentType, byte[] data, string fileName, OnRequestFinishedDelegate callback);
        void DeleteCosmosItem(Guid contentId, string contentType, string fileName, OnRequestFinishedDelegate callback);
        void GetAllCosmosItemsOfType(string contentType, OnRequestFinishedDelegate callback);
        /// <summary>
        /// returnProperties names the properties to include for each item.
        /// </summary>
        void GetAllCosmosItemsOfDataType(DataType dataType, List<string> returnProperties, OnRequestFinishedDelegate callback);
        void GetListCosmosItems(List<Guid> contentIds, OnRequestFinishedDelegate callback);
        /// <summary>
        /// Hands the caller's requestId back in the callback so that responses to overlapping name
        /// searches can be told apart.
        /// </summary>
        void GetCosmosItemsFromName(string name, Guid requestId, Action<HTTPRequest, HTTPResponse, Guid> callback);
        void Search(SearchFilterDto filter, OnRequestFinishedDelegate callback);
        /// <summary>
        /// Filter and GenericFilter take the same query array and differ only in the endpoint the
        /// implementation calls.
        /// </summary>
        void Filter(QueryParameterDto[] query, OnRequestFinishedDelegate callback);
        void GenericFilter(QueryParameterDto[] query, OnRequestFinishedDelegate callback);
        void GetFilterDataForContent(Guid contentId, OnRequestFinishedDelegate callback);
        void GetInfoPanelDataForContent(Guid contentId, OnRequestFinishedDelegate callback);
        void GetRawDataForContent(string contentType, Guid contentId, OnRequestFinishedDelegate callback);
        /// <summary>
        /// List form of GetRawDataForContent; every id in the list shares the one contentType.
        /// </summary>
        void GetRawDataItemList(string contentType, List<Guid> contentIds, OnRequestFinishedDelegate callback);
        void GetDataChangelogForAsset(Guid contentId, OnRequestFinishedDelegate callback);

        // Permissions
        void GetAllPermissionsForContent(Guid contentId, OnRequestFinishedDelegate callback);
        /// <summary>
        /// Takes an array of ids where most members here take a List.
        /// </summary>
        void GetAllPermissionsForMultipleContent(Guid[] contentIds, OnRequestFinishedDelegate callback);
        /// <summary>
        /// The Create methods for users, units, roles and tenants share this shape: two flags, a
        /// long principal id and the content id.
        /// </summary>
        void UserContentPermissions_Create(bool canWrite, bool isAdmin, long userId, Guid contentId, OnRequestFinishedDelegate callback);
        /// <summary>
        /// Deletes by the permission's own id; the DeleteUserPermission variant below finds it by
        /// content and user instead.
        /// </summary>
        void UserContentPermissions_Delete(Guid permissionId, OnRequestFinishedDelegate callback);
        void UserContentPermissions_DeleteUserPermission(Guid contentId, long userId, OnRequestFinishedDelegate callback);
        void OrganizationalUnitContentPermission_Create(bool canWrite, bool isAdmin, long organizationUnitId, Guid contentId, OnRequestFinishedDelegate callback);
        void OrganizationalUnitContentPermission_DeleteOrganizationUnitPermission(Guid contentId, long organizationUnitId, OnRequestFinishedDelegate callback);
        void RoleContentPermission_Create(bool canWrite, bool isAdmin, long roleId, Guid contentId, OnRequestFinishedDelegate callback);
        void RoleContentPermission_DeleteRolePermission(Guid contentId, long roleId, OnRequestFinishedDelegate callback);
        void TenantContentPermissions_Create(bool canWrite, bool isAdmin, long tenantId, Guid contentId, OnRequestFinishedDelegate callback);
        void TenantContentPermissions_Delete(Guid permissionId, OnRequestFinishedDelegate callback);
        void TenantContentPermissions_DeleteTenantPermission(Guid contentId, long tenantId, OnRequestFinishedDelegate callback);
        /// <summary>
        /// Public permission has no canWrite or isAdmin flags; it is created and deleted by content
        /// id alone.
        /// </summary>
        void PublicContentPermissions_Create(Guid contentId, OnRequestFinishedDelegate callback);
        void PublicContentPermissions_Delete(Guid contentId, OnRequestFinishedDelegate callback);

        // Assets: application areas, prospects, surfaces
        void CreateOrUpdateApplicationArea(IApplicationArea area, string dataProvider, string tenant, string fileName, OnRequestFinishedDelegate callback);
        void CreateOrUpdateProspect(INpdProspect prospect, string folderName, string tenantName, Country country, string fileName, OnRequestFinishedDelegate callback);
        /// <summary>
        /// The geoxToken is passed on each call rather than taken from the client's own auth token.
        /// </summary>
        void TryFetchProspectDataFromGeox(string geoxToken, int geoxId, OnRequestFinishedDelegate callback);
        void CreateOrUpdateSurface(ISurface surface, OnRequestFinishedDelegate callback);
        /// <summary>
        /// The utmZone and datum arguments give the projection of the zipped raster.
        /// </summary>
        void SurfaceTiffPngFromGdalZip(byte[] rawZip, string fileName, int utmZone, string datum, OnRequestFinishedDelegate callback);
        void SurfaceHillShadeFromGdalZip(byte[] heightMap, ISurface surface, string datum, OnRequestFinishedDelegate callback);
        void SurfaceHeightMapHillShadeFromGdalZip(byte[] heightMap, ISurface surface, OnRequestFinishedDelegate callback);
        /// <summary>
        /// Raw contours are built from the surface alone, while the PNG variant below also needs
        /// the height map bytes.
        /// </summary>
        void ConvertSurfaceRawContoursZip(ISurface surface, int interval, string datum, OnRequestFinishedDelegate callback);
        void ConvertSurfacePngContoursZip(byte[] heightMap, ISurface surface, int interval, string datum, OnRequestFinishedDelegate callback);

        // Zone attributes and plotting
        void GetZoneCaseValuesForWells(List<Guid> wellContentIds, OnRequestFinishedDelegate callback);
        void GetAllPossibleZoneAttributeValues(OnRequestFinishedDelegate callback);
        void GetZoneAttributeDataForWells(List<Guid> wellContentIds, string zoneCase, List<string> attributeNames, OnRequestFinishedDelegate callback);
        void GetPossiblePlottableAttributes(OnRequestFinishedDelegate callback);
        void GetProspectPlottingValues(List<Guid> prospectContentIds, List<string> propertyNames, OnRequestFinishedDelegate callback);

        // Ownership and licensees
        void GetOwnerForAsset(ContentIdentifier asset, Action<ContentIdentifier> onDone);
        /// <summary>
        /// Unlike GetOwnerForAsset, which has no success flag, this reports success first and maps
        /// each requested asset to its owner.
        /// </summary>
        void GetOwnersForMultipleAssets(ContentIdentifier[] assets, Action<bool, Dictionary<ContentIdentifier, ContentIdentifier>> onDone);
        void GetOwnershipsForMultipleAssets(ContentIdentifier[] assets, Action<bool, Dictionary<ContentIdentifier, AssetOwnership[]>> onDone);
        /// <summary>
        /// Maps each owner to the array of assets it owns.
        /// </summary>
        void GetOwnedAssetsForMultipleAssets(ContentIdentifier[] owners, Action<bool, Dictionary<ContentIdentifier, ContentIdentifier[]>> onDone);
        /// <summary>
        /// The licensees arrive as a GeoJSON.Net FeatureCollection, after a success flag.
        /// </summary>
        void GetActiveNcsLicensees(Action<bool, FeatureCollection> onDone);

        // Per-user preference files
        void GetUnityPreferencesFile(string email, string fileName, OnRequestFinishedDelegate callback);
        /// <summary>
        /// Preference files are keyed by the user's email and a file name; the get and delete
        /// methods take the same pair.
        /// </summary>
        void UploadUnityPreferenceFile(string email, string fileName, byte[] data, OnRequestFinishedDelegate callback);
        void DeleteUnityPreferencesFile(string email, string fileName, OnRequestFinishedDelegate callback);
    }
}
