/*
 * Wraps the cloud API's HTTP routes for the client. Every call but GetContentFromUrl goes through
 * NewRequest, which builds the URL with BuildUri, adds the tenant and bearer headers from the
 * current session, and reports reachability before the caller's callback runs. SendJson, SendRaw
 * and the multipart uploads differ only in the body they attach. Most calls pass the raw BestHTTP
 * request and response to the caller. The sign-in, user and ownership calls read the JSON envelope
 * themselves and answer through events or typed callbacks. The session fields are plain state: the
 * sign-in methods set them, and every later request reads them.
 */
using Dorvorio.Core.ExceptionHandling;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BestHTTP;
using Dorvorio.Models.API.Auth;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.API.Content.SearchFilter;
using Dorvorio.Shared.Models.Generic.Assets.Ownership;
using Dorvorio.Shared.Models.Generic.Countries;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.NOD.Applications;
using Dorvorio.Shared.Models.NOD.Prospect;
using Dorvorio.Shared.Models.Surfaces;
using GeoJSON.Net.Feature;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dorvorio.IO.API
{
    /// <summary>
    /// The client of the Dorvorio cloud API. Each call sends one request through BestHTTP to
    /// the base URL the client was made with (routes in <see cref="Routes"/>), with the tenant
    /// header once a tenant is set and the bearer token once signed in; answers come back in the
    /// API's envelope (result, success, error).
    /// </summary>
    public class DorvorioApiClient : IDorvorioApiClient
    {
        /// <summary>The colour theme a logo is drawn for.</summary>
        public enum LogoTheme
        {
            /// <summary>
            /// The theme is sent lower-cased as the skin query value, so Light becomes "light".
            /// </summary>
            Light,
            Dark
        }

        /// <summary>
        /// The API's routes, relative to the base URL.
        /// </summary>
        public static class Routes
        {
            /// <summary>
            /// BuildUri joins each route to the base URL with one slash, so a leading slash here
            /// would produce a double slash.
            /// </summary>
            public const string Authenticate = "api/TokenAuth/Authenticate";
            public const string RefreshToken = "api/TokenAuth/RefreshToken";
            public const string ExternalProviders = "api/TokenAuth/GetExternalAuthenticationProviders";
            public const string ExternalAuthenticate = "api/TokenAuth/ExternalAuthenticate";
            public const string UserTenants = "api/services/app/Account/GetUserTenants";
            public const string CurrentUser = "api/services/app/Session/GetCurrentUserInfo";
            public const string Users = "api/services/app/User/GetUsers";
            public const string ProfilePicture = "api/services/app/Profile/GetProfilePicture";
            public const string ProfilePictureByUser = "api/services/app/Profile/GetProfilePictureByUser";
            public const string TenantLogo = "TenantCustomization/GetTenantLogo";
            public const string CompanyLogoUrl = "api/services/app/Company/GetLogoUrl";

            public const string ContentCreate = "api/services/app/Content/Create";
            public const string ContentGet = "api/services/app/Content/Get";
            public const string ContentDelete = "api/services/app/Content/Delete";
            public const string ContentOfType = "api/services/app/Content/GetAllOfType";
            public const string ContentUpload = "api/services/app/Content/Upload";
            public const string DownloadUrl = "api/services/app/Content/GetDownloadUrl";
            public const string DocumentReferenceCreate = "api/services/app/DocumentReference/Create";
            public const string DocumentReferenceDelete = "api/services/app/DocumentReference/Delete";
            public const string ExportShapefile = "api/services/app/Export/Shapefile";
            public const string ExportGeoJson = "api/services/app/Export/GeoJson";

            public const string CosmosAdd = "api/services/app/Cosmos/Add";
            public const string CosmosCreateAndAdd = "api/services/app/Cosmos/CreateAndAdd";
            public const string CosmosDelete = "api/services/app/Cosmos/Delete";
            public const string CosmosOfType = "api/services/app/Cosmos/GetAllOfType";
            public const string CosmosOfDataType = "api/services/app/Cosmos/GetAllOfDataType";
            public const string CosmosList = "api/services/app/Cosmos/GetList";
            public const string CosmosByName = "api/services/app/Cosmos/SearchByName";
            public const string CosmosSearch = "api/services/app/Cosmos/Search";
            public const string CosmosFilter = "api/services/app/Cosmos/Filter";
            public const string CosmosGenericFilter = "api/services/app/Cosmos/GenericFilter";
            public const string CosmosReferencing = "api/services/app/Cosmos/GetReferencing";
            public const string CosmosRawDataList = "api/services/app/Cosmos/GetRawDataList";
            public const string DataChangelog = "api/services/app/DataChangelog/GetForContent";

            public const string PermissionsForContent = "api/services/app/ContentPermission/GetAllForContent";
            public const string PermissionsForMultipleContent = "api/services/app/ContentPermission/GetAllForMultipleContent";
            public const string PermissionCreate = "api/services/app/ContentPermission/Create";
            public const string PermissionDelete = "api/services/app/ContentPermission/Delete";
            public const string PermissionDeleteForOwner = "api/services/app/ContentPermission/DeleteForOwner";

            public const string ApplicationAreaSave = "api/services/app/ApplicationArea/CreateOrUpdate";
            public const string ProspectSave = "api/services/app/Prospect/CreateOrUpdate";
            public const string GeoxProspect = "api/services/app/Geox/GetProspect";
            public const string SurfaceSave = "api/services/app/Surface/CreateOrUpdate";
            public const string SurfaceTiffPng = "api/services/app/Surface/TiffPngFromGdalZip";
            public const string SurfaceHillShade = "api/services/app/Surface/HillShadeFromGdalZip";
            public const string SurfaceHeightMapHillShade = "api/services/app/Surface/HeightMapHillShadeFromGdalZip";
            public const string SurfaceRawContours = "api/services/app/Surface/RawContoursZip";
            public const string SurfacePngContours = "api/services/app/Surface/PngContoursZip";

            public const string ZoneCaseValues = "api/services/app/ZoneAttribute/GetZoneCaseValuesForWells";
            public const string ZoneAttributeValues = "api/services/app/ZoneAttribute/GetAllPossibleValues";
            public const string ZoneAttributeData = "api/services/app/ZoneAttribute/GetDataForWells";
            public const string PlottableAttributes = "api/services/app/Plotting/GetPossibleAttributes";
            public const string ProspectPlottingValues = "api/services/app/Plotting/GetProspectValues";

            public const string OwnersForAssets = "api/services/app/Ownership/GetOwnersForAssets";
            public const string OwnershipsForAssets = "api/services/app/Ownership/GetOwnershipsForAssets";
            public const string OwnedAssets = "api/services/app/Ownership/GetOwnedAssets";
            public const string ActiveNcsLicensees = "api/services/app/Licensee/GetActiveNcs";

            public const string PreferencesGet = "api/services/app/Preferences/Get";
            public const string PreferencesUpload = "api/services/app/Preferences/Upload";
            public const string PreferencesDelete = "api/services/app/Preferences/Delete";
        }

        /// <summary>Permission kinds as the API numbers them.</summary>
        private enum PermissionType
        {
            /// <summary>
            /// These are sent as their integer values in permission bodies and queries, so the
            /// numbers must match the server's numbering and must not be reordered.
            /// </summary>
            User = 0,
            OrganizationUnit = 1,
            Role = 2,
            Tenant = 3,
            Public = 4
        }

        /// <summary>
        /// Kept without a trailing slash. BuildUri and the host check in GetContentFromUrl both add
        /// the "/" themselves.
        /// </summary>
        private readonly string _baseUrl;
        /// <summary>
        /// Empty until a successful sign-in, a refresh or SetAuthToken sets it; while it is empty,
        /// no Authorization header is sent.
        /// </summary>
        private string _token;
        /// <summary>
        /// Sent as the Abp.TenantId header on every request once it is non-empty.
        /// </summary>
        private string _tenantId;
        private string _tenantName;

        /// <summary>
        /// These events are raised from response callbacks. A sign-in always ends in exactly one of
        /// OnLoginSuccess or OnLoginError, while the user-info and picture events fire only on a
        /// usable answer.
        /// </summary>
        public event Action OnLoginSuccess;
        public event Action<string> OnLoginError;
        public event Action<CurrentUserInfo> OnGotUserInfo;
        public event Action<byte[]> OnUserImageDownloaded;
        public event Action<int, byte[]> OnGotFriendProfilePicture;

        public DorvorioApiClient(string baseUrl)
        {
            // A null base becomes empty and trailing slashes are removed, so "host/api//" becomes
            // "host/api".
            _baseUrl = (baseUrl ?? string.Empty).TrimEnd('/');
        }

        /// <summary>The text shown when asset ownerships could not be fetched.</summary>
        public static string GetOwnershipForAssetFailedMessage(bool plural)
        {
            // The flag only picks singular or plural wording; no request is made.
            return plural
                ? "Ownership could not be fetched for some of the assets."
                : "Ownership could not be fetched for the asset.";
        }

        /// <summary>The text shown when asset owners could not be fetched.</summary>
        public static string GetOwnerForAssetFailedMessage(bool plural)
        {
            return plural
                ? "The owner could not be fetched for some of the assets."
                : "The owner could not be fetched for the asset.";
        }

        #region Sign-in and session

        /// <summary>
        /// The tenant is stored before sending, so this authenticate request already carries the
        /// tenant header; OnAuthenticated handles the answer.
        /// </summary>
        public void Login(string userNameOrEmail, string password, string tenantName, string tenantId)
        {
            SetTenantId(tenantId, tenantName);
            var body = new { userNameOrEmailAddress = userNameOrEmail, password, tenancyName = tenantName, rememberClient = false };
            SendJson(Routes.Authenticate, HTTPMethods.Post, body, OnAuthenticated);
        }

        /// <summary>
        /// This uses whichever tenant is already set, and the answer goes through the same check in
        /// OnAuthenticated as Login.
        /// </summary>
        public void ExternalAuthenticate(string authProvider, string providerKey, string providerAccessCode, string identityServer, bool adAuthenticate)
        {
            var body = new { authProvider, providerKey, providerAccessCode, identityServer, adAuthenticate };
            SendJson(Routes.ExternalAuthenticate, HTTPMethods.Post, body, OnAuthenticated);
        }

        /// <summary>
        /// A sign-in counts only when the HTTP call succeeded, the envelope's success flag is true
        /// and result.accessToken is non-empty. On failure the previous token, if any, is left
        /// unchanged.
        /// </summary>
        private void OnAuthenticated(HTTPRequest req, HTTPResponse res)
        {
            var envelope = ReadEnvelope(res);
            var token = (envelope?["result"] as JObject)?["accessToken"]?.ToString();
            if (res != null && res.IsSuccess && envelope?["success"]?.Value<bool>() == true && !string.IsNullOrEmpty(token))
            {
                _token = token;
                OnLoginSuccess?.Invoke();
            }
            else
            {
                OnLoginError?.Invoke(ErrorMessage(req, res, envelope));
            }
        }

        public void GetUserTenantId(string email, OnRequestFinishedDelegate callback)
        {
            // The e-mail goes as a query value, with whatever session headers are set at that
            // moment; the raw answer is passed on.
            Send(Routes.UserTenants, HTTPMethods.Get, callback, ("email", email));
        }

        /// <summary>
        /// This only stores the values; the id then goes into the headers of each later request.
        /// </summary>
        public void SetTenantId(string tenantId, string tenantName)
        {
            _tenantId = tenantId;
            _tenantName = tenantName;
        }

        /// <summary>
        /// Replaces the token as given, without any check; an empty string stops the Authorization
        /// header from being sent.
        /// </summary>
        public void SetAuthToken(string token)
        {
            _token = token;
        }

        public void RefreshAuth(Action<bool> onDone)
        {
            // The refresh request itself carries the current token. Unlike OnAuthenticated, it
            // checks only the HTTP status and a non-empty token, not the envelope's success flag;
            // on failure the old token stays.
            Send(Routes.RefreshToken, HTTPMethods.Post, (req, res) =>
            {
                var token = (ReadEnvelope(res)?["result"] as JObject)?["accessToken"]?.ToString();
                var ok = res != null && res.IsSuccess && !string.IsNullOrEmpty(token);
                if (ok)
                {
                    _token = token;
                }

                onDone?.Invoke(ok);
            });
        }

        public void GetExternalAuthenticationProviders(int tenantId, Action<GetExternalAuthProvidersResponseModel.AuthProvider[]> onDone)
        {
            // The raw body is read into the response model instead of the shared envelope. A
            // failed call or a missing result yields an empty array, so onDone never receives
            // null.
            Send(Routes.ExternalProviders, HTTPMethods.Get, (req, res) =>
            {
                var providers = res != null && res.IsSuccess
                    ? JsonConvert.DeserializeObject<GetExternalAuthProvidersResponseModel>(res.DataAsText)?.result
                    : null;
                onDone?.Invoke(providers ?? Array.Empty<GetExternalAuthProvidersResponseModel.AuthProvider>());
            }, ("tenantId", tenantId));
        }

        #endregion

        #region Users

        public void GetUserInfo()
        {
            // OnGotUserInfo is raised only for a successful call whose result is an object; a
            // failure raises nothing.
            Send(Routes.CurrentUser, HTTPMethods.Get, (req, res) =>
            {
                var result = ReadEnvelope(res)?["result"];
                if (res != null && res.IsSuccess && result is JObject)
                {
                    OnGotUserInfo?.Invoke(result.ToObject<CurrentUserInfo>());
                }
            });
        }

        public void GetUsers(OnRequestFinishedDelegate callback)
        {
            // The raw response is handed on; this client does not read the user list itself.
            Send(Routes.Users, HTTPMethods.Get, callback);
        }

        public void GetUserProfileImage()
        {
            // The event fires only when a picture came back; an empty or failed answer is ignored
            // without notice.
            Send(Routes.ProfilePicture, HTTPMethods.Get, (req, res) =>
            {
                var image = ReadPicture(res);
                if (image != null)
                {
                    OnUserImageDownloaded?.Invoke(image);
                }
            });
        }

        public void GetProfilePictureByUserId(int userId)
        {
            // The user id is captured in the closure, so listeners can tell whose picture arrived
            // when several requests overlap.
            Send(Routes.ProfilePictureByUser, HTTPMethods.Get, (req, res) =>
            {
                var image = ReadPicture(res);
                if (image != null)
                {
                    OnGotFriendProfilePicture?.Invoke(userId, image);
                }
            }, ("userId", userId));
        }

        private static byte[] ReadPicture(HTTPResponse res)
        {
            // The picture arrives Base64-encoded in result.profilePicture. The method returns null
            // when that value is missing or empty, or when the call failed.
            var picture = res != null && res.IsSuccess ? (ReadEnvelope(res)?["result"] as JObject)?["profilePicture"]?.ToString() : null;
            return string.IsNullOrEmpty(picture) ? null : Convert.FromBase64String(picture);
        }

        public string GetTenantLogoUrl(int tenantId, LogoTheme theme)
        {
            // Only builds the URL and sends nothing, so the URL carries no session headers. Tenant
            // 7 with Dark gives the base followed by
            // "/TenantCustomization/GetTenantLogo?tenantId=7&skin=dark".
            return BuildUri(Routes.TenantLogo, ("tenantId", tenantId), ("skin", theme.ToString().ToLowerInvariant())).ToString();
        }

        public void GetCompanyLogoUrl(string companyName, Action<bool, string> onDone)
        {
            Send(Routes.CompanyLogoUrl, HTTPMethods.Get, (req, res) =>
            {
                var envelope = ReadEnvelope(res);
                // The URL counts only when result is a JSON string; otherwise onDone gets false
                // and a null URL.
                var url = envelope?["result"]?.Type == JTokenType.String ? envelope["result"].ToString() : null;
                onDone?.Invoke(res != null && res.IsSuccess && !string.IsNullOrEmpty(url), url);
            }, ("companyName", companyName));
        }

        #endregion

        #region Content and files

        public void CreateContent(Guid contentId, string contentType, OnRequestFinishedDelegate callback)
        {
            // The caller chooses the new content's id, which is sent as text inside the
            // CreateContentModel body.
            SendJson(Routes.ContentCreate, HTTPMethods.Post, new CreateContentModel(contentId.ToString(), contentType), callback);
        }

        public void GetContent(Guid contentId, OnRequestFinishedDelegate callback)
        {
            // Get and delete pass the id as the query value "id", which a Guid formats in its
            // hyphenated form.
            Send(Routes.ContentGet, HTTPMethods.Get, callback, ("id", contentId));
        }

        public void DeleteContent(Guid contentId, OnRequestFinishedDelegate callback)
        {
            Send(Routes.ContentDelete, HTTPMethods.Delete, callback, ("id", contentId));
        }

        public void GetAllContentOfType(string contentType, OnRequestFinishedDelegate callback)
        {
            Send(Routes.ContentOfType, HTTPMethods.Get, callback, ("contentType", contentType));
        }

        public void Upload(Guid contentId, string filePath, OnRequestFinishedDelegate callback)
        {
            // The whole file is read into memory, and only its name, not its directory, is sent.
            Upload(contentId, File.ReadAllBytes(filePath), Path.GetFileName(filePath), callback);
        }

        public void Upload(Guid contentId, byte[] data, string fileName, OnRequestFinishedDelegate callback)
        {
            // The id and the file name go in the query, and the bytes go as a multipart field
            // named "file".
            var req = NewRequest(Routes.ContentUpload, HTTPMethods.Post, callback, ("id", contentId), ("fileName", fileName));
            req.AddBinaryData("file", data, fileName);
            req.Send();
        }

        public void GetDownloadUrl(Guid contentId, string fileName, OnRequestFinishedDelegate callback)
        {
            Send(Routes.DownloadUrl, HTTPMethods.Get, callback, ("id", contentId), ("fileName", fileName));
        }

        public void GetDownloadUrl(Guid contentId, string fileName, int expiryMinutes, OnRequestFinishedDelegate callback)
        {
            // Same as the overload above, with expiryMinutes as an extra query value.
            Send(Routes.DownloadUrl, HTTPMethods.Get, callback, ("id", contentId), ("fileName", fileName), ("expiryMinutes", expiryMinutes));
        }

        public void GetContentFromUrl(string url, OnRequestFinishedDelegate callback)
        {
            // Built directly instead of through NewRequest, so this request never calls
            // NetworkHandler.ReportConnection and gets session headers only through the check
            // below.
            var req = new HTTPRequest(new Uri(url), HTTPMethods.Get, callback);
            // The token goes only to the API's own host, never to other servers a URL may name.
            if (url.StartsWith(_baseUrl + "/", StringComparison.OrdinalIgnoreCase))
            {
                AddSessionHeaders(req);
            }

            req.Send();
        }

        public void CreateAndUploadFileToContentMapping(Guid documentContentId, string referenceContentType, Guid referenceContentId, string referenceDataType,
            string referenceContentName, string fileName, string url, string tag, string source, OnRequestFinishedDelegate callback)
        {
            // The extension is taken from the file name, so "report.pdf" gives ".pdf"; both ids
            // travel as strings.
            var dto = new DocumentReferenceDto(referenceContentType, referenceContentId.ToString(), referenceDataType, referenceContentName,
                fileName, Path.GetExtension(fileName), url, tag, source, documentContentId.ToString());
            SendJson(Routes.DocumentReferenceCreate, HTTPMethods.Post, dto, callback);
        }

        public void DeleteFileAndFileRef(Guid documentContentId, OnRequestFinishedDelegate callback)
        {
            // Deletes by the document's own content id, the one passed as documentContentId when
            // the reference was created.
            Send(Routes.DocumentReferenceDelete, HTTPMethods.Delete, callback, ("id", documentContentId));
        }

        public void GetShapefileDownloadUrl(List<Guid> contentIds, string fileName, OnRequestFinishedDelegate callback)
        {
            // The anonymous object serializes with its property names as written, so the body is
            // an object with contentIds and fileName.
            SendJson(Routes.ExportShapefile, HTTPMethods.Post, new { contentIds, fileName }, callback);
        }

        public void GetGeoJsonDownloadUrl(List<Guid> contentIds, string fileName, OnRequestFinishedDelegate callback)
        {
            SendJson(Routes.ExportGeoJson, HTTPMethods.Post, new { contentIds, fileName }, callback);
        }

        #endregion

        #region Document store

        public void AddToCosmos(Guid contentId, string fileName, byte[] data, OnRequestFinishedDelegate callback)
        {
            // SendRaw posts the bytes unchanged under a JSON content type, so data must already be
            // JSON text.
            SendRaw(Routes.CosmosAdd, data, callback, ("contentId", contentId), ("fileName", fileName));
        }

        public void CreateAndAddToCosmos(Guid contentId, string contentType, byte[] data, string fileName, OnRequestFinishedDelegate callback)
        {
            // Like the add above, with the content type as an extra query value; the bytes again
            // go unchanged as a JSON body.
            SendRaw(Routes.CosmosCreateAndAdd, data, callback, ("contentId", contentId), ("contentType", contentType), ("fileName", fileName));
        }

        public void DeleteCosmosItem(Guid contentId, string contentType, string fileName, OnRequestFinishedDelegate callback)
        {
            Send(Routes.CosmosDelete, HTTPMethods.Delete, callback, ("contentId", contentId), ("contentType", contentType), ("fileName", fileName));
        }

        public void GetAllCosmosItemsOfType(string contentType, OnRequestFinishedDelegate callback)
        {
            // The type-based lookup sends the type as a query value, while the data-type lookup
            // below posts a JSON body with the enum name and the property names to return.
            Send(Routes.CosmosOfType, HTTPMethods.Get, callback, ("contentType", contentType));
        }

        public void GetAllCosmosItemsOfDataType(DataType dataType, List<string> returnProperties, OnRequestFinishedDelegate callback)
        {
            SendJson(Routes.CosmosOfDataType, HTTPMethods.Post, new { dataType = dataType.ToString(), returnProperties }, callback);
        }

        public void GetListCosmosItems(List<Guid> contentIds, OnRequestFinishedDelegate callback)
        {
            SendJson(Routes.CosmosList, HTTPMethods.Post, contentIds, callback);
        }

        public void GetCosmosItemsFromName(string name, Guid requestId, Action<HTTPRequest, HTTPResponse, Guid> callback)
        {
            // requestId is passed back unchanged, so the caller can match each reply to the search
            // that sent it.
            Send(Routes.CosmosByName, HTTPMethods.Get, (req, res) => callback?.Invoke(req, res, requestId), ("name", name));
        }

        public void Search(SearchFilterDto filter, OnRequestFinishedDelegate callback)
        {
            // Search posts the whole filter DTO, while the two filter calls post an array of query
            // parameters as the body.
            SendJson(Routes.CosmosSearch, HTTPMethods.Post, filter, callback);
        }

        public void Filter(QueryParameterDto[] query, OnRequestFinishedDelegate callback)
        {
            SendJson(Routes.CosmosFilter, HTTPMethods.Post, query, callback);
        }

        public void GenericFilter(QueryParameterDto[] query, OnRequestFinishedDelegate callback)
        {
            SendJson(Routes.CosmosGenericFilter, HTTPMethods.Post, query, callback);
        }

        public void GetFilterDataForContent(Guid contentId, OnRequestFinishedDelegate callback)
        {
            // The three lookups here share one route, and only the contentType query value
            // differs. The raw lookup appends "Raw" to the caller's type, so "X" asks for "XRaw".
            Send(Routes.CosmosReferencing, HTTPMethods.Get, callback, ("contentId", contentId), ("contentType", "FilterData"));
        }

        public void GetInfoPanelDataForContent(Guid contentId, OnRequestFinishedDelegate callback)
        {
            Send(Routes.CosmosReferencing, HTTPMethods.Get, callback, ("contentId", contentId), ("contentType", "InfoPanelData"));
        }

        public void GetRawDataForContent(string contentType, Guid contentId, OnRequestFinishedDelegate callback)
        {
            Send(Routes.CosmosReferencing, HTTPMethods.Get, callback, ("contentId", contentId), ("contentType", contentType + "Raw"));
        }

        public void GetRawDataItemList(string contentType, List<Guid> contentIds, OnRequestFinishedDelegate callback)
        {
            SendJson(Routes.CosmosRawDataList, HTTPMethods.Post, new { contentType, contentIds }, callback);
        }

        public void GetDataChangelogForAsset(Guid contentId, OnRequestFinishedDelegate callback)
        {
            // Returns the changelog for one asset, with its content id in the query.
            Send(Routes.DataChangelog, HTTPMethods.Get, callback, ("contentId", contentId));
        }

        #endregion

        #region Permissions

        public void GetAllPermissionsForContent(Guid contentId, OnRequestFinishedDelegate callback)
        {
            // One content id goes in the query; the multi-content variant below posts the ids as a
            // bare JSON array instead.
            Send(Routes.PermissionsForContent, HTTPMethods.Get, callback, ("contentId", contentId));
        }

        public void GetAllPermissionsForMultipleContent(Guid[] contentIds, OnRequestFinishedDelegate callback)
        {
            SendJson(Routes.PermissionsForMultipleContent, HTTPMethods.Post, contentIds, callback);
        }

        public void UserContentPermissions_Create(bool canWrite, bool isAdmin, long userId, Guid contentId, OnRequestFinishedDelegate callback)
        {
            // The permission wrappers differ only in their PermissionType. Creating posts a JSON
            // body, and deleting by owner sends the type, content id and owner id in the query.
            CreatePermission(PermissionType.User, canWrite, isAdmin, userId, contentId, callback);
        }

        public void UserContentPermissions_Delete(Guid permissionId, OnRequestFinishedDelegate callback)
        {
            // Deleting by permission id needs no type, so this sends the same request as
            // TenantContentPermissions_Delete.
            Send(Routes.PermissionDelete, HTTPMethods.Delete, callback, ("id", permissionId));
        }

        public void UserContentPermissions_DeleteUserPermission(Guid contentId, long userId, OnRequestFinishedDelegate callback)
        {
            DeletePermissionForOwner(PermissionType.User, contentId, userId, callback);
        }

        public void OrganizationalUnitContentPermission_Create(bool canWrite, bool isAdmin, long organizationUnitId, Guid contentId, OnRequestFinishedDelegate callback)
        {
            CreatePermission(PermissionType.OrganizationUnit, canWrite, isAdmin, organizationUnitId, contentId, callback);
        }

        public void OrganizationalUnitContentPermission_DeleteOrganizationUnitPermission(Guid contentId, long organizationUnitId, OnRequestFinishedDelegate callback)
        {
            DeletePermissionForOwner(PermissionType.OrganizationUnit, contentId, organizationUnitId, callback);
        }

        public void RoleContentPermission_Create(bool canWrite, bool isAdmin, long roleId, Guid contentId, OnRequestFinishedDelegate callback)
        {
            CreatePermission(PermissionType.Role, canWrite, isAdmin, roleId, contentId, callback);
        }

        public void RoleContentPermission_DeleteRolePermission(Guid contentId, long roleId, OnRequestFinishedDelegate callback)
        {
            DeletePermissionForOwner(PermissionType.Role, contentId, roleId, callback);
        }

        public void TenantContentPermissions_Create(bool canWrite, bool isAdmin, long tenantId, Guid contentId, OnRequestFinishedDelegate callback)
        {
            CreatePermission(PermissionType.Tenant, canWrite, isAdmin, tenantId, contentId, callback);
        }

        public void TenantContentPermissions_Delete(Guid permissionId, OnRequestFinishedDelegate callback)
        {
            Send(Routes.PermissionDelete, HTTPMethods.Delete, callback, ("id", permissionId));
        }

        public void TenantContentPermissions_DeleteTenantPermission(Guid contentId, long tenantId, OnRequestFinishedDelegate callback)
        {
            DeletePermissionForOwner(PermissionType.Tenant, contentId, tenantId, callback);
        }

        public void PublicContentPermissions_Create(Guid contentId, OnRequestFinishedDelegate callback)
        {
            // Public permissions have no owner, so owner id 0 is sent without write or admin
            // rights; the matching delete uses 0 as well.
            CreatePermission(PermissionType.Public, false, false, 0, contentId, callback);
        }

        public void PublicContentPermissions_Delete(Guid contentId, OnRequestFinishedDelegate callback)
        {
            DeletePermissionForOwner(PermissionType.Public, contentId, 0, callback);
        }

        private void CreatePermission(PermissionType type, bool canWrite, bool isAdmin, long ownerId, Guid contentId, OnRequestFinishedDelegate callback)
        {
            // The type is cast to its number, so Role is sent as 2.
            SendJson(Routes.PermissionCreate, HTTPMethods.Post, new { type = (int)type, canWrite, isAdmin, ownerId, contentId }, callback);
        }

        private void DeletePermissionForOwner(PermissionType type, Guid contentId, long ownerId, OnRequestFinishedDelegate callback)
        {
            Send(Routes.PermissionDeleteForOwner, HTTPMethods.Delete, callback, ("type", (int)type), ("contentId", contentId), ("ownerId", ownerId));
        }

        #endregion

        #region Application areas, prospects, surfaces

        public void CreateOrUpdateApplicationArea(IApplicationArea area, string dataProvider, string tenant, string fileName, OnRequestFinishedDelegate callback)
        {
            // JToken.FromObject serializes the area by its runtime type, so every property of the
            // concrete class is written, not only the interface's.
            SendJson(Routes.ApplicationAreaSave, HTTPMethods.Post, JToken.FromObject(area), callback,
                ("dataProvider", dataProvider), ("tenant", tenant), ("fileName", fileName));
        }

        public void CreateOrUpdateProspect(INpdProspect prospect, string folderName, string tenantName, Country country, string fileName, OnRequestFinishedDelegate callback)
        {
            // The country value is formatted by Convert.ToString in BuildUri, which writes an enum
            // as its member name.
            SendJson(Routes.ProspectSave, HTTPMethods.Post, JToken.FromObject(prospect), callback,
                ("folderName", folderName), ("tenantName", tenantName), ("country", country), ("fileName", fileName));
        }

        public void TryFetchProspectDataFromGeox(string geoxToken, int geoxId, OnRequestFinishedDelegate callback)
        {
            var req = NewRequest(Routes.GeoxProspect, HTTPMethods.Get, callback, ("geoxId", geoxId));
            // The extra token header is added next to the session headers that NewRequest already
            // set.
            req.SetHeader("Geox-Token", geoxToken);
            req.Send();
        }

        public void CreateOrUpdateSurface(ISurface surface, OnRequestFinishedDelegate callback)
        {
            // The content id travels in the query while the surface itself is the body.
            SendJson(Routes.SurfaceSave, HTTPMethods.Post, JToken.FromObject(surface), callback, ("contentId", surface.ContentId));
        }

        public void SurfaceTiffPngFromGdalZip(byte[] rawZip, string fileName, int utmZone, string datum, OnRequestFinishedDelegate callback)
        {
            // The zipped data is posted as the multipart field "file" under the caller's file
            // name.
            var req = NewRequest(Routes.SurfaceTiffPng, HTTPMethods.Post, callback, ("utmZone", utmZone), ("datum", datum));
            req.AddBinaryData("file", rawZip, fileName);
            req.Send();
        }

        public void SurfaceHillShadeFromGdalZip(byte[] heightMap, ISurface surface, string datum, OnRequestFinishedDelegate callback)
        {
            var req = NewRequest(Routes.SurfaceHillShade, HTTPMethods.Post, callback, ("contentId", surface.ContentId), ("datum", datum));
            req.AddBinaryData("file", heightMap, "heightmap.png");
            req.Send();
        }

        public void SurfaceHeightMapHillShadeFromGdalZip(byte[] heightMap, ISurface surface, OnRequestFinishedDelegate callback)
        {
            // Unlike the sibling calls, this one takes the datum from the surface's GeodeticDatum
            // instead of from a parameter.
            var req = NewRequest(Routes.SurfaceHeightMapHillShade, HTTPMethods.Post, callback, ("contentId", surface.ContentId), ("datum", surface.GeodeticDatum));
            req.AddBinaryData("file", heightMap, "heightmap.png");
            req.Send();
        }

        public void ConvertSurfaceRawContoursZip(ISurface surface, int interval, string datum, OnRequestFinishedDelegate callback)
        {
            // A POST that carries only query values and no body.
            Send(Routes.SurfaceRawContours, HTTPMethods.Post, callback, ("contentId", surface.ContentId), ("interval", interval), ("datum", datum));
        }

        public void ConvertSurfacePngContoursZip(byte[] heightMap, ISurface surface, int interval, string datum, OnRequestFinishedDelegate callback)
        {
            var req = NewRequest(Routes.SurfacePngContours, HTTPMethods.Post, callback, ("contentId", surface.ContentId), ("interval", interval), ("datum", datum));
            // The height map is always named "heightmap.png" in the multipart field, whatever the
            // caller's data is.
            req.AddBinaryData("file", heightMap, "heightmap.png");
            req.Send();
        }

        #endregion

        #region Zone attributes and plotting

        public void GetZoneCaseValuesForWells(List<Guid> wellContentIds, OnRequestFinishedDelegate callback)
        {
            SendJson(Routes.ZoneCaseValues, HTTPMethods.Post, wellContentIds, callback);
        }

        public void GetAllPossibleZoneAttributeValues(OnRequestFinishedDelegate callback)
        {
            // A parameterless GET; the answer is passed on raw, as in
            // GetPossiblePlottableAttributes.
            Send(Routes.ZoneAttributeValues, HTTPMethods.Get, callback);
        }

        public void GetZoneAttributeDataForWells(List<Guid> wellContentIds, string zoneCase, List<string> attributeNames, OnRequestFinishedDelegate callback)
        {
            // The well ids are sent under the name contentIds, and the other properties keep their
            // names as written.
            SendJson(Routes.ZoneAttributeData, HTTPMethods.Post, new { contentIds = wellContentIds, zoneCase, attributeNames }, callback);
        }

        public void GetPossiblePlottableAttributes(OnRequestFinishedDelegate callback)
        {
            Send(Routes.PlottableAttributes, HTTPMethods.Get, callback);
        }

        public void GetProspectPlottingValues(List<Guid> prospectContentIds, List<string> propertyNames, OnRequestFinishedDelegate callback)
        {
            // The prospect ids are sent under the name contentIds, as in the zone call above.
            SendJson(Routes.ProspectPlottingValues, HTTPMethods.Post, new { contentIds = prospectContentIds, propertyNames }, callback);
        }

        #endregion

        #region Ownership and licensees

        public void GetOwnerForAsset(ContentIdentifier asset, Action<ContentIdentifier> onDone)
        {
            // Makes a one-element call to the batch route. onDone gets null when the call failed
            // or when the answer has no owner for the asset. The lookup works because the map is
            // keyed by the very identifier passed in.
            GetOwnersForMultipleAssets(new[] { asset }, (success, owners) =>
                onDone?.Invoke(success && owners.TryGetValue(asset, out var owner) ? owner : null));
        }

        public void GetOwnersForMultipleAssets(ContentIdentifier[] assets, Action<bool, Dictionary<ContentIdentifier, ContentIdentifier>> onDone)
        {
            // Only the content ids are sent; TryReadById maps the answer back onto the identifiers
            // passed in.
            SendJson(Routes.OwnersForAssets, HTTPMethods.Post, assets.Select(a => a.ContentId).ToArray(), (req, res) =>
                onDone?.Invoke(TryReadById(res, assets, t => t.ToObject<ContentIdentifier>(), out var map), map));
        }

        public void GetOwnershipsForMultipleAssets(ContentIdentifier[] assets, Action<bool, Dictionary<ContentIdentifier, AssetOwnership[]>> onDone)
        {
            SendJson(Routes.OwnershipsForAssets, HTTPMethods.Post, assets.Select(a => a.ContentId).ToArray(), (req, res) =>
                onDone?.Invoke(TryReadById(res, assets, t => t.ToObject<AssetOwnership[]>(), out var map), map));
        }

        public void GetOwnedAssetsForMultipleAssets(ContentIdentifier[] owners, Action<bool, Dictionary<ContentIdentifier, ContentIdentifier[]>> onDone)
        {
            // Same batch pattern; each given identifier maps to the array of identifiers found
            // under its id in the answer.
            SendJson(Routes.OwnedAssets, HTTPMethods.Post, owners.Select(a => a.ContentId).ToArray(), (req, res) =>
                onDone?.Invoke(TryReadById(res, owners, t => t.ToObject<ContentIdentifier[]>(), out var map), map));
        }

        /// <summary>
        /// Reads a result keyed by content id into a map keyed by the asked identifiers; ids the
        /// server left out or answered with null are not in the map.
        /// </summary>
        private static bool TryReadById<T>(HTTPResponse res, ContentIdentifier[] keys, Func<JToken, T> read, out Dictionary<ContentIdentifier, T> map)
        {
            // The out map is cleared first, so every false return leaves it null.
            map = null;
            // A failed call, an unreadable body or a result that is not a JSON object returns
            // false.
            if (res == null || !res.IsSuccess || ReadEnvelope(res)?["result"] is not JObject result)
            {
                return false;
            }

            try
            {
                map = new Dictionary<ContentIdentifier, T>();
                foreach (var key in keys)
                {
                    // The key is the id in the Guid's default lower-case hyphenated form, and the
                    // JObject lookup is case-sensitive, so the server must use exactly that
                    // spelling. A repeated identifier simply overwrites its own entry.
                    var value = result[key.ContentId.ToString()];
                    if (value != null && value.Type != JTokenType.Null)
                    {
                        map[key] = read(value);
                    }
                }

                return true;
            }
            catch (JsonException)
            {
                // A conversion error discards the partial map, so callers never see half a result.
                map = null;
                return false;
            }
        }

        public void GetActiveNcsLicensees(Action<bool, FeatureCollection> onDone)
        {
            Send(Routes.ActiveNcsLicensees, HTTPMethods.Get, (req, res) =>
            {
                var result = ReadEnvelope(res)?["result"];
                var ok = res != null && res.IsSuccess && result is JObject;
                // The result object is written back to text and read as a GeoJSON
                // FeatureCollection; any result that is not an object reports false with null.
                onDone?.Invoke(ok, ok ? JsonConvert.DeserializeObject<FeatureCollection>(result.ToString()) : null);
            });
        }

        #endregion

        #region Preference files

        public void GetUnityPreferencesFile(string email, string fileName, OnRequestFinishedDelegate callback)
        {
            // Preference files are addressed by e-mail and file name, both sent as query values in
            // each of these calls.
            Send(Routes.PreferencesGet, HTTPMethods.Get, callback, ("email", email), ("fileName", fileName));
        }

        public void UploadUnityPreferenceFile(string email, string fileName, byte[] data, OnRequestFinishedDelegate callback)
        {
            // The upload sends the bytes unchanged under a JSON content type, like the
            // document-store adds.
            SendRaw(Routes.PreferencesUpload, data, callback, ("email", email), ("fileName", fileName));
        }

        public void DeleteUnityPreferencesFile(string email, string fileName, OnRequestFinishedDelegate callback)
        {
            Send(Routes.PreferencesDelete, HTTPMethods.Delete, callback, ("email", email), ("fileName", fileName));
        }

        #endregion

        #region Sending

        private Uri BuildUri(string route, params (string Name, object Value)[] query)
        {
            // Null values are skipped, names and values are escaped, and the invariant culture
            // keeps 1.5 as "1.5". For route R, the pairs ("id", null) and ("n", "a b") give
            // base/R?n=a%20b.
            var builder = new StringBuilder(_baseUrl).Append('/').Append(route);
            var first = true;
            foreach (var (name, value) in query)
            {
                if (value == null)
                {
                    continue;
                }

                builder.Append(first ? '?' : '&').Append(Uri.EscapeDataString(name)).Append('=')
                    .Append(Uri.EscapeDataString(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)));
                // The first kept pair starts with "?" and the rest with "&", so a skipped null at
                // the front leaves no stray "&".
                first = false;
            }

            return new Uri(builder.ToString());
        }

        private void AddSessionHeaders(HTTPRequest req)
        {
            // An empty value sends no header at all, so calls made before sign-in go out without
            // tenant or token.
            if (!string.IsNullOrEmpty(_tenantId))
            {
                req.SetHeader("Abp.TenantId", _tenantId);
            }

            if (!string.IsNullOrEmpty(_token))
            {
                req.SetHeader("Authorization", "Bearer " + _token);
            }
        }

        /// <summary>
        /// Every request except GetContentFromUrl is built here, so all of them get the session
        /// headers and the reachability report.
        /// </summary>
        private HTTPRequest NewRequest(string route, HTTPMethods method, OnRequestFinishedDelegate callback, params (string Name, object Value)[] query)
        {
            // A request without a response did not reach the server; NetworkHandler tells the UI when that changes.
            var req = new HTTPRequest(BuildUri(route, query), method, (r, res) =>
            {
                NetworkHandler.ReportConnection(res != null);
                callback?.Invoke(r, res);
            });
            // The headers are read when the request is built, so a token set later never reaches a
            // request that already exists.
            AddSessionHeaders(req);
            return req;
        }

        private void Send(string route, HTTPMethods method, OnRequestFinishedDelegate callback, params (string Name, object Value)[] query)
        {
            NewRequest(route, method, callback, query).Send();
        }

        private void SendJson(string route, HTTPMethods method, object body, OnRequestFinishedDelegate callback, params (string Name, object Value)[] query)
        {
            var req = NewRequest(route, method, callback, query);
            // The body is serialized with Newtonsoft's default settings; a null body is sent as
            // the text null.
            req.SetHeader("Content-Type", "application/json");
            req.RawData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
            req.Send();
        }

        private void SendRaw(string route, byte[] data, OnRequestFinishedDelegate callback, params (string Name, object Value)[] query)
        {
            // Always a POST; the bytes are sent as they are, labelled as JSON.
            var req = NewRequest(route, HTTPMethods.Post, callback, query);
            req.SetHeader("Content-Type", "application/json");
            req.RawData = data;
            req.Send();
        }

        private static JObject ReadEnvelope(HTTPResponse res)
        {
            // Returns null for no response, an empty body, text that is not JSON, or JSON that is
            // not an object, such as an array.
            if (res == null || res.Data.Length == 0)
            {
                return null;
            }

            try
            {
                return JToken.Parse(res.DataAsText) as JObject;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static string ErrorMessage(HTTPRequest req, HTTPResponse res, JObject envelope)
        {
            if (res == null)
            {
                // With no response, the request never got an answer, so the request's state and
                // exception message are the only explanation available.
                return $"The server could not be reached ({req.State}): {req.Exception?.Message}";
            }

            var error = envelope?["error"] as JObject;
            var message = error?["message"]?.ToString();
            var details = error?["details"]?.ToString();
            // The envelope's error message is preferred and is joined to its details by a space
            // when details exist; otherwise the HTTP status text is used. Message "A", details "B"
            // and status 400 give "A B, HTTP 400".
            var text = string.IsNullOrEmpty(message) ? res.Message : string.IsNullOrEmpty(details) ? message : message + " " + details;
            // Ends in the status code, which the login panel reads (401: wrong e-mail or password).
            return $"{text}, HTTP {res.StatusCode}";
        }

        #endregion
    }
}
