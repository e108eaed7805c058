using BestHTTP;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Dorvorio.Core;
using Dorvorio.Core.PermissionHandling;
using Dorvorio.Core.Utils;
using Dorvorio.IO.API;
using Dorvorio.Models.API.Permissions;
using Dorvorio.Models.Permissions;
using Dorvorio.Pres.Input;
using Newtonsoft.Json;
using UnityEngine;

namespace Dorvorio.Core.Managers.AppManagers
{
    public class PermissionManager : Singleton<PermissionManager>
    {
        // --- Batching and Retry Configuration ---
        private const int MAX_BATCH_SIZE = 25;
        private const int MAX_RETRIES = 3;

        private readonly IDorvorioApiClient _client;
        private Coroutine _processQueueCoroutine;

        // --- Data structure to hold callback AND its descriptive name ---
        private class QueuedRequestInfo
        {
            public DataManager.OnGotContentPermissionsDelegate Callback;
            public string Name;
            public string CallerMethod;
        }

        /// <summary>
        /// Keyed by content id, so duplicate requests for one item share a single lookup; every
        /// callback in the list gets the same result.
        /// </summary>
        private Dictionary<System.Guid, List<QueuedRequestInfo>> _queuedRequests =
            new Dictionary<System.Guid, List<QueuedRequestInfo>>();

        public PermissionManager()
        {
            _client = SessionManager.Instance.WebClient;
        }

        public void GetAllPermissionsForContent(System.Guid contentId, string name,
            DataManager.OnGotContentPermissionsDelegate callback, string callerMethod = "")
        {
            if (!_queuedRequests.ContainsKey(contentId))
            {
                _queuedRequests[contentId] = new List<QueuedRequestInfo>();
            }

            _queuedRequests[contentId].Add(new QueuedRequestInfo { Callback = callback, Name = name, CallerMethod = callerMethod });

            if (_processQueueCoroutine == null)
            {
                _processQueueCoroutine = InputHandler.Instance.StartCoroutine(ProcessPermissionQueue());
            }
        }

        private IEnumerator ProcessPermissionQueue()
        {
            // Waiting to the end of the frame lets every request made in this frame join the
            // queue, so one item asked for by several callers becomes one id with many callbacks.
            yield return new WaitForEndOfFrame();

            // The queue is copied and cleared before any request is sent, so calls arriving during
            // sending start a new coroutine and a fresh queue instead of changing this batch.
            // Resetting the handle here is what lets the next GetAllPermissionsForContent call
            // schedule that coroutine.
            var requestsToProcess = new Dictionary<System.Guid, List<QueuedRequestInfo>>(_queuedRequests);
            _queuedRequests.Clear();
            _processQueueCoroutine = null;

            if (requestsToProcess.Count == 0) yield break;

            var allIds = requestsToProcess.Keys.ToList();

            // Ids are sent in chunks of at most MAX_BATCH_SIZE; with 60 ids this gives chunks of
            // 25, 25 and 10. All chunks share the one requestsToProcess dictionary.
            for (int i = 0; i < allIds.Count; i += MAX_BATCH_SIZE)
            {
                var chunk = allIds.Skip(i).Take(MAX_BATCH_SIZE).ToList();
                // Start the retry process for this initial chunk (attempt 0)
                SendBatchWithRetries(chunk, requestsToProcess, 0);
            }
        }

        /// <summary>
        /// Tries to send a batch request. If it fails, it retries the same request.
        /// If it fails after MAX_RETRIES, it falls back to sending individual requests.
        /// </summary>
        private void SendBatchWithRetries(List<System.Guid> idChunk, Dictionary<System.Guid, List<QueuedRequestInfo>> pendingRequests, int attempt)
        {
            if (idChunk.Count == 0) return;

            _client.GetAllPermissionsForMultipleContent(idChunk.ToArray(), (req, response) =>
            {
                // On success, process the results and we are done with this chunk.
                if (response.IsNonNullAndSuccess())
                {
                    ProcessSuccessfulBatch(response, idChunk, pendingRequests);
                }
                // On failure, decide whether to retry or give up and fallback.
                else
                {
                    // attempt starts at 0, so a chunk is sent at most MAX_RETRIES + 1 times (4) as
                    // a batch before falling back. Retries are sent straight from the failure
                    // callback, with no delay between them.
                    if (attempt < MAX_RETRIES)
                    {
                        // RETRY THE BATCH: The chunk is intact.
                        UnityEngine.Debug.LogWarning($"[PermissionManager] Batch request for {idChunk.Count} IDs failed. Retrying the same batch...");
                        SendBatchWithRetries(idChunk, pendingRequests, attempt + 1);
                    }
                    else
                    {
                        // FALLBACK TO INDIVIDUAL: The batch has failed repeatedly.
                        UnityEngine.Debug.LogWarning($"[PermissionManager] Batch request for {idChunk.Count} IDs failed after {attempt + 1} attempts. Switching to individual requests as a final fallback.");
                        SendIndividualRequests(idChunk, pendingRequests);
                    }
                }
            });
        }

