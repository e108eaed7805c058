/*
 * Manages portfolio content through SessionManager.Instance.WebClient. Lookups build a
 * SearchFilterDto, call Search, deserialize the JSON reply and pass the converted objects, or a
 * failure flag, to the caller's callback. Uploads serialize a DTO to UTF-8 JSON stored under the
 * item's ContentId. Deletes remove the stored metadata item before the content record, and set
 * deletes start their members' deletions first. The Excel export gathers active profiles with data
 * into ScenarioSheetModel entries and settles one year range. It then writes an Information sheet,
 * a Summary sheet and one sheet per profile to the path returned by
 * PlatformSpecificCodeSwitcher.ExportExcelFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BestHTTP;
using Dorvorio.Core.AuditInfo;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.ExceptionHandling;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Portfolio;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.IO.ProductionProfiles;
using Dorvorio.Models.API.Content;
using Dorvorio.Models.API.Filter;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.Hierarchy;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.Ownership;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.API.Content.Ownership;
using Dorvorio.Shared.Models.API.Content.Production;
using Dorvorio.Shared.Models.API.Content.SearchFilter;
using Dorvorio.Shared.Models.Generic.Assets;
using Dorvorio.Shared.Models.Generic.Assets.Ownership;
using Dorvorio.Shared.Models.Internal;
using Dorvorio.Shared.Models.ProductionProfiles;
using Newtonsoft.Json;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using UnityEngine;

namespace Dorvorio.Core.Managers.ContentManagers
{
    /// <summary>
    /// Each request carries its working data in the closures passed to the web client, so
    /// concurrent calls do not share intermediate state; LoadedScenarios is the one result kept on
    /// the instance.
    /// </summary>
    public class PortfolioManager : IPortfolioManager
    {
        /// <summary>
        /// Raised after a newly saved scenario's metadata upload succeeds. It is also raised after
        /// a scenario delete's content-removal response returns, whether that step succeeded or
        /// not. In both cases it fires after the caller's own callback.
        /// </summary>
        public Action OnScenariosDeletedOrCreated;
        /// <summary>
        /// Excel reader built once in the constructor; LoadProductionProfileFromPath is its one
        /// user here.
        /// </summary>
        private readonly Dorvorio.IO.ProductionProfiles.IProductionProfileExcelIo _ioProdProfile;
        public const string GetAvailableProfileSetsFailedMessage = "Failed loading profile sets";
        public const string GetAvailableOwnershipSetsFailedMessage = "Failed loading ownership sets";
        /// <summary>
        /// Invoked with true when one of these begins: a profile lookup by map object, a move, a
        /// profile or profile-set upload, or a profile or profile-set delete. Invoked with false
        /// just before a successful map-object lookup hands back its profiles.
        /// </summary>
        public Action<bool> OnProfileAndSetLoading { get; set; }
        /// <summary>
        /// Filled by GetScenarios on a successful search. It is null until then, and a failed
        /// search leaves the previous array in place.
        /// </summary>
        public Scenario[] LoadedScenarios { get; private set; }
        public BoolWatchable IsLoadingProfilesSets { get; } = new BoolWatchable();

        public PortfolioManager()
        {
            _ioProdProfile = new ProductionProfileExcelIoFlexReader();
        }

        #region Excel IO

        /// <summary>
        /// Task.Run moves the file read onto a thread-pool thread so the caller's thread is not
        /// held. An exception thrown by ImportFromPath surfaces when the returned task is awaited.
        /// </summary>
        public async Task<(List<IProductionProfile>, List<ImportError>)>
            LoadProductionProfileFromPath(string filePath) =>
            await Task.Run(() => _ioProdProfile.ImportFromPath(filePath));

        #endregion

        #region Production Profiles

        public IMetaDataSet CreateNewProfileSet(string setName, string description)
        {
            // Builds the set locally with a fresh Guid plus the current data provider and audit
            // info. Nothing is stored remotely until UploadProfileSet is called with it.
            return new ProfileSet(setName, description, Guid.NewGuid(), DataProviderUtils.GetCurrent(),
                AuditInfoUtils.GetCurrent());
        }

        /// <summary>
        /// The name is changed on the object before uploading, so a failed upload leaves the new
        /// name in memory. The upload's own message is replaced by fixed text. profileSet must be a
        /// ProfileSet for the casts in the callback to succeed.
        /// </summary>
        public void RenameProfileSetAndUpload(IMetaDataSet profileSet, string newName, Action<ProfileSet, bool, string> onFinished)
        {
            profileSet.UpdateName(newName);
            UploadProfileSet(profileSet, (contentId, success, message) =>
            {
                if (success)
                    onFinished?.Invoke((ProfileSet) profileSet, true, "Profile set renamed and uploaded successfully.");
                else
                    onFinished?.Invoke((ProfileSet) profileSet, false, "Rename failed.");
            });
        }

        public void GetProfileSetNameFromId(Guid id, Action<string, bool> onFinished)
        {
            // Filters on the profile-set content type and this ContentId; if several sets come
            // back, the first one's name is reported.
            SearchFilterDto searchFilterDto = new SearchFilterDto(new QueryParameterDto("AND", "ContentType", "=", ContentTypeConstants.ProductionProfileSet),
                new QueryParameterDto("AND", "ContentId", "=", id));
            SessionManager.Instance.WebClient.Search(searchFilterDto, (_, res) =>
            {
                // A found set gives its name and true. An empty result, a parse exception or a
                // failed request gives "Missing" and false. A reply that deserializes to null
                // gives null and false.
                if (res.IsNonNullAndSuccess())
                {
                    try
                    {
                        var result = JsonConvert.DeserializeObject<GetProductionProfileSetModel>(res.DataAsText);

                        if (result != null)
                        {
                            var profileSets = new ProfileSet[result.result.Length];
                            for (var i = 0; i < result.result.Length; i++)
                            {
                                var profileSet = result.result[i].ToNiceObject();
                                profileSets[i] = profileSet;
                            }

                            if (profileSets.Length > 0)
                            {
                                onFinished?.Invoke(profileSets[0].Name, true);
                            }
                            else
                            {
                                Debug.LogError("Got no matching profile sets");
                                onFinished?.Invoke("Missing", false);
                            }
                        }
                        else
                        {
                            Debug.LogError(
                                "GetProfileSetNameFromId failed. " +
                                res.FormatMessage());
                            onFinished?.Invoke(null, false);
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("GetProfileSetNameFromId failed parsing. " +
                                           e);
                        onFinished?.Invoke("Missing", false);
                    }
                }
                else
                {
                    Debug.LogError("GetProfileSetNameFromId failed. " +
                                       res.FormatMessage());
                    onFinished?.Invoke("Missing", false);
                }
            });
        }
        
        public void CheckIfProfileSetExists(string newName, Action<bool> onFinished)
        {
            // A failed set lookup reports false, the same as no match, so a false result does not
            // prove the name is free.
            GetAvailableProfileSets((sets, success) =>
            {
                if (success)
                {
                    // string.Equals is ordinal and case-sensitive, so "Base" and "base" count as
                    // different names.
                    var exists = sets.Any(x => x.Name.Equals(newName));
                    onFinished?.Invoke(exists);
                }
                else
                {
                    onFinished?.Invoke(false);
                }
            });
        }

        public void GetProductionProfilesForMapObject(MapObject mapObject, Action<ProductionProfile[], bool> onFinished)
        {
            // Uses the map object's ContentId, which the search below compares against each
            // profile's ReferenceContentId.
            GetProductionProfilesFromMapObjectWithContentId(mapObject.ContentId, onFinished);
        }

        private void GetProductionProfilesFromMapObjectWithContentId(Guid contentId, Action<ProductionProfile[], bool> onFinished)
        {
            // Raises the loading hook before the request; within this method it is lowered again
            // only on the success path below.
            OnProfileAndSetLoading?.Invoke(true);
            var searchFilterDto = new SearchFilterDto(
                new QueryParameterDto("and", "ContentType", "=", ContentTypeConstants.ProductionProfile),
                new QueryParameterDto("and", "ReferenceContentId", "=", contentId)
            );
            SessionManager.Instance.WebClient.Search(searchFilterDto, (_, res) =>
            {
                if (res.IsNonNullAndSuccess())
                {
                    try
                    {
                        var result = JsonConvert.DeserializeObject<GetProductionProfilesModel>(res.DataAsText);

                        if (result != null)
                        {
                            // Each DTO is converted with ToNiceObject into the matching array
                            // slot, so the order follows the server's result order.
                            var profiles = result.result;
                            var profileList = new ProductionProfile[profiles.Length];
                            for (var i = 0; i < profiles.Length; i++)
                            {
                                var profile = profiles[i].ToNiceObject();
                                profileList[i] = profile;
                            }

                            // The hook is cleared before the caller's callback, so a handler
                            // reacting to the results sees loading finished.
                            OnProfileAndSetLoading?.Invoke(false);
                            onFinished?.Invoke(profileList, true);
                        }
                        else
                        {
                            Debug.LogError("GetProductionProfilesForMapObject failed (" + contentId +
                                               "). " +
                                               res.FormatMessage());
                            onFinished?.Invoke(null, false);
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(
                            "GetProductionProfilesForMapObject failed parsing (" + contentId +
                            "). " + e);
                        onFinished?.Invoke(null, false);
                    }
                }
                else
                {
                    Debug.LogError("GetProductionProfilesForMapObject failed (" + contentId +
                                       "). " +
                                       res.FormatMessage());
                    onFinished?.Invoke(null, false);
                }
            });
        }

        public void GetProductionProfilesInProfileSet(IMetaDataSet profileSet,
            Action<ProductionProfile[], bool> onFinished)
        {
            // Selects profiles whose ParentSet equals the set's ContentId, that is, every member
            // of one profile set regardless of asset.
            var searchFilterDto = new SearchFilterDto(
                new QueryParameterDto("and", "ContentType", "=",
                    ContentTypeConstants.ProductionProfile),
                new QueryParameterDto("and", "ParentSet", "=", profileSet.ContentId)
            );
            SessionManager.Instance.WebClient.Search(searchFilterDto, (_, res) =>
            {
                if (res.IsNonNullAndSuccess())
                {
                    try
                    {
                        var result =
                            JsonConvert.DeserializeObject<GetProductionProfilesModel>(
                                res.DataAsText);

                        if (result != null)
                        {
                            var profiles = result.result;
                            var profileList = new ProductionProfile[profiles.Length];
                            for (var i = 0; i < profiles.Length; i++)
                            {
                                var profile = profiles[i].ToNiceObject();
                                profileList[i] = profile;
                            }

                            onFinished?.Invoke(profileList, true);
                        }
                        else
                        {
                            Debug.LogError(
                                "GetProductionProfilesInProfileSet failed. " +
                                res.FormatMessage());
                            onFinished?.Invoke(null, false);
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(
                            "GetProductionProfilesInProfileSet failed parsing. " + e);
                        onFinished?.Invoke(null, false);
                    }
                }
                else
                {
                    Debug.LogError("GetProductionProfilesInProfileSet failed. " +
                                       res.FormatMessage());
                    onFinished?.Invoke(null, false);
                }
            });
        }

        public void GetAvailableProfileSets(Action<ProfileSet[], bool> onFinished)
        {
            // A single content-type condition, so every profile set the search returns is
            // converted and passed on.
            var searchFilterDto = new SearchFilterDto(
                new QueryParameterDto("and", "ContentType", "=",
                    ContentTypeConstants.ProductionProfileSet)
            );
            SessionManager.Instance.WebClient.Search(searchFilterDto, (_, res) =>
            {
                if (res.IsNonNullAndSuccess())
                {
                    try
                    {
                        var result =
                            JsonConvert.DeserializeObject<GetProductionProfileSetModel>(
                                res.DataAsText);

                        if (result != null)
                        {
                            var profileSets = result.result;
                            var profileSetList = new ProfileSet[profileSets.Length];
                            for (var i = 0; i < profileSets.Length; i++)
                            {
                                var profileSet = profileSets[i].ToNiceObject();
                                profileSetList[i] = profileSet;
                            }

                            onFinished?.Invoke(profileSetList, true);
                        }
                        else
                        {
                            Debug.LogError("GetAvailableProfileSets failed. " + res.FormatMessage());
                            onFinished?.Invoke(null, false);
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(
                            "GetAvailableProfileSets failed parsing. " + e);
                        onFinished?.Invoke(null, false);
                    }
                }
                else
                {
                    Debug.LogError("GetAvailableProfileSets failed. " + res.FormatMessage());
                    onFinished?.Invoke(null, false);
                }
            });
        }

        public void CheckForExistingProductionProfiles(ProductionProfile newProfile, MapObject mapObject,
            Action<bool> onFinished)
        {
            // All four conditions are joined with and. A profile counts as existing only if it has
            // the same asset reference, the same name and the same parent set as newProfile.
            var searchFilterDto = new SearchFilterDto(
                new QueryParameterDto("and", "ContentType", "=", ContentTypeConstants.ProductionProfile),
                new QueryParameterDto("and", "ReferenceContentId", "=", mapObject.ContentId),
                new QueryParameterDto("and", "Name", "=", newProfile.Name),
                new QueryParameterDto("and", "ParentSet", "=", newProfile.ProfileSet)
            );
            SessionManager.Instance.WebClient.Search(searchFilterDto, (_, res) =>
            {
                if (res.IsNonNullAndSuccess())
                {
                    try
                    {
                        var result =
                            JsonConvert.DeserializeObject<GetProductionProfilesModel>(res.DataAsText);

                        if (result != null)
                        {
                            var profiles = result.result;
                            // One or more matches yield true. Parse errors and failed requests
                            // yield false, just like an empty result.
                            onFinished?.Invoke(profiles.Length > 0);
                        }
                        else
                        {
                            Debug.LogError("CheckForExistingData failed. " + res.FormatMessage());
                            onFinished?.Invoke(false);
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("CheckForExistingData failed parsing. " + e);
                        onFinished?.Invoke(false);
                    }
                }
                else
                {
                    Debug.LogError("CheckForExistingData failed. " + res.FormatMessage());
                    onFinished?.Invoke(false);
                }
            });
        }

        /// <summary>
        /// Fetches every profile in the set and compares in memory: a profile matches when both its
        /// Name and ReferenceContentId equal the given profile's. For example, a profile named
        /// "P50" on another asset in the same set does not count.
        /// </summary>
        public void ProfileExistInProfileSet(ProductionProfile profile, ProfileSet set, Action<bool> exists)
        {
            GetProductionProfilesInProfileSet(set,
                (productionProfiles, success) =>
                {
                    if (success)
                    {
                        exists?.Invoke(productionProfiles.Any(x =>
                            x.Name.Equals(profile.Name) && x.ReferenceContentId.Equals(profile.ReferenceContentId)));
                    }
                    else
                    {
                        exists?.Invoke(false);
                    }
                });
        }

        /// <summary>
        /// Like ProfileExistInProfileSet but compares the name alone, so "P50" on any asset in the
        /// set counts as a match; a failed lookup reports false.
        /// </summary>
        public void ProfileNameExistInProfileSet(string profileName, ProfileSet set, Action<bool> exists)
        {
            GetProductionProfilesInProfileSet(set,
                (productionProfiles, success) =>
                {
                    if (success)
                    {
                        exists?.Invoke(productionProfiles.Any(x =>
                            x.Name.Equals(profileName)));
                    }
                    else
                    {
                        exists?.Invoke(false);
                    }
                });
        }

        public void MoveProfileToNewSetAndUpload(IProductionProfile profileToMove, IMetaDataSet newSet,
            Action<ProductionProfile, bool> onFinished)
        {
            OnProfileAndSetLoading?.Invoke(true);
            // The profile is reassigned in memory before the upload, so a failed upload still
            // leaves it pointing at newSet locally.
            profileToMove.AssignProfileSet(newSet);
            UploadProductionProfile(profileToMove, (contentId, success, message) =>
            {
                if (success)
                {
                    // After a successful upload, PermissionManager.TransferPermissions is called
                    // with the new set's id and the profile's id; it is not called when the upload
                    // fails.
                    Singleton<PermissionManager>.Instance.TransferPermissions(newSet.ContentId, profileToMove.ContentId);
                    // The as-cast hands back null when profileToMove is not a ProductionProfile.
                    onFinished?.Invoke(profileToMove as ProductionProfile, true);
                }
                else
                    onFinished?.Invoke(profileToMove as ProductionProfile, false);
            });
        }

        /// <summary>
        /// The new name is applied in memory first and kept even if the upload fails; only the
        /// failure text carries the server message.
        /// </summary>
        public void RenameProductionProfileAndUpload(IProductionProfile profile, string newName, Action<IProductionProfile, bool, string> onFinished)
        {
            profile.UpdateName(newName);
            UploadProductionProfile(profile, (contentId, success, message) =>
            {
                if (success) onFinished?.Invoke(profile, true, "Profile renamed and uploaded successfully.");
                else onFinished?.Invoke(profile, false, "Rename failed: " + message);
            });
        }

        public void UploadProductionProfile(IProductionProfile profile, Action<Guid, bool, string> onFinished)
        {
            OnProfileAndSetLoading?.Invoke(true);
            // The upload reuses the profile's existing ContentId, so uploading the same profile
            // again targets the same id. The callback gets that id on success and Guid.Empty on
            // failure.
            var newVersion = profile.ContentId;
            // The DTO is serialized with Json.NET and sent as UTF-8 bytes under the metadata file
            // name for the production-profile content type.
            var json = JsonConvert.SerializeObject(new ProductionProfileDto(profile));
            var jsonAsBytes = Encoding.UTF8.GetBytes(json);
            SessionManager.Instance.WebClient.CreateAndAddToCosmos(newVersion,
                ContentTypeConstants.ProductionProfile,
                jsonAsBytes, FileNameConstants.MetaDataFileName,
                (_, res) =>
                {
                    if (res.IsSuccess)
                    {
                        onFinished?.Invoke(newVersion, true, res.Message);
                    }
                    else
                    {
                        onFinished?.Invoke(Guid.Empty, false, res.Message);
                    }
                });
        }

        public void UploadProfileSet(IMetaDataSet profileSet, Action<Guid, bool, string> onFinished)
        {
            OnProfileAndSetLoading?.Invoke(true);
            // Same pattern as UploadProductionProfile. The set's own ContentId is the target and
            // is returned on success; Guid.Empty is returned on failure.
            var newVersion = profileSet.ContentId;
            var json = JsonConvert.SerializeObject(new ProfileSetDto(profileSet));
            var jsonAsBytes = Encoding.UTF8.GetBytes(json);
            SessionManager.Instance.WebClient.CreateAndAddToCosmos(newVersion,
                ContentTypeConstants.ProductionProfileSet,
                jsonAsBytes, FileNameConstants.MetaDataFileName,
                (_, res) =>
                {
                    if (res.IsSuccess)
                    {
                        onFinished?.Invoke(newVersion, true, res.Message);
                    }
                    else
                    {
                        onFinished?.Invoke(Guid.Empty, false, res.Message);
                    }
                });
        }

        public void DeleteProductionProfile(IProductionProfile profile, Action<bool, string> onFinished)
        {
            OnProfileAndSetLoading?.Invoke(true);
            // Name and id are captured up front, for the success message and for the second
            // request.
            var profileName = profile.Name;
            var idToDelete = profile.ContentId;
            // Deletion is two requests in sequence: first the metadata item for the profile
            // content type, then the content record itself, but only if the first succeeded.
            // Success is reported only when both succeed.
            SessionManager.Instance.WebClient.DeleteCosmosItem(idToDelete, ContentTypeConstants.ProductionProfile,
                FileNameConstants.MetaDataFileName,
                (a, res) =>
                {
                    if (res.IsSuccess)
                        SessionManager.Instance.WebClient.DeleteContent(idToDelete,
                            (_, res2) =>
                            {
                                if (res2.IsSuccess)
                                {
                                    onFinished?.Invoke(true, "Successfully deleted " + profileName + ".");
                                }
                                else onFinished?.Invoke(false, res.Message);
                            });
                    else
                        onFinished?.Invoke(false, res.Message);
                });
        }

        public void DeleteProfileSet(IMetaDataSet profileSet, Action<bool, string> onFinished)
        {
            OnProfileAndSetLoading?.Invoke(true);
            // check if set contains profiles first.

            GetProductionProfilesInProfileSet(profileSet, (profiles, success) =>
            {
                // Member profiles are looked up first so they can be removed along with the set;
                // the set itself is deleted only when that lookup succeeds.
                if (success)
                {
                    if (profiles.Any())
                    {
                        // delete all profiles inside set.
                        foreach (var profile in profiles)
                        {
                            // Each member profile gets the same two-step delete as
                            // DeleteProductionProfile. The loop only starts these requests and
                            // does not wait for them. The set deletion below is issued right
                            // after, so member and set deletions run concurrently.
                            SessionManager.Instance.WebClient.DeleteCosmosItem(profile.ContentId,
                                ContentTypeConstants.ProductionProfile, FileNameConstants.MetaDataFileName,
                                (a, res) =>
                                {
                                    if (res.IsSuccess)
                                        SessionManager.Instance.WebClient.DeleteContent(profile.ContentId,
                                            (_, res2) =>
                                            {
                                            });
                                    else
                                        onFinished?.Invoke(false, res.Message);
                                });
                        }
                    }

                    // delete set.
                    var profileName = profileSet.Name;
                    var idToDelete = profileSet.ContentId;
                    // The set is removed with the same metadata-then-content sequence, and its
                    // success message uses the name captured above.
                    SessionManager.Instance.WebClient.DeleteCosmosItem(idToDelete, ContentTypeConstants.ProductionProfileSet,
                        FileNameConstants.MetaDataFileName,
                        (a, res) =>
                        {
                            if (res.IsSuccess)
                                SessionManager.Instance.WebClient.DeleteContent(idToDelete,
                                    (_, res2) =>
                                    {
                                        if (res2.IsSuccess)
                                        {
                                            onFinished?.Invoke(true, "Successfully deleted " + profileName + ".");
                                        }
                                        else onFinished?.Invoke(false, res.Message);
                                    });
                            else
                                onFinished?.Invoke(false, res.Message);
                        });
                }
            });
        }

        /// <param name="contentId">Can both be set or asset content id</param>
        public void GetProductionProfileAndSetForMapObject(Guid contentId, Action<Dictionary<ProfileSet, ProductionProfile[]>> onComplete)
        {
            // The dictionary is created up front and passed on every path, so callers get an empty
            // dictionary rather than null when either lookup fails.
            var returnObj = new Dictionary<ProfileSet, ProductionProfile[]>();
            // All profile sets are fetched first, then the profiles that reference contentId; the
            // two results are joined in memory on each profile's ProfileSet id.
            GetAvailableProfileSets((sets, gotSetsSuccessfully) =>
            {
                if (gotSetsSuccessfully)
                {
                    GetProductionProfilesFromMapObjectWithContentId(contentId, (profiles, gotProfilesSuccessfully) =>
                    {
                        if (gotProfilesSuccessfully)
                        {
                            // Only sets with at least one matching profile become keys. Profiles
                            // whose ProfileSet matches none of the fetched sets are left out. For
                            // example, sets A and B with profiles p1 and p2 in A give { A: [p1,
                            // p2] }.
                            foreach (var set in sets)
                            {
                                if (profiles.Any(x => x.ProfileSet.Equals(set.ContentId)))
                                {
                                    returnObj.Add(set, profiles.Where(x => x.ProfileSet.Equals(set.ContentId)).ToArray());
                                }
                            }

                            onComplete?.Invoke(returnObj);
                        }
                        else
                        {
                            onComplete?.Invoke(returnObj);
                        }
                    });
                }
                else
                {
                    onComplete?.Invoke(returnObj);
                }
            });
        }

        public void GetProductionProfileAndSetForMapObject(MapObject mapObject,
            Action<Dictionary<ProfileSet, ProductionProfile[]>> onComplete)
        {
            // Delegates with the map object's ContentId.
            GetProductionProfileAndSetForMapObject(mapObject.ContentId, onComplete);
        }

        #endregion

        #region Scenarios

        public void SaveScenario(string name, string description, PortfolioViewSettings settings,
            Action<bool> success)
        {
            // A fresh ContentId is created here, so calling SaveScenario twice creates two
            // separate scenarios even with the same name.
            var auditInfo = AuditInfoUtils.GetCurrent();
            var contentId = Guid.NewGuid();
            var scenario = new Scenario(name, description, contentId, auditInfo, settings);
            var contentTypeName = ContentTypeConstants.Scenario;

            // The content record is created first, and the metadata is uploaded only after that
            // succeeds. If creation fails, false is reported and nothing is uploaded.
            SessionManager.Instance.WebClient.CreateContent(contentId, contentTypeName, (_, res) =>
            {
                if (res.IsNonNullAndSuccess())
                {
                    // The caller's callback gets the upload result. The created-or-deleted hook
                    // fires afterwards, and only when the upload succeeded.
                    UploadScenario(scenario, (uploadSuccess => {
                        success?.Invoke(uploadSuccess);
                        if (uploadSuccess)
                        {
                            OnScenariosDeletedOrCreated?.Invoke();
                        }
                    }));
                }
                else
                {
                    success?.Invoke(false);
                }
            });
        }

        /// <summary>
        /// Writes the scenario's metadata with AddToCosmos under its existing ContentId. Unlike the
        /// profile uploads, it does not create the content record; SaveScenario creates that
        /// beforehand with CreateContent.
        /// </summary>
        private void UploadScenario(Scenario scenario, Action<bool> success)
        {
            var contentId = scenario.ContentId;
            var json = JsonConvert.SerializeObject(new ScenarioDto(scenario));
            var jsonAsBytes = Encoding.UTF8.GetBytes(json);
            var fileName = FileNameConstants.MetaDataFileName;
            
            SessionManager.Instance.WebClient.AddToCosmos(contentId, fileName, jsonAsBytes, (_, res) =>
            {
                // Success means the response passed IsNonNullAndSuccess; the response message is
                // not passed on.
                success?.Invoke(res.IsNonNullAndSuccess());
            });
        }

        public void GetScenarios(Action<Scenario[], bool> onFinished)
        {
            var searchFilterDto = new SearchFilterDto(
                new QueryParameterDto("AND", "ContentType", "=", ContentTypeConstants.Scenario)
            );
            // Scenarios are searched by content type alone, so every scenario the search returns
            // is loaded.
            SessionManager.Instance.WebClient.Search(searchFilterDto, (req, res) =>
            {
                if (res.IsNonNullAndSuccess())
                {
                    var result = JsonConvert.DeserializeObject<GetScenariosModel>(res.DataAsText).result;
                    // Each DTO becomes a Scenario through Deserialize, and the array is cached in
                    // LoadedScenarios before the callback runs.
                    LoadedScenarios = result.Select(x => x.Deserialize()).ToArray();
                    onFinished?.Invoke(LoadedScenarios, true);
                }
                else
                {
                    // A failed search hands back an empty array rather than null and leaves
                    // LoadedScenarios unchanged.
                    onFinished?.Invoke(Array.Empty<Scenario>(), false);
                }
            });
        }

        public void DeleteScenario(Scenario scenario, Action<bool> success)
        {
            // The scenario is marked as deleting before any request and unmarked if either the
            // metadata delete or the content delete fails. After a full success it stays marked.
            scenario.MarkIsDeleting(true);
            SessionManager.Instance.WebClient.DeleteCosmosItem(scenario.ContentId,
                ContentTypeConstants.Scenario, FileNameConstants.MetaDataFileName,
                (a, res) =>
                {
                    if (res.IsNonNullAndSuccess())
                        SessionManager.Instance.WebClient.DeleteContent(scenario.ContentId,
                            (_, res2) =>
                            {
                                // The caller's callback and the hook are both reached through the
                                // content-delete response, whichever way that response went.
                                success?.Invoke(res2.IsSuccess);

                                OnScenariosDeletedOrCreated?.Invoke();
                                if (!res2.IsSuccess)
                                {
                                    scenario.MarkIsDeleting(false);
                                }
                            });
                    else
                    {
                        scenario.MarkIsDeleting(false);
                    }
                });
        }

        public void RenameScenario(Scenario scenario, string newName, Action<bool> success)
        {
            // The name changes in memory and then the whole scenario is re-uploaded; the new name
            // stays in memory even if the upload reports false.
            scenario.UpdateName(newName);
            UploadScenario(scenario, (uploadSuccess => {
                success?.Invoke(uploadSuccess);
            }));
        }

        public void UpdateDescription(Scenario scenario, string newDescription, Action<bool> success)
        {
            // Same in-memory-then-upload pattern as RenameScenario, applied to the description.
            scenario.UpdateDescription(newDescription);
            UploadScenario(scenario, (uploadSuccess => {
                success?.Invoke(uploadSuccess);
            }));
        }

        #endregion

        #region ProductionProfile Changes

        public void ExportScenarioToExcel(AssetData[] dataToExport,
            FloatRange yearRange, JallatorProperties jallatorProperties, double npvDiscountRate, Action<bool, string> onFinished)
        {
            // Suggested file name handed to the platform export call; the actual path comes back
            // in its callback.
            var fileName = "dorvorio_portfolio_view_export.xlsx";
            // Starts at 1 because it doubles as the Information sheet row for each profile's link,
            // and row 0 there holds the headers. It is also the numeric prefix of each profile
            // sheet name.
            var sheetIndex = 1;


            var sheetModels = new List<ScenarioSheetModel>();

            // create sheet names and states.
            foreach (var asset in dataToExport)
            {
                foreach (var profiles in asset.Profiles)
                {
                    var set = profiles.Key;
                    // Only profiles that are active in the scenario and have data get a sheet. The
                    // set key is carried along for the sheet's metadata.
                    foreach (var profileState in profiles.Value.Where(p => p.Profile.HasData() && p.IsActive))
                    {
                        var profileName = profileState.Profile.Name ?? "";
                        // Indices 1 to 9 get a leading zero. For example, index 3 with profile
                        // name "Base case (P50)" becomes "03_Base_case_P50", and index 12 gets the
                        // prefix "12_".
                        var zeroPrefix = sheetIndex > 9 ? "" : "0";
                        var trimmedSheetName = $"{zeroPrefix}{sheetIndex}_{CleanSheetName(profileName)}";
                        // Excel allows at most 31 characters in a sheet name, so longer names keep
                        // their first 31. The index prefix sits at the front, so truncation never
                        // removes it and distinct indices keep the names distinct.
                        if (trimmedSheetName.Length > 31)
                        {
                            trimmedSheetName = trimmedSheetName.Remove(31);
                        }
                        
                        // The first active share state becomes this sheet's licensees. When Shares
                        // is null or none is active, the value is null, and the later share sum
                        // falls back to 100.
                        var licensees = asset.Shares?.FirstOrDefault(x => x.IsActive);
                        var npvValue = 0f;
                        try
                        {
                            // Walks the Economics tab plot models to this profile's entry, picks
                            // the graph named "NPV a.t." and takes the y of its first point as the
                            // NPV. First throws when a step finds nothing; the catch turns that
                            // into an NPV of 0 with a log entry. A missing graph also leaves 0.
                            var graph = asset.ProfilePlotModels.Where(x => x.Key.Equals(TabType.Economics)).ToList().Select(x => x.Value).ToList().First().Where(x => x.Key.Profile.ContentId.Equals(profileState.Profile.ContentId)).ToList().First().Value.Graphs.FirstOrDefault(x => x.Name.Equals("NPV a.t."));
                            if (graph != null)
                            {
                                npvValue = graph.Points[0].Position.y;
                            }
                        }
                        catch (Exception e)
                        {
                            Debug.LogError("Set NPV failed.");
                        }
                        
                        // The cleaned, trimmed name becomes the tab name, while the raw profile
                        // name is kept as the link text on the Information sheet.
                        var sheetModel = new ScenarioSheetModel(
                            asset.Asset.NameRef,
                            trimmedSheetName,
                            profileName,
                            profileState.Profile,
                            set.Set,
                            licensees,
                            profileState.RiskingPercentage.Value,
                            npvValue,
                            sheetIndex);

                        sheetModels.Add(sheetModel);
                        sheetIndex++;
                    }
                }
            }

            // -- SETUP Year Range here
            var allTimeValues = sheetModels.SelectMany(x => x.Profile.GetFullTimeRange());
            // The year span covers every exported profile's time range. Min throws on an empty
            // sequence, so at least one active profile with data is needed before
            // PlatformSpecificCodeSwitcher.ExportExcelFile is reached.
            int fromYear = allTimeValues.Min();
            int toYear = allTimeValues.Max();

            // time range sent in
            if (!yearRange.IsZero())
            {
                // use local/scenario editing year range instead of full range
                if (!yearRange.Includes(fromYear)) fromYear = (int)yearRange.Min;
                // A non-zero yearRange only narrows the span: a bound outside the range is
                // replaced by the range's end. For example, profiles spanning 2020 to 2050 with a
                // range of 2025 to 2040 export 2025 to 2040. Profiles spanning 2030 to 2035 stay
                // at 2030 to 2035.
                if (!yearRange.Includes(toYear)) toYear = (int)yearRange.Max;
            }


            // Everything that writes the workbook runs in this callback. If cancelled is set or no
            // path comes back, nothing is written and onFinished is not called.
            PlatformSpecificCodeSwitcher.ExportExcelFile(fileName, (cancelled, path) =>
            {
                if (!cancelled && path != null)
                {
                    try
                    {
                        // Sheets are created in tab order: Information, Summary, then one sheet
                        // per profile in sheetIndex order.
                        var workbook = new XSSFWorkbook();
                        var infoSheet = CreateInfoSheet(workbook, jallatorProperties);
                        CreateSummarySheet(workbook, sheetModels, fromYear, toYear, npvDiscountRate);

                        foreach (var sheetModel in sheetModels)
                        {
                            var sheet = workbook.CreateSheet(sheetModel.TrimmedSheetName);
                            // Every profile sheet uses the shared fromYear to toYear span, so all
                            // sheets and the summary list the same year rows.
                            FillSheet(workbook, sheet, sheetModel.Profile, sheetModel.Set, sheetModel.Licensees, sheetModel.RiskingPercentage, fromYear, toYear, sheetModel.NpvValue, npvDiscountRate);
                            // Writes this profile's link row on the Information sheet at row
                            // sheetIndex, pointing at cell A1 of the new sheet.
                            CreateHyperlinkToSheet(
                                workbook,
                                infoSheet,
                                sheetModel.SheetIndex,
                                0,
                                sheetModel.FullSheetName,
                                sheetModel.Set.Name,
                                sheetModel.AssetName,
                                sheetModel.Licensees,
                                $"'{sheetModel.TrimmedSheetName}'!A1"
                            );
                        }

                        // Runs after all link rows exist, so the first four columns are sized to
                        // their longest text.
                        for (var i = 0; i < 4; i++) infoSheet.AutoSizeColumn(i);

                        // FileMode.Create replaces any existing file at the path, and the using
                        // block closes the stream before success is reported.
                        using (FileStream exportData = new FileStream(path, FileMode.Create, FileAccess.Write))
                        {
                            workbook.Write(exportData);
                        }

                        onFinished?.Invoke(true, path);
                    }
                    catch (IOException ex)
                    {
                        // An IOException is reported with a fixed message. Other exceptions pass
                        // their own message and are logged.
                        onFinished?.Invoke(false, "Unable to override open file.");
                    }
                    catch (Exception e)
                    {
                        onFinished?.Invoke(false, e.Message ?? "");
                        Debug.LogError(e.Message);
                    }
                }
            });
        }

        private ISheet CreateInfoSheet(IWorkbook workbook, JallatorProperties jallatorProperties)
        {
            // Row 0 holds the link-table headers in columns 0 to 4. Rows from 1 on are shared with
            // the link rows that CreateHyperlinkToSheet later fills into columns 0 to 3, which is
            // why that method reuses existing rows.
            var infoSheet = workbook.CreateSheet("Information");
            var infoHeaderRow = infoSheet.CreateRow(0);
            var profilesTitleHeaderCell = infoHeaderRow.CreateCell(0);
            profilesTitleHeaderCell.SetCellValue("Profiles");

            var profileSetTitleHeaderCell = infoHeaderRow.CreateCell(1);
            profileSetTitleHeaderCell.SetCellValue("Profile set");

            var assetNameTitleHeaderCell = infoHeaderRow.CreateCell(2);
            assetNameTitleHeaderCell.SetCellValue("Asset name");

            var ownershipTitleHeaderCell = infoHeaderRow.CreateCell(3);
            ownershipTitleHeaderCell.SetCellValue("Ownership");

            var emptySpaceHeaderCell = infoHeaderRow.CreateCell(4);
            emptySpaceHeaderCell.SetCellValue("");


            // One bold, grey-filled, bottom-bordered style is shared by every header cell of this
            // sheet.
            var font = workbook.CreateFont();
            font.IsBold = true;
            var headerCellStyle = workbook.CreateCellStyle();
            headerCellStyle.SetFont(font);
            headerCellStyle.BorderBottom = BorderStyle.Thin;
            headerCellStyle.FillForegroundColor = IndexedColors.Grey25Percent.Index;
            headerCellStyle.FillPattern = FillPattern.SolidForeground;

            profilesTitleHeaderCell.CellStyle = headerCellStyle;
            profileSetTitleHeaderCell.CellStyle = headerCellStyle;
            assetNameTitleHeaderCell.CellStyle = headerCellStyle;
            ownershipTitleHeaderCell.CellStyle = headerCellStyle;
            emptySpaceHeaderCell.CellStyle = headerCellStyle;


            // The assumptions block is written only when jallatorProperties is given. Column 5
            // holds the labels, and columns 6 onward hold one column per oil price deck entry,
            // headed by its year.
            if (jallatorProperties is not null)
            {
                // For a deck with years 2024 and 2025, row 0 gets "JALLATOR Assumptions" in column
                // 5 and the years in columns 6 and 7.
                int[] years = jallatorProperties.MacroAssumptionsData.OilPriceDeck.Select(x => x.Year).ToArray();
                for (var i = 0; i < years.Length; i++)
                {
                    var cell = infoHeaderRow.CreateCell(6 + i);
                    cell.SetCellValue(years[i]);
                    cell.CellStyle = headerCellStyle;
                }

                var jallatorHeadDataTitles = new string[]
                {
                    "Oil price deck used", "Oil price USD/bbl",
                    "Gas/oil price (on boe basis)",
                    "NGL/oil price (on boe basis)",
                    "Exchange rate NOK/USD",
                    "Gas price $/MMBtu",
                    "Inflation rate (%)"
                };
                var oilPriceDecks = jallatorProperties.MacroAssumptionsData.OilPriceDeck;
                
                var jallatorRow0 = infoHeaderRow.CreateCell(5);
                jallatorRow0.SetCellValue("JALLATOR Assumptions");
                jallatorRow0.CellStyle = headerCellStyle;

                // Starts at 1 because the first title is not written as a row label; "JALLATOR
                // Assumptions" goes in the header cell instead. Label i lines up with case i in
                // the switch below.
                for (int i = 1; i < jallatorHeadDataTitles.Length; i++)
                {
                    var valueRow = infoSheet.CreateRow(i);
                    valueRow.CreateCell(5).SetCellValue(jallatorHeadDataTitles[i]);

                    for (var j = 0; j < oilPriceDecks.Length; j++)
                    {
                        var cell = valueRow.CreateCell(6 + j);

                        switch (i)
                        {
                            case 1:
                                cell.SetCellValue(oilPriceDecks[j].OilPriceUdsBbl);
                                break;
                            case 2:
                                // Percentages are stored as text with a % sign appended, so Excel
                                // treats these cells as text, not numbers.
                                cell.SetCellValue(oilPriceDecks[j].GasOilPriceBoePercentage + "%");
                                break;
                            case 3:
                                cell.SetCellValue(oilPriceDecks[j].NglOilPriceBoePercentage + "%");
                                break;
                            case 4:
                                cell.SetCellValue(oilPriceDecks[j].ExchangeRateNokUsd);
                                break;
                            case 5:
                                cell.SetCellValue(oilPriceDecks[j].GasPriceUsdMmbtu);
                                break;
                            case 6:
                                // A null inflation rate leaves the cell empty instead of writing a
                                // bare "%".
                                if(oilPriceDecks[j].InflationRatePercentage != null) cell.SetCellValue(oilPriceDecks[j].InflationRatePercentage + "%");
                                break;
                        }
                    }
                }

                // Rows 8 and 9 carry the two info texts below the table; row 7 is not written
                // here.
                var row = infoSheet.CreateRow(8);
                var cell2 = row.CreateCell(5);
                cell2.SetCellValue(jallatorProperties.MacroAssumptionsData.Info1);
                var row3 = infoSheet.CreateRow(9);
                var cell3 = row3.CreateCell(5);
                cell3.SetCellValue(jallatorProperties.MacroAssumptionsData.Info2);

            }

            return infoSheet;
        }

        private void CreateSummarySheet(IWorkbook workbook, List<ScenarioSheetModel> sheetModels, int fromYear, int toYear, double npvDiscountRate)
        {
            // The Summary sheet adds up each profile's yearly values after each has been scaled by
            // its own licensee share and risk.
            var summarySheet = workbook.CreateSheet("Summary");
            var ds = ", ";
            var profiles = sheetModels.Select(x => x.Profile).ToArray();

            // Assets are identified by ReferenceContentName. Names are de-duplicated before being
            // joined with ", " and before counting.
            var assetsNames = string.Join(ds, profiles.Select(x => x.ReferenceContentName).Distinct().ToArray());
            var numberOfAssets = profiles.Select(x => x.ReferenceContentName).Distinct().ToArray().Length.ToString();

            var profileSets = string.Join(ds, sheetModels.Select(x => x.Set.Name).Distinct().ToArray());

            var profileNames = string.Join(ds, profiles.Select(x => x.Name).Distinct().ToArray());
            // Profile names are de-duplicated, so two profiles with the same name on different
            // assets count once here.
            var numberOfProfiles = profiles.Select(x => x.Name).Distinct().ToArray().Length.ToString();

            var resourceClasses = string.Join(ds, profiles.Select(x => x.ResourceClass.GetDescription()).Distinct().ToArray());

            var metaDataHeaders = new[]
            {
                "Number of assets",
                "Asset names",
                "Profile sets",
                "Number of profiles",
                "Profile names",
                "Resource classes"
            };
            var metaDataValues = new[]
            {
                numberOfAssets,
                assetsNames,
                profileSets,
                numberOfProfiles,
                profileNames,
                resourceClasses
            };

            // Headers come from the first profile, so the cashflow columns show that profile's
            // currency for the whole summary.
            var valueHeaders = GetValueRowHeaders(profiles.First());
            CreateProfileSetup(workbook, summarySheet, metaDataHeaders, metaDataValues, valueHeaders);


            var currentYear = fromYear;

            // Same layout as FillSheet: six metadata rows (0 to 5), a blank row, the category row
            // at 7, value headers at 8, and year rows from row 9.
            var startRow = metaDataHeaders.Length + 3;
            var summaryList = new List<Dictionary<int, double[]>>();

            foreach (var sheetModel in sheetModels)
            {
                // Each profile gets a year-to-values map covering every year from fromYear to
                // toYear, so the lookup in the second loop always finds its year.
                var yearValues = new Dictionary<int, double[]>();
                currentYear = fromYear;

                // Production, cashflow and emission values each carry their own TimeValues, so a
                // year can have data in one series and zeros in another.
                var productionValues = sheetModel.Profile.ProductionValues;
                var cashFlowValues = sheetModel.Profile.CashFlowValues;
                var emissionValues = sheetModel.Profile.EmissionValues;

                var licenseesSum = 0f;

                // The share is the sum of active licensee shares; for example, active shares 30
                // and 20 give 50. A missing or empty licensee list counts as 100. A list with no
                // active entries gives 0, which zeroes every value of that profile.
                if (sheetModel.Licensees != null && sheetModel.Licensees.Licensees.Any())
                {
                    var calc = sheetModel.Licensees.Licensees.Where(x => x.IsActive).Select(x => x.CompanyShare).ToList();
                    foreach (var share in calc)
                    {
                        licenseesSum += share;
                    }
                }
                else
                {
                    licenseesSum = 100;
                }

                while (currentYear <= toYear)
                {
                    var production = GetProductionValuesForYear(productionValues, currentYear, licenseesSum, sheetModel.RiskingPercentage);
                    var cashflow = GetCashflowValuesForYear(cashFlowValues, currentYear, licenseesSum, sheetModel.RiskingPercentage);
                    var emission = GetEmissionValuesForYear(emissionValues, currentYear, licenseesSum, sheetModel.RiskingPercentage);


                    // The 16 values per year are ordered as nine production, five cashflow and two
                    // emission figures, matching header columns 1 to 16.
                    var values = production.Concat(cashflow).Concat(emission).ToArray();

                    yearValues.Add(currentYear, values);
                    
                    currentYear++;
                }

                summaryList.Add(yearValues);
            }

            currentYear = fromYear;
            var currentRow = startRow + 0;

            // fill out table under headers
            while (currentYear <= toYear)
            {
                var valueRow = summarySheet.CreateRow(currentRow);

                valueRow.CreateCell(0).SetCellValue(currentYear);

                double prodOilLow = 0d;
                double prodOilBase = 0d;
                double prodOilHigh = 0d;
                double prodNGLBase = 0d;
                double prodCondensateBase = 0d;
                double prodGasLow = 0d;
                double prodGasHigh = 0d;
                double prodGasBase = 0d;
                double prodSummaryBase = 0d;

                double cashCapex = 0;
                double cashOpex = 0d;
                double cashRevenue = 0d;
                double cashPostTaxCashflow = 0d;

                double cashTaxPayable = 0d;

                double co2 = 0d;
                double nox = 0d;


                // summarize lists per year after all licensees has been added; 
                foreach (var valueList in summaryList.Select(x => x[currentYear]).ToList())
                {
                    // production
                    prodOilLow += GetSafeValue(valueList[0]);
                    // Values are summed across profiles, with NaN treated as 0 so one gap does not
                    // spoil a year's total.
                    prodOilBase += GetSafeValue(valueList[1]);
                    prodOilHigh += GetSafeValue(valueList[2]);
                    prodNGLBase += GetSafeValue(valueList[3]);
                    prodCondensateBase += GetSafeValue(valueList[4]);
                    prodGasLow += GetSafeValue(valueList[5]);
                    // Index 6 is gas base and index 7 gas high, the order
                    // GetProductionValuesForYear returns; valueSums below writes them back in that
                    // order.
                    prodGasHigh += GetSafeValue(valueList[7]);
                    prodGasBase += GetSafeValue(valueList[6]);
                    prodSummaryBase += GetSafeValue(valueList[8]);

                    // cashflow
                    cashCapex += GetSafeValue(valueList[9]);
                    cashOpex += GetSafeValue(valueList[10]);
                    cashRevenue += GetSafeValue(valueList[11]);
                    cashPostTaxCashflow += GetSafeValue(valueList[12]);
                    cashTaxPayable += GetSafeValue(valueList[13]);

                    // emission
                    co2 += GetSafeValue(valueList[14]);
                    nox += GetSafeValue(valueList[15]);
                }


                // Same order as the per-profile arrays, so the value at i goes to column i + 1
                // under the matching header.
                var valueSums = new double[]
                {
                    prodOilLow,
                    prodOilBase,
                    prodOilHigh,
                    prodNGLBase,
                    prodCondensateBase,
                    prodGasLow,
                    prodGasBase,
                    prodGasHigh,
                    prodSummaryBase,
                    cashCapex,
                    cashOpex,
                    cashRevenue,
                    cashPostTaxCashflow,
                    cashTaxPayable,
                    co2,
                    nox
                };

                for (var i = 0; i < valueSums.Length; i++)
                {
                    // A zero sum leaves its cell empty, except index 12, post-tax cashflow, which
                    // is written even when 0.
                    if (i == 12)
                    {
                        valueRow.CreateCell(i + 1).SetCellValue(valueSums[i]);
                    }
                    else if (valueSums[i] != 0d)
                    {
                        valueRow.CreateCell(i + 1).SetCellValue(valueSums[i]);
                    }
                }

                currentYear++;
                currentRow++;
            }

            // 4096 is in 1/256ths of a character, about 16 characters wide. The year column 0
            // keeps its default width on this sheet.
            for (var i = 1; i < valueHeaders.Length; i++)
                summarySheet.SetColumnWidth(i, 4096);
        }


        private void SetNpvValues(IWorkbook workbook, ISheet sheet, float npvValue, double npvDiscountRate)
        {
            // Row 5 is the "Risk/Pg (%)" metadata row of a profile sheet. GetRow reuses it so
            // those cells stay, and the NPV block goes into columns 11 to 14 of that row.
            var discountRowIndex = 5;
            var row = sheet.GetRow(discountRowIndex) ?? sheet.CreateRow(discountRowIndex);

            // Create a cell for the label
            var cell0 = row.CreateCell(11, CellType.String);
            cell0.SetCellValue("NPV a.t.");
            
            // Create a cell for the discount rate
            var cell1 = row.CreateCell(12, CellType.Numeric);
            cell1.SetCellValue(npvDiscountRate);
            var style1 = workbook.CreateCellStyle();
            var format = workbook.GetCreationHelper().CreateDataFormat();
            // The "0.00%" format shows a fraction as a percentage, so a rate of 0.08 displays as
            // 8.00%.
            style1.DataFormat = format.GetFormat("0.00%");
            cell1.CellStyle = style1;
            
            // Create a cell for the NPV value
            var cell2 = row.CreateCell(13, CellType.Numeric);
            // The NPV taken from the Economics graph, or 0 when it could not be found.
            cell2.SetCellValue(npvValue);

            // Create a cell for the unit
            var cell3 = row.CreateCell(14, CellType.String);
            cell3.SetCellValue("(Mill NOK)");
        }

        /// <summary>
        /// NaN becomes 0 so one missing value does not turn a sum into NaN; infinities pass through
        /// unchanged.
        /// </summary>
        private double GetSafeValue(double value) => double.IsNaN(value) ? 0d : value;

        private void FillSheet(IWorkbook workbook, ISheet sheet, IProductionProfile profile, IMetaDataSet set, LicenseesState licensees, float riskPercentage,
            int fromYear, int toYear, float npvValue, double npvDiscountRate)
        {
            // The licensee text in the metadata and the share used for scaling come from the same
            // filter on active licensees.
            var licenseesString = GetActiveLicenseesString(licensees);
            var licenseeList = GetActiveLicensees(licensees);

            var metaDataHeaders = new[]
                {"Asset", "Profile set", "Profile name", "Resource class", "Licensees", "Risk/Pg (%)"};
            // The risk value is formatted with the invariant culture, so a fraction is written
            // with a '.' decimal point whatever the machine's locale.
            var metaDataValues = new[]
            {
                profile.ReferenceContentName, // asset
                set.Name, // profile Set
                profile.Name, // profile name
                profile.ResourceClass.GetDescription(), // resource calss
                licenseesString, // licensees
                riskPercentage.ToString(System.Globalization.CultureInfo.InvariantCulture)
            };
            var valueHeaders = GetValueRowHeaders(profile);
            CreateProfileSetup(workbook, sheet, metaDataHeaders, metaDataValues, valueHeaders);

            var currentYear = fromYear;

            var startRow = metaDataHeaders.Length + 3;

            var productionValues = profile.ProductionValues;
            var cashFlowValues = profile.CashFlowValues;
            var emissionValues = profile.EmissionValues;

            var licenseesSum = 0f;

            // Same share rule as the summary: a missing or empty list gives 100, and a list with
            // no active licensees gives 0.
            if (licensees != null && licensees.Licensees != null && licensees.Licensees.Any())
            {
                var calcList = licenseeList.Select(x => x.CompanyShare).ToList();
                foreach (var share in calcList)
                {
                    licenseesSum += share;
                }
            }
            else
            {
                licenseesSum = 100;
            }

            while (currentYear <= toYear)
            {
                // One row per year starting at row 9, with the year in column 0 and the 16 scaled
                // values in columns 1 to 16.
                var valueRow = sheet.CreateRow(startRow);

                valueRow.CreateCell(0).SetCellValue(currentYear);

                var production = GetProductionValuesForYear(productionValues, currentYear, licenseesSum, riskPercentage);
                var cashflow = GetCashflowValuesForYear(cashFlowValues, currentYear, licenseesSum, riskPercentage);
                var emission = GetEmissionValuesForYear(emissionValues, currentYear, licenseesSum, riskPercentage);


                var valueSums = production.Concat(cashflow).Concat(emission).ToArray();

                for (var j = 0; j < valueSums.Length; j++)
                {
                    // As in the summary, zeros are skipped except post-tax cashflow at index 12.
                    if (j == 12)
                    {
                        valueRow.CreateCell(j + 1).SetCellValue(valueSums[j]);
                    }
                    else if (valueSums[j] != 0d)
                    {
                        valueRow.CreateCell(j + 1).SetCellValue(valueSums[j]);
                    }
                }

                currentYear++;
                startRow++;
            }

            for (var i = 0; i < valueHeaders.Length; i++)
                sheet.SetColumnWidth(i, 4096);
            
            // Called after CreateProfileSetup because it writes into metadata row 5, which that
            // method creates.
            SetNpvValues(workbook, sheet, npvValue, npvDiscountRate);
        }

        /// <summary>
        /// Builds the frame shared by the summary and profile sheets: a two-column metadata table,
        /// a merged category row and the value header row.
        /// </summary>
        private void CreateProfileSetup(IWorkbook workbook, ISheet sheet, string[] metaDataHeaders,
            string[] metaDataValues, string[] valueRowsHeaders)
        {
            var headerCellStyle = workbook.CreateCellStyle();
            var font = workbook.CreateFont();
            font.IsBold = true;
            headerCellStyle.SetFont(font);
            headerCellStyle.FillForegroundColor = IndexedColors.Grey25Percent.Index;
            headerCellStyle.FillPattern = FillPattern.SolidForeground;

            // profile meta data table header
            for (var i = 0; i < metaDataHeaders.Length; i++)
            {
                // Metadata takes rows 0 to n - 1, with the header in column 0 and the value in
                // column 1. Headers and values are paired by index, so both arrays need the same
                // length.
                var row = sheet.CreateRow(i);
                var headerCell = row.CreateCell(0);
                headerCell.CellStyle = headerCellStyle;

                var valueCell = row.CreateCell(1);

                headerCell.SetCellValue(metaDataHeaders[i]);
                valueCell.SetCellValue(metaDataValues[i]);
            }

            var categoryCellStyle = workbook.CreateCellStyle();
            categoryCellStyle.Alignment = HorizontalAlignment.Center;
            categoryCellStyle.SetFont(font);
            categoryCellStyle.FillForegroundColor = IndexedColors.Grey40Percent.Index;
            categoryCellStyle.FillPattern = FillPattern.SolidForeground;
            // The category row sits at row n + 1, leaving one blank row below the metadata.
            var categoryRow = sheet.CreateRow(metaDataHeaders.Length + 1);

            var productionCell = categoryRow.CreateCell(1);
            productionCell.SetCellValue("Production");
            productionCell.CellStyle = categoryCellStyle;

            var cashflowCell = categoryRow.CreateCell(10);
            cashflowCell.SetCellValue("Cashflow");
            cashflowCell.CellStyle = categoryCellStyle;

            var emissionCell = categoryRow.CreateCell(15);
            emissionCell.SetCellValue("Emissions");
            emissionCell.CellStyle = categoryCellStyle;


            // Merged spans follow the value layout: Production over columns 1 to 9, Cashflow over
            // 10 to 14, and Emissions over 15 and 16; column 0 holds the year.
            var productionCategory = new CellRangeAddress(metaDataHeaders.Length + 1, metaDataHeaders.Length + 1, 1, 9);
            sheet.AddMergedRegion(productionCategory);

            var cashFlowCategory = new CellRangeAddress(metaDataHeaders.Length + 1, metaDataHeaders.Length + 1, 10, 14);
            sheet.AddMergedRegion(cashFlowCategory);

            var emissionsCategory = new CellRangeAddress(metaDataHeaders.Length + 1, metaDataHeaders.Length + 1, 15, 16);
            sheet.AddMergedRegion(emissionsCategory);


            // yearly data table headers
            var valueRowHeader = sheet.CreateRow(metaDataHeaders.Length + 2);
            var valueRowHeaderStyle = workbook.CreateCellStyle();
            valueRowHeaderStyle.SetFont(font);
            valueRowHeaderStyle.BorderBottom = BorderStyle.Thin;
            valueRowHeaderStyle.FillForegroundColor = IndexedColors.Grey25Percent.Index;
            valueRowHeaderStyle.FillPattern = FillPattern.SolidForeground;

            // The value headers go on row n + 2, styled like the metadata headers.
            for (var i = 0; i < valueRowsHeaders.Length; i++)
            {
                var headerCell = valueRowHeader.CreateCell(i);
                headerCell.SetCellValue(valueRowsHeaders[i]);
                headerCell.CellStyle = headerCellStyle;
            }
        }

        private void CreateHyperlinkToSheet(IWorkbook workbook, ISheet sheet, int rowIndex, int colIndex, string fullSheetName,
            string profileSetName,
            string assetName, LicenseesState licensees,
            string address)
        {
            // The row is reused when it exists, because Information rows 1 to 9 may already hold
            // assumption cells in columns 5 and up.
            var row = sheet.GetRow(rowIndex);
            if (sheet.GetRow(rowIndex) == null) row = sheet.CreateRow(rowIndex);

            var cell = row.CreateCell(colIndex);
            cell.SetCellValue(fullSheetName);

            var profileSetCell = row.CreateCell(colIndex + 1);
            profileSetCell.SetCellValue(profileSetName);

            var assetCell = row.CreateCell(colIndex + 2);
            assetCell.SetCellValue(assetName);

            var licenseeNamesCell = row.CreateCell(colIndex + 3);
            licenseeNamesCell.SetCellValue(GetActiveLicenseesString(licensees));

            // A document link to "'name'!A1". Tab names pass through CleanSheetName, which removes
            // apostrophes, so the quoted name needs no escaping.
            var link = workbook.GetCreationHelper().CreateHyperlink(HyperlinkType.Document);
            link.Address = address;
            cell.Hyperlink = link;

            // A new underlined blue style is created for each link cell.
            var style = workbook.CreateCellStyle();
            var hlinkFont = workbook.CreateFont();
            hlinkFont.Underline = FontUnderlineType.Single;
            hlinkFont.Color = IndexedColors.Blue.Index;
            style.SetFont(hlinkFont);
            cell.CellStyle = style;
        }

        private string[] GetValueRowHeaders(IProductionProfile profile)
        {
            // Seventeen headers: Years, then the 16 value columns in the order of the production,
            // cashflow and emission arrays, with cashflow units taken from profile.Currency.
            return new[]
            {
                "Years",

                "Oil low (Mill Sm3)",
                "Oil base (Mill Sm3)",
                "Oil high (Mill Sm3)",
                "NGL (mill tonnes)",
                "Condensate (Mill Sm3)",
                "Gas low (Bill Sm3)",
                "Gas base (Bill Sm3)",
                "Gas high (Bill Sm3)",
                "Summary (Mill Sm3 O.E.)",

                // cashflow
                $"Capex (Mill {profile.Currency})",
                $"Opex (Mill {profile.Currency})",
                $"Revenue (Mill {profile.Currency})",
                $"Post tax cashflow (Mill {profile.Currency})",
                $"Tax payable (Mill {profile.Currency})",

                //Emission
                $"Co2 discharge (Mill tonnes)",
                $"Nox discharge (1000 tonnes)"
            };
        }

        private double[] GetProductionValuesForYear(IProductionValues values, int year, float companyPercent, float riskPercent)
        {
            double prodOilLow = 0d;
            double prodOilBase = 0d;
            double prodOilHigh = 0d;
            double prodNglBase = 0d;
            double prodCondensateBase = 0d;
            double prodGasLow = 0d;
            double prodGasBase = 0d;
            double prodGasHigh = 0d;
            double prodSummaryBase = 0d;

            // A year missing from TimeValues yields all zeros. Otherwise its index is used in
            // every series, so each non-empty series must line up with TimeValues.
            if (values.TimeValues.Contains(year))
            {
                var index = values.TimeValues.IndexOf(year);

                // An empty series is skipped and leaves its value at 0.
                if (values.OilValuesLow.Count > 0)
                    prodOilLow = CompanyAndRiskAdjusted(values.OilValuesLow[index], companyPercent, riskPercent);

                if (values.OilValuesBase.Count > 0)
                    prodOilBase = CompanyAndRiskAdjusted(values.OilValuesBase[index], companyPercent, riskPercent);

                if (values.OilValuesHigh.Count > 0)
                    prodOilHigh = CompanyAndRiskAdjusted(values.OilValuesHigh[index], companyPercent, riskPercent);

                if (values.NglValuesBase.Count > 0)
                    prodNglBase = CompanyAndRiskAdjusted(values.NglValuesBase[index], companyPercent, riskPercent);

                if (values.CondensateValuesBase.Count > 0)
                    prodCondensateBase = CompanyAndRiskAdjusted(values.CondensateValuesBase[index], companyPercent, riskPercent);

                if (values.GasValuesLow.Count > 0)
                    prodGasLow = CompanyAndRiskAdjusted(values.GasValuesLow[index], companyPercent, riskPercent);

                if (values.GasValuesBase.Count > 0)
                    prodGasBase = CompanyAndRiskAdjusted(values.GasValuesBase[index], companyPercent, riskPercent);

                if (values.GasValuesHigh.Count > 0)
                    prodGasHigh = CompanyAndRiskAdjusted(values.GasValuesHigh[index], companyPercent, riskPercent);

                if (values.SummaryValuesBase.Count > 0)
                    prodSummaryBase = CompanyAndRiskAdjusted(values.SummaryValuesBase[index], companyPercent, riskPercent);
            }

            // Nine values in a fixed order: oil low, oil base, oil high, NGL, condensate, gas low,
            // gas base, gas high, summary.
            return new[]
            {
                prodOilLow, prodOilBase, prodOilHigh, prodNglBase, prodCondensateBase, prodGasLow, prodGasBase, prodGasHigh, prodSummaryBase
            };
        }

        private double[] GetCashflowValuesForYear(ICashFlowValues values, int year, float companyPercent, float riskPercent)
        {
            double cashCapex = 0;
            double cashOpex = 0d;
            double cashRevenue = 0d;
            double cashPostTaxCashflow = 0d;

            double cashTaxPayable = 0d;


            // Same year lookup as production; the five values come out as capex, opex, revenue,
            // post-tax cashflow and tax payable.
            if (values.TimeValues.Contains(year))
            {
                var index = values.TimeValues.IndexOf(year);

                if (values.CapexValuesBase.Count > 0)
                    cashCapex = CompanyAndRiskAdjusted(values.CapexValuesBase[index], companyPercent, riskPercent);

                if (values.OpexValuesBase.Count > 0)
                    cashOpex = CompanyAndRiskAdjusted(values.OpexValuesBase[index], companyPercent, riskPercent);

                if (values.RevenueValuesBase.Count > 0)
                    cashRevenue = CompanyAndRiskAdjusted(values.RevenueValuesBase[index], companyPercent, riskPercent);

                if (values.PostTaxCashFlowValuesBase.Count > 0)
                    cashPostTaxCashflow = CompanyAndRiskAdjusted(values.PostTaxCashFlowValuesBase[index], companyPercent, riskPercent);

                if (values.TaxPayableValuesBase.Count > 0)
                    cashTaxPayable = CompanyAndRiskAdjusted(values.TaxPayableValuesBase[index], companyPercent, riskPercent);
            }

            return new[] {cashCapex, cashOpex, cashRevenue, cashPostTaxCashflow, cashTaxPayable};
        }

        private double[] GetEmissionValuesForYear(IEmissionValues values, int year, float companyPercent, float riskPercentage)
        {
            double co2 = 0d;
            double nox = 0d;

            // Two values, CO2 then NOx totals, each 0 when the year or the series is missing.
            if (values.TimeValues.Contains(year))
            {
                var index = values.TimeValues.IndexOf(year);

                if (values.Co2DischargeTotal.Count > 0)
                    co2 = CompanyAndRiskAdjusted(values.Co2DischargeTotal[index], companyPercent, riskPercentage);

                if (values.NoxDischargeTotal.Count > 0)
                    nox = CompanyAndRiskAdjusted(values.NoxDischargeTotal[index], companyPercent, riskPercentage);
            }

            return new[] {co2, nox};
        }

        private double CompanyAndRiskAdjusted(double originalValue, float companyPercent, float riskPercent)
        {
            // Multiplies the value by the share and the risk, each taken as a fraction, with NaN
            // counted as 0. For example, 12.5 with a 40% share and 50% risk gives 12.5 × 0.4 × 0.5
            // = 2.5.
            return ((GetSafeValue(originalValue) * (companyPercent / 100f)) * (riskPercent / 100f));
        }
        

        private string GetActiveLicenseesString(LicenseesState licensees)
        {
            var licenseesString = "";
            var activeLicensees = new List<LicenseeShareState>();
            // Three outcomes, matching the share rule. Active licensees give text like "50%: A
            // (30%), B (20%)". Entries with none active give the 0% note. A missing or empty list
            // gives the 100% note.
            if (licensees != null && licensees.Licensees != null && licensees.Licensees.HasAny())
            {
                activeLicensees = licensees.Licensees.Where(x => x.IsActive).ToList();
                
                if (activeLicensees.HasAny())
                {
                    var totalSum = activeLicensees.Sum(x => x.CompanyShare);
                    licenseesString += $"{totalSum}%: ";
                    foreach (var licensee in licensees.Licensees.Where(x => x.IsActive))
                    {
                        licenseesString += $"{licensee.CompanyName} ({licensee.CompanyShare}%), ";
                    }

                    // Drops the trailing ", " added after the last name.
                    licenseesString = licenseesString.Remove(licenseesString.Length - 2);
                }
                else
                {
                    licenseesString = "No licensees selected: 0% WI used.";
                }
            }
            else
            {
                licenseesString = "Licensees missing: 100% WI used.";
            }

            return licenseesString;
        }
        
        private List<LicenseeShareState> GetActiveLicensees(LicenseesState licensees)
        {
            // Returns an empty list, not null, when there are no licensees.
            var activeLicensees = new List<LicenseeShareState>();
            if (licensees != null && licensees.Licensees != null && licensees.Licensees.HasAny())
            {
                activeLicensees = licensees.Licensees.Where(x => x.IsActive).ToList();
            }

            return activeLicensees;
        }

        #endregion

        #region Ownerships

        /// <summary>
        /// Same check as CheckIfProfileSetExists, but for ownership sets: a case-sensitive name
        /// match, and false when the lookup fails.
        /// </summary>
        public void CheckIfOwnershipSetExists(string newName, Action<bool> onFinished)
        {
            GetAvailableOwnershipSets((sets, success) =>
            {
                if (success)
                {
                    var exists = sets.Any(x => x.Name.Equals(newName));
                    onFinished?.Invoke(exists);
                }
                else
                {
                    onFinished?.Invoke(false);
                }
            });
        }

        public void GetAvailableOwnershipSets(Action<OwnershipSet[], bool> onFinished)
        {
            // A content-type condition alone, so every ownership set the search returns is
            // converted and passed on.
            var searchFilterDto = new SearchFilterDto(
                new QueryParameterDto("and", "ContentType", "=", ContentTypeConstants.OwnershipSet)
            );
            SessionManager.Instance.WebClient.Search(searchFilterDto, (_, res) =>
            {
                if (res.IsNonNullAndSuccess())
                {
                    try
                    {
                        var result =
                            JsonConvert.DeserializeObject<GetOwnershipSetModel>(res.DataAsText);

                        if (result != null)
                        {
                            var profileSets = result.result;
                            var profileSetsList = new OwnershipSet[profileSets.Length];
                            for (var i = 0; i < profileSets.Length; i++)
                            {
                                var profileSet = profileSets[i].ToNiceObject();
                                profileSetsList[i] = profileSet;
                            }

                            onFinished?.Invoke(profileSetsList, true);
                        }
                        else
                        {
                            Debug.LogError("GetOwnershipsSets failed. " + res.FormatMessage());
                            onFinished?.Invoke(null, false);
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("GetOwnershipsSets failed parsing. " + e);
                        onFinished?.Invoke(null, false);
                    }
                }
                else
                {
                    Debug.LogError("GetOwnershipsSets failed. " + res.FormatMessage());
                    onFinished?.Invoke(null, false);
                }
            });
        }

        public void RenameOwnershipSetAndUpload(OwnershipSet ownershipSet, string newName, Action<OwnershipSet, bool, string> onFinished)
        {
            // Renames in memory before the upload, as the profile-set rename does; the upload's
            // message is replaced by fixed text.
            ownershipSet.UpdateName(newName);
            UploadOwnershipSet(ownershipSet, (guid, success, message) =>
            {
                if (success)
                    onFinished?.Invoke(ownershipSet, true, "Ownership set renamed and uploaded successfully.");
                else
                    onFinished?.Invoke(ownershipSet, false, "Rename failed.");
            });
        }

        public void UploadOwnershipSet(OwnershipSet ownershipSet, Action<Guid, bool, string> onFinished)
        {
            // Targets the set's own ContentId and, unlike the profile uploads, does not touch the
            // loading hook.
            var newVersion = ownershipSet.ContentId;
            var json = JsonConvert.SerializeObject(new OwnershipSetDto(ownershipSet));
            var jsonAsBytes = Encoding.UTF8.GetBytes(json);
            SessionManager.Instance.WebClient.CreateAndAddToCosmos(newVersion,
                ContentTypeConstants.OwnershipSet,
                jsonAsBytes, FileNameConstants.MetaDataFileName,
                (_, res) =>
                {
                    if (res.IsSuccess)
                    {
                        onFinished?.Invoke(newVersion, true, res.Message);
                    }
                    else
                    {
                        onFinished?.Invoke(Guid.Empty, false, res.Message);
                    }
                });
        }

        public void GetAssetOwnershipInOwnershipSet(OwnershipSet profileSet, Action<AssetOwnership[], bool> onFinished)
        {
            // Asset ownership records are stored under the Licensees content type and linked to
            // their set through ParentSet.
            var searchFilterDto = new SearchFilterDto(
                new QueryParameterDto("and", "ContentType", "=", ContentTypeConstants.Licensees),
                new QueryParameterDto("and", "ParentSet", "=", profileSet.ContentId)
            );
            SessionManager.Instance.WebClient.Search(searchFilterDto, (_, res) =>
            {
                if (res.IsNonNullAndSuccess())
                {
                    try
                    {
                        var result =
                            JsonConvert.DeserializeObject<GetOwnershipForContentModel>(res.DataAsText);

                        if (result != null)
                        {
                            var assetOwnerships = result.result.Select(x => x.ToNiceObject());
                            onFinished?.Invoke(assetOwnerships.ToArray(), true);
                        }
                        else
                        {
                            Debug.LogError("GetAssetOwnershipInOwnershipSet failed. " + res.FormatMessage());
                            onFinished?.Invoke(null, false);
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(
                            "GetAssetOwnershipInOwnershipSet failed parsing. " + e);
                        onFinished?.Invoke(null, false);
                    }
                }
                else
                {
                    Debug.LogError("GetAssetOwnershipInOwnershipSet failed. " + res.FormatMessage());
                    onFinished?.Invoke(null, false);
                }
            });
        }

        public void DeleteOwnershipSet(OwnershipSet ownershipSet, Action<bool, string> onFinished)
        {
            // Deletes the set's ownership records and then the set, following the pattern of
            // DeleteProfileSet. Member deletes are started without waiting for them, and the set
            // delete is issued right after.
            GetAssetOwnershipInOwnershipSet(ownershipSet, (assetsOwnerships, success) =>
            {
                if (success)
                {
                    if (assetsOwnerships.Any())
                    {
                        foreach (var assetOwnership in assetsOwnerships)
                        {
                            SessionManager.Instance.WebClient.DeleteCosmosItem(assetOwnership.ContentId,
                                ContentTypeConstants.Licensees, FileNameConstants.MetaDataFileName,
                                (a, res) =>
                                {
                                    if (res.IsSuccess)
                                        SessionManager.Instance.WebClient.DeleteContent(assetOwnership.ContentId,
                                            (_, res2) =>
                                            {
                                            });
                                    else
                                        onFinished?.Invoke(false, res.Message);
                                });
                        }
                    }

                    var ownershipSetName = ownershipSet.Name;
                    var idToDelete = ownershipSet.ContentId;
                    SessionManager.Instance.WebClient.DeleteCosmosItem(idToDelete,
                        ContentTypeConstants.OwnershipSet,
                        FileNameConstants.MetaDataFileName,
                        (a, res) =>
                        {
                            if (res.IsSuccess)
                                SessionManager.Instance.WebClient.DeleteContent(idToDelete,
                                    (_, res2) =>
                                    {
                                        if (res2.IsSuccess)
                                        {
                                            onFinished?.Invoke(true,
                                                "Successfully deleted " + ownershipSetName + ".");
                                        }
                                        else onFinished?.Invoke(false, res.Message);
                                    });
                            else
                                onFinished?.Invoke(false, res.Message);
                        });
                }
            });
        }

        public void UploadAssetOwnership(AssetOwnership ownership, Action<Guid, bool, string> onFinished)
        {
            // Stored under ownership.ContentId, which is returned on success; Guid.Empty is
            // returned on failure.
            var json = JsonConvert.SerializeObject(new AssetOwnershipDto(ownership));
            var jsonAsBytes = Encoding.UTF8.GetBytes(json);
            SessionManager.Instance.WebClient.CreateAndAddToCosmos(ownership.ContentId,
                ContentTypeConstants.Licensees,
                jsonAsBytes, FileNameConstants.MetaDataFileName,
                (req, res) =>
                {
                    if (res.IsSuccess)
                    {
                        onFinished?.Invoke(ownership.ContentId, true, res.Message);
                    }
                    else
                    {
                        onFinished?.Invoke(Guid.Empty, false, res.Message);
                    }
                });
        }

        #endregion

        /// <summary>
        /// Replaces slashes and spaces with underscores and drops ?, (, ), :, *, \, [, ] and
        /// apostrophes; Excel does not accept several of these in sheet names. For example, "P50 /
        /// (base)" becomes "P50___base".
        /// </summary>
        private string CleanSheetName(string fullSheetName)
        {
            return fullSheetName
                .Replace("/", "_")
                .Replace(" ", "_")
                .Replace("?", "")
                .Replace("(", "")
                .Replace(")", "")
                .Replace(":", "")
                .Replace("*", "")
                .Replace("\\", "")
                .Replace("[", "")
                .Replace("]", "")
                .Replace("'", "");
        }
        
        /// <summary>
        /// Holds everything one profile sheet needs. It is gathered before the export path is
        /// known, so the workbook can be built entirely inside the export callback.
        /// </summary>
        private class ScenarioSheetModel
        {
            public readonly string AssetName;
            public readonly string TrimmedSheetName;
            /// <summary>
            /// Raw profile name used as the link text; TrimmedSheetName is the actual tab name.
            /// </summary>
            public readonly string FullSheetName;
            public readonly ProductionProfile Profile;
            public readonly ProfileSet Set;
            public readonly LicenseesState Licensees;
            public readonly float RiskingPercentage;
            public readonly float NpvValue;
            /// <summary>
            /// Serves as both the tab prefix number and the Information sheet row of this profile's
            /// link.
            /// </summary>
            public readonly int SheetIndex;

            public ScenarioSheetModel(string assetName, string trimmedSheetName, string fullSheetName,
                ProductionProfile profile, ProfileSet set,
                LicenseesState licensees, float riskingPercentage, float npv, int sheetIndex)
            {
                AssetName = assetName;
                TrimmedSheetName = trimmedSheetName;
                FullSheetName = fullSheetName;
                Profile = profile;
                Set = set;
                Licensees = licensees;
                RiskingPercentage = riskingPercentage;
                NpvValue = npv;
                SheetIndex = sheetIndex;
            }
        }
    }
}