        /// <summary>
        /// The final fallback. Iterates through a list of IDs and sends a separate HTTP request for each one.
        /// </summary>
        private void SendIndividualRequests(List<System.Guid> failedChunk, Dictionary<System.Guid, List<QueuedRequestInfo>> pendingRequests)
        {
            foreach (var contentId in failedChunk)
            {
                // We must check if the callback was already handled, e.g., by a duplicate request getting split up.
                if (pendingRequests.ContainsKey(contentId))
                {
                    _client.GetAllPermissionsForContent(contentId, (request, response) =>
                    {
                        if (response.IsNonNullAndSuccess())
                        {
                            var model = JsonConvert.DeserializeObject<GetPermissionsForContentModel>(response.DataAsText);
                            var permissions = new ContentPermissions(model.result);
                            NotifyCallbacks(contentId, true, permissions, pendingRequests);
                        }
                        else
                        {
                            // A failed single request is final: callers get success false and null
                            // permissions, and there is no further retry.
                            NotifyCallbacks(contentId, false, null, pendingRequests);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Parses a batch reply, answers every id it contains, then asks one by one for any id in
        /// the chunk that the reply left out.
        /// </summary>
        private void ProcessSuccessfulBatch(HTTPResponse response, List<System.Guid> originalChunk, Dictionary<System.Guid, List<QueuedRequestInfo>> pendingRequests)
        {
            var receivedIds = new HashSet<System.Guid>();

            try
            {
                var batchResponseModel = JsonConvert.DeserializeObject<BatchPermissionsResponseModel>(response.DataAsText);

                foreach (var resultPair in batchResponseModel.result)
                {
                    var contentId = System.Guid.Parse(resultPair.Key);
                    var permissions = new ContentPermissions(resultPair.Value);

                    NotifyCallbacks(contentId, true, permissions, pendingRequests);
                    receivedIds.Add(contentId);
                }
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogError($"[PermissionManager] CRITICAL: Failed to parse a successful batch response. Switching to individual requests for the entire chunk. Error: {e.Message}");
                // Ids already answered before the parse error have been removed from
                // pendingRequests, so SendIndividualRequests skips them and only the rest are
                // re-sent.
                SendIndividualRequests(originalChunk, pendingRequests);
                return;
            }

            // Ids the server returned that were not in the chunk are still notified above but are
            // not counted here; only ids asked for and not returned are fetched again.
            var missedIds = originalChunk.Except(receivedIds).ToList();
            if (missedIds.Any())
            {
                UnityEngine.Debug.LogWarning($"[PermissionManager] Batch response was successful, but was missing results for {missedIds.Count} IDs. Requesting them individually.");
                SendIndividualRequests(missedIds, pendingRequests);
            }
        }

        /// <summary>
        /// Invokes all queued callbacks for a specific content ID and removes it from the pending list.
        /// </summary>
        private void NotifyCallbacks(System.Guid contentId, bool success, ContentPermissions permissions,
            Dictionary<System.Guid, List<QueuedRequestInfo>> pendingRequests)
        {
            // An id that is no longer pending was already answered, so a second result for it does
            // nothing.
            if (pendingRequests.TryGetValue(contentId, out var callbacks))
            {
                // Log before invoking if it's a failure
                if (!success)
                {
                    // The failure log names only the first caller; all callers for this id still
                    // get the result.
                    var firstRequest = callbacks.FirstOrDefault();
                    UnityEngine.Debug.LogError($"[PermissionManager] FINAL FAILURE: Request for '{firstRequest?.Name}' (ID: {contentId}) from caller '{firstRequest?.CallerMethod}' failed after all retries.");
                }

                foreach (var queuedInfo in callbacks)
                {
                    queuedInfo.Callback?.Invoke(success, permissions);
                }

                // Removal comes after all callbacks run, so a callback that queues the same id
                // again adds it to the new queue, not to this finished one.
                pendingRequests.Remove(contentId);
            }
        }

        /// <summary>
        /// Makes the child's tenant permission and user permissions match the parent's. Both
        /// lookups must succeed; if either fails nothing is changed and no error reaches the
        /// caller. The create and delete calls ignore their responses.
        /// </summary>
        public void TransferPermissions(System.Guid parent, System.Guid child)
        {
            // Get both parent and child  permissions
            GetAllPermissionsForContent(parent, "", (success, permissions) =>
            {
                if (success)
                {
                    // The child is looked up only after the parent's result arrives, so the two
                    // lookups always go in separate batches.
                    GetAllPermissionsForContent(child, "", (success2, permissions2) =>
                    {
                        if (success2)
                        {
                            // Compare apples to apples, user to user and tenant to tenant
                            // But if at the end something is changed due to mismatch, you want to know when something gets overwritten, but if nothing gets changed (already has correct permissions,..) DONT
                            // So do a check for existing permission if mismatch
                            // If mismatch, check user/tenant permission type
                            IPermission childTenantPermission;
                            IPermission parentTenantPermission;
                            
                            // Handle Tenant Permissions
                            bool hasChildTenant = permissions2.PermissionList.Any(x => x.Type == ContentPermissionType.Tenant);
                            bool hasParentTenant = permissions.PermissionList.Any(x => x.Type == ContentPermissionType.Tenant);

                            // Child has tenant permission, Parent does not have tenant permission => Delete child tenant permission
                            if(hasChildTenant && !hasParentTenant)
                            {
                                foreach (var perm in permissions2.PermissionList.Where(x => x.Type == ContentPermissionType.Tenant))
                                {
                                    // Every tenant permission on the child is deleted, not just
                                    // the first.
                                    SessionManager.Instance.WebClient.TenantContentPermissions_Delete(perm.PermissionId, (req, res) => { });
                                }
                            }
                            
                            // Child has no tenant permission, Parent does => Set new permission
                            else if (!hasChildTenant && hasParentTenant)
                            {
                                parentTenantPermission = permissions.PermissionList.First(x => x.Type == ContentPermissionType.Tenant);
                                
                                bool parentCanWrite = parentTenantPermission.CanWrite;
                                bool parentIsAdmin = parentTenantPermission.IsAdmin;
                                
                                // The new tenant permission is made for the current user's tenant,
                                // not for the tenant on the parent's permission.
                                SessionManager.Instance.WebClient.TenantContentPermissions_Create(parentCanWrite, parentIsAdmin, SessionManager.Instance.CurrentUserTenantId, child, (req, res) => { });
                            }

                            // Child has tenant permission, Parent does have tenant permission => Compare values, and update if needed
                            else if (hasChildTenant && hasParentTenant)
                            {
                                childTenantPermission = permissions2.PermissionList.First(x => x.Type == ContentPermissionType.Tenant);
                                
                                bool childCanWrite = childTenantPermission.CanWrite;
                                bool childIsAdmin = childTenantPermission.IsAdmin;
                                
                                parentTenantPermission = permissions.PermissionList.First(x => x.Type == ContentPermissionType.Tenant);
                                
                                bool parentCanWrite = parentTenantPermission.CanWrite;
                                bool parentIsAdmin = parentTenantPermission.IsAdmin;

                                // Only the first tenant permission on each side is compared; a
                                // create is sent only when CanWrite or IsAdmin differ.
                                if (childCanWrite != parentCanWrite || childIsAdmin != parentIsAdmin)
                                {
                                    SessionManager.Instance.WebClient.TenantContentPermissions_Create(parentCanWrite, parentIsAdmin, SessionManager.Instance.CurrentUserTenantId, child, (req, res) => { });
                                }
                            }
                            
                            
                            // Handle User Permissions (plural) 
                            // If child has no corresponding permission of user X=X then => create new
                            // If child has corresponding permission => compare values and update if needed
                            // if child has more permission than parent => delete

                            var childUserPermissions =
                                permissions2.PermissionList.Where(x => x.Type == ContentPermissionType.User);
                            // Both queries are lazy and are re-run over PermissionList at each Any
                            // and First call below.
                            var parentUserPermissions = permissions.PermissionList.Where(x => x.Type == ContentPermissionType.User);

                            foreach (var parentUserPermission in parentUserPermissions)
                            {
                                // Users are matched by OwnerId. A parent user with no match on the
                                // child gets a new permission with the parent's flags.
                                if (!childUserPermissions.Any(x => x.OwnerId == parentUserPermission.OwnerId))
                                {
                                    // child does not have corresponding permission
                                    SessionManager.Instance.WebClient.UserContentPermissions_Create(
                                        parentUserPermission.CanWrite,
                                        parentUserPermission.IsAdmin,
                                        parentUserPermission.OwnerId, child, (req, res) => { });
                                }
                                else
                                {
                                    var canWrite = parentUserPermission.CanWrite;
                                    var isAdmin = parentUserPermission.IsAdmin;

                                    var childCorrPermission =
                                        childUserPermissions.First(x => x.OwnerId == parentUserPermission.OwnerId);
                                    
                                    var childCanWrite = childCorrPermission.CanWrite;
                                    var childIsAdmin = childCorrPermission.IsAdmin;

                                    // An existing child permission is sent again through the
                                    // create call only when its flags differ from the parent's.
                                    if (childCanWrite != canWrite || childIsAdmin != isAdmin)
                                    {
                                        SessionManager.Instance.WebClient.UserContentPermissions_Create(canWrite,
                                            isAdmin, parentUserPermission.OwnerId, child, (req, res) => { });
                                    }
                                }
                            }

                            foreach (var childUserPermission in childUserPermissions)
                            {
                                // Any child user permission whose owner has no permission on the
                                // parent is deleted, so the child ends up with the same set of
                                // users as the parent.
                                if (!parentUserPermissions.Any(x => x.OwnerId == childUserPermission.OwnerId))
                                {
                                    SessionManager.Instance.WebClient.UserContentPermissions_Delete(
                                        childUserPermission.PermissionId, (req, res) => { });
                                }
                            }
                        }
                    });
                }
            });
        }

        /// <summary>
        /// result maps each content id, as a string parsed with Guid.Parse, to the permissions for
        /// that item.
        /// </summary>
        public class BatchPermissionsResponseModel
        {
            public Dictionary<string, PermissionDto[]> result { get; set; }
            public bool success { get; set; }
        }
    }
}
