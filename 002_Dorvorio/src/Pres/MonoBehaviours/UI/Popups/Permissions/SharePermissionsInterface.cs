/*
 * Runs a sharing panel that lists who can access one content object and lets the user queue
 * permission changes and then submit them. Init connects the search field, save button and loading
 * flag, and subscribes to the session's user list. SetPermissions then binds a permission loader
 * and content id, and SyncPermissions builds one row per loaded permission that matches a known
 * candidate. Adding, removing or re-levelling only records PendingPermissionChange entries, and
 * RefreshCanSave enables saving while changes exist and an admin would remain. Saving sends create
 * or delete requests for the content and every child id, and a successful main response clears
 * pending state and reloads permissions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using DG.Tweening;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.PermissionHandling;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Watchables;
using Dorvorio.IO.API;
using Dorvorio.Models.ApplicationSettings;
using Dorvorio.Models.Permissions;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using Michsky.UI.ModernUIPack;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Popups.Permissions
{
    /// <summary>
    /// Call Init once before any SetPermissions call, because Init subscribes to the session's user
    /// list, and SyncPermissions builds nothing until RefreshUsersList has filled the candidate
    /// list.
    /// </summary>
    public class SharePermissionsInterface : MonoBehaviour
    {
        /// <summary>
        /// Every listener here is added with += or AddListener, so each further call adds another
        /// full set of handlers. The users requested by GetUsers come back through OnUsersUpdated,
        /// which RefreshUsersList handles.
        /// </summary>
        public void Init()
        {
            SessionManager.Instance.OnUsersUpdated += RefreshUsersList; // It is fine that we don't unsubscribe (singleton)
            SessionManager.Instance.GetUsers();
            
            // Clicking the search field opens the results list. Typing filters it, and the clear
            // button empties the text and closes the list with a tween.
            _searchInput.EnsureComponent<ClickHandler>().OnClick += () =>
            {
                SetResultsListOpen(true);
            };
            _searchInput.onValueChanged.AddListener(FilterUsersList);
            _clearSearchButton.onClick.AddListener(()=>ClearSearchList(true));
            
            _saveButton.onClick.AddListener(SavePendingChanges);
            _isLoading.OnChanged += SetIsLoadingVisuals;
            // Sets the starting state directly: loading bar hidden, save area shown, failure text
            // hidden.
            SetIsLoadingVisuals(false);
            _permissionRequestFailedIndicator.gameObject.SetActive(false);
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }
        /// <summary>
        /// Changes only colours and styles and keeps no state, so it can run again at any time. The
        /// save hint uses the style's red at 75% alpha.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            _searchInput.StyleInputField(style, false);
            _clearSearchButton.SetSelectableColors(SelectableStyle.Icon);
            _availableShareItemsLayout.StyleTableView(style);
            _availableShareItemsLayout.GetComponent<Image>().color = style.UiMedium;
            _permissionRequestFailedIndicator.StyleText(TextType.Menu);
            _permissionsLayout.StyleTableView(style);
            _saveHintText.StyleText();
            _saveHintText.color = style.UiRed;
            _saveHintText.SetAlpha(0.75f);
            _saveButton.StyleButton(style, SelectableStyle.Active);
        }
        /// <summary>
        /// Clear runs first so that rows and pending changes from a previously shown object do not
        /// carry over. When allowInteraction is false, the search row is hidden here and the save
        /// button is hidden later by RefreshCanSave.
        /// </summary>
        public void SetPermissions(PermissionLoader permissionLoader, string objectName, Guid contentId, Guid[] childObjects, bool allowInteraction)
        {
            Clear();
            _allowInteraction = allowInteraction;
            _searchInput.transform.parent.gameObject.SetActive(allowInteraction);
            
            _permissionLoader = permissionLoader;
            _contentId = contentId;
            _childObjects = childObjects;
            
            OnObjectUpdated?.Invoke(objectName);
            // Loading stays on until SyncPermissions reaches SyncUsersAndPermissions or a
            // main-object request returns in OnPermissionUpdated.
            _isLoading.Value = true;
            
            _permissionLoader.OnPermissionsLoaded += SyncPermissions;
            // Cached permissions are synced at once only when they are loaded, the list is
            // non-empty and candidates already exist. If candidates are missing, RefreshUsersList
            // syncs when they arrive, and loading stays on until then. If the permissions are not
            // loaded or the list is empty, Refresh is requested and OnPermissionsLoaded calls
            // SyncPermissions.
            if (permissionLoader.HasPermissionsLoaded && permissionLoader.Permissions.PermissionList.Count > 0)
            {
                if (_availableUsersUiModels.Count > 0)
                {
                    SyncPermissions();
                }
            }
            else
            {
                _permissionLoader.Refresh();
            }
            
            // Rebuilds the layout now so that hiding or showing the search row takes effect in
            // this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(RectTransformExtensions.RectTr(this));
        }
        
        /// <summary>
        /// Drives SetIsLoadingVisuals through OnChanged, which swaps the loading bar and the save
        /// area.
        /// </summary>
        private readonly BoolWatchable _isLoading = new BoolWatchable();
        /// <summary>
        /// When false the panel is read-only: the search row and save button are hidden, and synced
        /// rows are built with interaction off.
        /// </summary>
        private bool _allowInteraction;
        /// <summary>
        /// Raised with the object's name near the start of every SetPermissions call.
        /// </summary>
        public event Action<string> OnObjectUpdated;
        private PermissionLoader _permissionLoader;
        private Guid _contentId;
        /// <summary>
        /// Every create or delete request made for the content id is also sent once for each id in
        /// this array.
        /// </summary>
        private Guid[] _childObjects;

        [SerializeField] private TMP_InputField _searchInput;
        [SerializeField] private Button _clearSearchButton;
        [SerializeField] private PermissionLayout _availableShareItemsLayout;
        [SerializeField] private FadeableElement _searchPermissionListFader;
        [Space]
        [SerializeField] private PermissionLayout _permissionsLayout;
        [SerializeField] private TMP_Text _permissionRequestFailedIndicator;
        [Space]
        [SerializeField] private UIManagerProgressBarLoop _loadingBar;
        [SerializeField] private RectTransform _saveUi;
        [SerializeField] private TMP_Text _saveHintText;
        [SerializeField] private Button _saveButton;
        
        /// <summary>
        /// SetResultsListOpen returns early when the list is already in the requested state, so
        /// clearing a closed list only empties the text. ClearPendingChanges passes tween false to
        /// close the list instantly.
        /// </summary>
        private void ClearSearchList(bool tween)
        {
            _searchInput.text = string.Empty;
            SetResultsListOpen(false, tween);
        }
        /// <summary>
        /// Matching is a lowercase substring test on Name or SecondaryInfo, and blank or
        /// whitespace-only text matches everyone. For example "ann" matches the Name "Joanna". Each
        /// changed IsVisibleByFiltering value fires DirtyAvailableUsersLayout through the
        /// subscription made in RefreshUsersList.
        /// </summary>
        private void FilterUsersList(string text)
        {
            var empty = text.IsNullOrWhitespace();
            var lower = text.ToLower();

            bool Match(IPermissionInfo user) => empty 
                || user.SecondaryInfo.ToLower().Contains(lower)
                || user.Name.ToLower().Contains(lower);

            foreach (var model in _availableUsersUiModels)
            {
                model.IsVisibleByFiltering.Value = Match(model.PermissionTemplate);
            }
        }
        /// <summary>
        /// Starts as true so that the first close request, made from Clear, is not skipped by the
        /// early return.
        /// </summary>
        private bool _resultListQueuedOpen = true;
        
        /// <summary>
        /// Opening scales the list to 1 and closing scales it to 0.9, over 0.2 s or instantly when
        /// tween is false. The fader either fades or switches at once to match.
        /// </summary>
        private void SetResultsListOpen(bool open, bool tween = true)
        {
            if (_resultListQueuedOpen == open)
            {
                return;
            }
            
            _resultListQueuedOpen = open;
            _availableShareItemsLayout.RectTr
               .DOScale(Vector3.one * (open ? 1f : 0.9f), tween ? .2f : 0f);
            if (tween)
            {
                _searchPermissionListFader.SetVisible(open);
            }
            else
            {
                _searchPermissionListFader.SetActiveImmediate(open);
            }
            
            // While the list is open, a click outside it closes it again. That handler is
            // registered only when this object is active in the hierarchy.
            if (open && gameObject.activeInHierarchy)
            {
                InputHandler.Instance.SetClickOutside(() => SetResultsListOpen(false), _availableShareItemsLayout.RectTr);
            }
        }
        private bool HasPendingChanges => _pendingChanges.Count > 0;

        /// <summary>
        /// The button shows only in interactive mode and is enabled only when changes are pending
        /// and HasAdmins holds. For example, queuing removal of the only admin drops the admin
        /// count to 0, which disables saving and shows "Need at least one admin".
        /// </summary>
        private void RefreshCanSave()
        {
            _saveButton.gameObject.SetActive(_allowInteraction);

            var hasAdmin = HasAdmins();

            _saveButton.interactable = HasPendingChanges && hasAdmin;
            // The hint appears only when the panel is interactive and a permission list exists;
            // otherwise it is blanked.
            if (_allowInteraction && _permissionLoader.Permissions.PermissionList != null)
            {
                _saveHintText.text = hasAdmin ? string.Empty : "Need at least one admin";
            }
            else
            {
                _saveHintText.text = string.Empty;
            }
        }
        /// <summary>
        /// The candidate list is rebuilt from scratch each time: one entry per user, then the
        /// current tenant. The public entry is added when the tenant id is 1. Old models are
        /// dropped and the new ones are wired so that Add and Remove go through
        /// SetUserPendingAdded.
        /// </summary>
        private void RefreshUsersList(List<DorvorioUserInfo> users)
        {
            _availableUsersUiModels.Clear();
            _availableUsersUiModels.AddRange(users.Select(u => new PermissionItemUiModel(new UserPermissionInfo(u))));
            _availableUsersUiModels.Add(new PermissionItemUiModel(new TenantPermissionInfo(SessionManager.Instance.CurrentUserTenantId, SessionManager.Instance.CurrentUserTenantName)));
            if (SessionManager.Instance.CurrentUserTenantId == 1)
            {
                // Global
                _availableUsersUiModels.Add(new PermissionItemUiModel(new PublicPermissionInfo()));   
            }

            foreach (var model in _availableUsersUiModels)
            {
                // Candidates created here are new objects, so each one gets this subscription
                // once. A filter change on any of them schedules a single deferred layout rebuild.
                model.IsVisibleByFiltering.OnValueChanged += DirtyAvailableUsersLayout;
                
                // Candidates never show a level dropdown; the level is picked on the row in the
                // permissions list.
                model.ShowShareDropdown.Value = false;

                model.OnAdd = () =>
                {
                    SetUserPendingAdded(model.PermissionTemplate, true);
                };

                model.OnRemove = () =>
                {
                    SetUserPendingAdded(model.PermissionTemplate, false);
                };
            }

            DirtyAvailableUsersLayout();

            // Re-syncing lets the rows built for existing permissions attach to the newly created
            // candidate models.
            if (_permissionLoader != null && _permissionLoader.HasPermissionsLoaded)
            {
                SyncPermissions();
            }
        }

        /// <summary>
        /// Finds a queued new-share entry by its PermissionInfo, so entries for existing
        /// permissions are never matched here. With ensureInList true it returns the existing entry
        /// or creates one at View level and hooks RefreshCanSave. With false it removes any match
        /// and refreshes the save state, then returns null.
        /// </summary>
        private PendingPermissionChange SetHasPendingUserPermission(IPermissionInfo user, bool ensureInList)
        {
            var existing = _pendingChanges.FirstOrDefault(c => c.PermissionInfo != null && c.PermissionInfo.Equals(user));
            if (ensureInList)
            {
                if (existing != null)
                {
                    return existing;
                }
                
                existing = new PendingPermissionChange(user, ShareLevel.View);
                existing.OnAnyChange += RefreshCanSave;
                _pendingChanges.Add(existing);
                return existing;
            }

            if (existing != null)
            {
                _pendingChanges.Remove(existing);
            }
            RefreshCanSave();
            return null;
        }

        /// <summary>
        /// Queues a level change for an already loaded permission. A stored level of Edit changed
        /// to Admin adds an entry at Admin. A later change back to Edit finds that entry and sets
        /// its level to Edit.
        /// </summary>
        private void SetPendingShareLevel(IPermission permission, ShareLevel share)
        {
            var emptyPending = new PendingPermissionChange(permission, share);
            // List.Remove uses PendingPermissionChange.Equals, so it drops an entry only when its
            // permission, Remove flag and current level all equal those of the new one.
            if (GetShareLevel(permission) == share)
            {
                _pendingChanges.Remove(emptyPending);
            }

            var pending = _pendingChanges.FirstOrDefault(c => c.Permission?.Equals(permission) ?? false);
            if (pending != null)
            {
                // Changing the level of an existing entry raises that entry's OnAnyChange and so
                // refreshes the save state.
                pending.ShareLevel.Value = share;
            }
            else
            {
                _pendingChanges.Add(emptyPending);
            }
            emptyPending.OnAnyChange += RefreshCanSave;
            
            RefreshCanSave();
        }
        
        /// <summary>
        /// Candidate share targets from the session user list, plus tenant and optional public
        /// entries. Search filters this list.
        /// </summary>
        private readonly List<PermissionItemUiModel> _availableUsersUiModels = new List<PermissionItemUiModel>();
        
        /// <summary>
        /// Rows for permissions that already exist on the content, keyed by permission and filled
        /// only by SyncPermissions.
        /// </summary>
        private readonly Dictionary<IPermission, PermissionItemUiModel> _activePermissionUiModels = new Dictionary<IPermission, PermissionItemUiModel>();
        
        /// <summary>
        /// Existing permissions whose removal is queued, so that a second removal request does not
        /// queue them twice.
        /// </summary>
        private readonly Dictionary<IPermission, PendingPermissionChange> _pendingEditedPermissions = new Dictionary<IPermission, PendingPermissionChange>();
        /// <summary>
        /// Rows for shares added in this session that do not exist on the server yet, keyed by the
        /// chosen candidate.
        /// </summary>
        private readonly Dictionary<IPermissionInfo, PermissionItemUiModel> _pendingNewPermissionModels = new Dictionary<IPermissionInfo, PermissionItemUiModel>();
        /// <summary>
        /// The exact set of operations SavePendingChanges sends, and the input to HasPendingChanges
        /// and HasAdmins.
        /// </summary>
        private readonly List<PendingPermissionChange> _pendingChanges = new List<PendingPermissionChange>();

        /// <summary>
        /// One queued operation. The constructor used decides which target is set: Permission for
        /// editing or removing an existing permission, PermissionInfo for creating a new share. The
        /// other stays null. A Remove value of true means delete, and ShareLevel holds the level to
        /// write otherwise.
        /// </summary>
        private class PendingPermissionChange : IEquatable<PendingPermissionChange>
        {
            public readonly IPermission Permission;
            public readonly IPermissionInfo PermissionInfo;
            public readonly BoolWatchable Remove = new BoolWatchable();
            public readonly SWatchable<ShareLevel> ShareLevel;

            /// <summary>
            /// Raised whenever Remove or ShareLevel changes value. Owners hook RefreshCanSave to
            /// it.
            /// </summary>
            public Action OnAnyChange;

            public PendingPermissionChange(IPermission permission, ShareLevel share)
            {
                Permission = permission;
                ShareLevel = new SWatchable<ShareLevel>(share);
                
                SubscribeAnyChange();
            }
            
            public PendingPermissionChange(IPermissionInfo permissionInfo, ShareLevel share)
            {
                PermissionInfo = permissionInfo;
                ShareLevel = new SWatchable<ShareLevel>(share);
                
                SubscribeAnyChange();
            }

            private void SubscribeAnyChange()
            {
                Remove.OnValueChanged += () => { OnAnyChange?.Invoke(); };
                ShareLevel.OnValueChanged += () => { OnAnyChange?.Invoke(); };
            }

            /// <summary>
            /// Equality covers both targets and the current values of the mutable Remove and
            /// ShareLevel. So two entries stop being equal once one's level changes, which matters
            /// for List.Remove and Contains.
            /// </summary>
            public bool Equals(PendingPermissionChange other)
            {
                if (other is null)
                {
                    return false;
                }

                if (ReferenceEquals(this, other))
                {
                    return true;
                }

                return Equals(Permission, other.Permission) && Equals(PermissionInfo, other.PermissionInfo) && Remove.Value == other.Remove.Value && ShareLevel.Value == other.ShareLevel.Value;
            }

            public override bool Equals(object obj)
            {
                if (obj is null)
                {
                    return false;
                }

                if (ReferenceEquals(this, obj))
                {
                    return true;
                }

                if (obj.GetType() != GetType())
                {
                    return false;
                }

                return Equals((PendingPermissionChange) obj);
            }

            /// <summary>
            /// Hashes the same four parts as Equals. The unchecked block lets the multiply wrap on
            /// overflow instead of throwing in a checked context.
            /// </summary>
            public override int GetHashCode()
            {
                unchecked
                {
                    var hashCode = Permission != null ? Permission.GetHashCode() : 0;
                    hashCode = (hashCode * 397) ^ (PermissionInfo != null ? PermissionInfo.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ Remove.Value.GetHashCode();
                    hashCode = (hashCode * 397) ^ (int) ShareLevel.Value;
                    return hashCode;
                }
            }
        }
        
        /// <summary>
        /// Handles Add or Remove on a candidate, or Remove on a newly added row. Adding a user with
        /// no existing permission queues (info, View), creates a new row marked Added and marks the
        /// candidate Added. Removing undoes all three.
        /// </summary>
        private void SetUserPendingAdded(IPermissionInfo info, bool isAdded)
        {
            var addedState = isAdded? AddedState.Added : AddedState.PendingRemoved;

            var pendingChange = SetHasPendingUserPermission(info, isAdded);

            // When the candidate already has a loaded permission row, that row's state is set, and
            // the existing permission's removal is queued on remove or cancelled on add.
            if (TryGetActivePermissionItemByUser(info, out var uiModel))
            {
                addedState = isAdded? AddedState.Added : AddedState.PendingRemoved;
                uiModel.AddedState.Value = addedState;
                // Removing queues the removal of the existing permission; adding again restores it.
                if (TryGetActivePermissionByPermissionInfo(info, out var permission))
                {
                    SetPermissionStatePending(permission, !isAdded);
                }
            }
            
            if (isAdded)
            {
                // A new row is created only when the candidate has neither an existing-permission
                // row nor a pending new row. Level changes on that row are written into the
                // pending change captured above.
                if (!_pendingNewPermissionModels.ContainsKey(info) && uiModel == null)
                {
                    var newModel = new PermissionItemUiModel(info);
                    newModel.AddedState.Value = AddedState.Added;
                    newModel.ShowShareDropdown.Value = true;
                    newModel.ShareLevel.Value = ShareLevel.View;
                    newModel.OnRemove = () =>
                    {
                        SetUserPendingAdded(info, false);
                    };
                    newModel.ShareLevel.OnChanged = share =>
                    {
                        pendingChange.ShareLevel.Value = share;
                    };
                    _pendingNewPermissionModels.Add(info, newModel);
                }
            }
            else
            {
                _pendingNewPermissionModels.Remove(info);
            }

            // The matching candidate in the search list mirrors the same added state so that its
            // button shows correctly.
            var userModel = _availableUsersUiModels.FirstOrDefault(m => m.PermissionTemplate.Equals(info));
            if (userModel != null)
            {
                userModel.AddedState.Value = addedState;
            }
            
            RefreshCanSave();
            DirtyPermissionsLayout();
        }

        /// <summary>
        /// Queues or cancels deletion of an existing permission. The permission must have a row in
        /// _activePermissionUiModels; otherwise the dictionary indexer throws KeyNotFoundException.
        /// </summary>
        private void SetPermissionStatePending(IPermission permission, bool pendingRemoved)
        {
            // A removal is queued once per permission, at its current level and with Remove set to
            // true.
            if (pendingRemoved && !_pendingEditedPermissions.ContainsKey(permission))
            {
                var toRemove = new PendingPermissionChange(permission, GetShareLevel(permission));
                _pendingChanges.Add(toRemove);
                _pendingEditedPermissions.Add(permission, toRemove);
                _activePermissionUiModels[permission].AddedState.Value = AddedState.PendingRemoved;
                // Remove is set before OnAnyChange is hooked, so this assignment triggers no
                // refresh; RefreshCanSave runs explicitly at the end instead.
                toRemove.Remove.Value = true;

                toRemove.OnAnyChange += RefreshCanSave;
            }
            if (!pendingRemoved)
            {
                // Restoring drops the first queued entry for this permission, whether it is the
                // removal or a level edit, and marks the row Added again.
                var pending = _pendingChanges.FirstOrDefault(p => p.Permission != null && p.Permission.Equals(permission));
                _pendingChanges.Remove(pending);
                _pendingEditedPermissions.Remove(permission);
                var uiModel = _activePermissionUiModels[permission];
                uiModel.AddedState.Value = AddedState.Added;
            }

            if (TryGetAddedUserModelByPermission(permission, out var model))
            {
                model.AddedState.Value = pendingRemoved ? AddedState.PendingRemoved : AddedState.Added;
            }

            // Re-copies each row's state onto its candidate so that both lists agree after the
            // change.
            SyncUsersAndPermissions();
            RefreshCanSave();
        }
        
        /// <summary>
        /// Does nothing until candidates exist, because rows are built only for permissions that
        /// map to a candidate. RefreshUsersList calls this again once they arrive. Every call first
        /// discards all pending changes and rows.
        /// </summary>
        private void SyncPermissions()
        {
            if (_availableUsersUiModels.Count == 0)
            {
                return;
            }
            
            ClearPendingChanges();

            foreach (var permission in _permissionLoader.Permissions.PermissionList)
            {
                if (TryGetAddedUserModelByPermission(permission, out var model))
                {
                    // A row's OnAdd and OnRemove restore or queue deletion of this permission. Its
                    // dropdown queues a level change through SetPendingShareLevel.
                    var uiModel = new PermissionItemUiModel(permission, model.PermissionTemplate, _allowInteraction);
                    uiModel.AddedState.Value = AddedState.Added;
                    uiModel.ShowShareDropdown.Value = true;
                    uiModel.ShareLevel.Value = GetShareLevel(permission);
                    uiModel.OnAdd = () =>
                    {
                        SetPermissionStatePending(permission, pendingRemoved: false);
                    };
                    uiModel.OnRemove = () =>
                    {
                        SetPermissionStatePending(permission, pendingRemoved: true);
                    };
                    uiModel.ShareLevel.OnChanged = share =>
                    {
                        SetPendingShareLevel(permission, share);
                    };

                    // The candidate is marked Added and shows the permission's current level, so
                    // the search list shows who already has access.
                    model.AddedState.Value = AddedState.Added;
                    model.ShareLevel.Value = GetShareLevel(permission);

                    _activePermissionUiModels.Add(permission, uiModel);   
                }
            }

            SyncUsersAndPermissions();
            RefreshCanSave();
            DirtyPermissionsLayout();
            DirtyAvailableUsersLayout();
        }

        /// <summary>
        /// Also ends the loading state, since it runs at the end of every sync. Each permission's
        /// row AddedState is copied onto the candidate it maps to.
        /// </summary>
        private void SyncUsersAndPermissions()
        {
            _isLoading.Value = false;

            if (_permissionLoader.Permissions.PermissionList is not null)
            {
                foreach (var p in _permissionLoader.Permissions.PermissionList)
                {
                    if (TryGetAddedUserModelByPermission(p, out var permissionAddedUi) && _activePermissionUiModels.Any() && _activePermissionUiModels.ContainsKey(p))
                    {
                        var activeUiModel = _activePermissionUiModels[p];
                        permissionAddedUi.AddedState.Value = (AddedState) activeUiModel.AddedState;
                    }
                }
            }
        }
        
        /// <summary>
        /// Matches on owner id and permission type and takes the first match. It returns false when
        /// nothing matches or the permission list is null.
        /// </summary>
        private bool TryGetActivePermissionByPermissionInfo(IPermissionInfo permissionInfo, out IPermission permission)
        {
            permission = _permissionLoader.Permissions.PermissionList?.FirstOrDefault(p => p.OwnerId.Equals(permissionInfo.OwnerId) && p.Type == permissionInfo.Type);
            return permission != null;
        }

        /// <summary>
        /// Returns the loaded permission's row for this candidate, or false with a null model when
        /// there is no permission or no row.
        /// </summary>
        private bool TryGetActivePermissionItemByUser(IPermissionInfo permissionInfo, out PermissionItemUiModel uiModel)
        {
            if (!TryGetActivePermissionByPermissionInfo(permissionInfo, out var permission))
            {
                uiModel = null;
                return false;
            }

            return _activePermissionUiModels.TryGetValue(permission, out uiModel);
        }

        /// <summary>
        /// Maps a permission to a candidate in three steps. First it looks for a candidate with the
        /// same owner id and type. Next it looks for a candidate whose owner id equals the
        /// permission's TenantId, found again by that tenant's name. Last, for public permissions,
        /// it makes a new standalone model that is not in the candidate list.
        /// </summary>
        private bool TryGetAddedUserModelByPermission(IPermission permission, out PermissionItemUiModel uiModel)
        {
            var matchingUser = _availableUsersUiModels.FirstOrDefault(m => 
                m.PermissionTemplate.OwnerId.Equals(permission.OwnerId)
                && m.PermissionTemplate.Type == permission.Type)?.PermissionTemplate;
            if (matchingUser == null)
            {
                // This step runs for any permission without a direct candidate match. For example,
                // a user permission for someone absent from the list maps to their tenant's
                // candidate when that tenant is listed.
                var matchingTenant = _availableUsersUiModels.FirstOrDefault(m => 
                    m.PermissionTemplate.OwnerId.Equals(permission.TenantId))?.PermissionTemplate;
                if (matchingTenant != null)
                {
                    uiModel = _availableUsersUiModels.FirstOrDefault(m => 
                        m.PermissionTemplate.Name == matchingTenant.Name);
                    return uiModel != null;
                }
                if (permission.Type == ContentPermissionType.Public)
                {
                    uiModel = new PermissionItemUiModel(permission, new PublicPermissionInfo(), false);
                    return true;
                }
                uiModel = null;
                return false;
            }
            uiModel = _availableUsersUiModels.FirstOrDefault(m => m.PermissionTemplate.Equals(matchingUser));
            return uiModel != null;
        }
        
        /// <summary>
        /// Each change starts its requests right away; loading is switched off by the first
        /// main-object response in OnPermissionUpdated.
        /// </summary>
        private void SavePendingChanges()
        {
            foreach (var change in _pendingChanges)
            {
                _isLoading.Value = true;
                ProcessPendingChange(change);
            }
        }

        /// <summary>
        /// Translates one pending change into web client calls for the content id and each child
        /// id. Child requests report to OnUpdatedChildPermission, which only logs.
        /// </summary>
        private void ProcessPendingChange(PendingPermissionChange change)
        {
            var client = SessionManager.Instance.WebClient;
            
            // Deletions use Permission, which SetPermissionStatePending sets. They pass the owner
            // id, except tenant deletion, which passes TenantId, and public deletion, which needs
            // no id.
            if (change.Remove)
            {
                if (change.Permission.Type.Equals(ContentPermissionType.User))
                {
                    client.UserContentPermissions_DeleteUserPermission(_contentId, change.Permission.OwnerId, OnPermissionUpdated);
                    foreach (var id in _childObjects)
                    {
                        client.UserContentPermissions_DeleteUserPermission(id, change.Permission.OwnerId, OnUpdatedChildPermission);
                    }
                }
                
                if (change.Permission.Type.Equals(ContentPermissionType.OrganizationUnit))
                {
                    client.OrganizationalUnitContentPermission_DeleteOrganizationUnitPermission(_contentId, change.Permission.OwnerId, OnPermissionUpdated);
                    foreach (var id in _childObjects)
                    {
                        client.OrganizationalUnitContentPermission_DeleteOrganizationUnitPermission(id, change.Permission.OwnerId, OnUpdatedChildPermission);
                    }
                }
                
                if (change.Permission.Type.Equals(ContentPermissionType.Role))
                {
                    client.RoleContentPermission_DeleteRolePermission(_contentId, change.Permission.OwnerId, OnPermissionUpdated);
                    foreach (var id in _childObjects)
                    {
                        client.RoleContentPermission_DeleteRolePermission(id, change.Permission.OwnerId, OnUpdatedChildPermission);
                    }
                }

                if (change.Permission.Type.Equals(ContentPermissionType.Tenant))
                {
                    client.TenantContentPermissions_DeleteTenantPermission(_contentId, change.Permission.TenantId, OnPermissionUpdated);
                    foreach (var id in _childObjects)
                    {
                        client.TenantContentPermissions_DeleteTenantPermission(id, change.Permission.TenantId, OnUpdatedChildPermission);
                    }
                }

                if (change.Permission.Type.Equals(ContentPermissionType.Public))
                {
                    client.PublicContentPermissions_Delete(_contentId, OnPermissionUpdated);
                    foreach (var id in _childObjects)
                    {
                        client.PublicContentPermissions_Delete(id, OnUpdatedChildPermission);
                    }
                }
            }
            else
            {
                // Levels map to flags: Admin gives write and persist, Edit gives write only, and
                // View gives neither. Public creation sends no flags at all.
                bool canPersist = change.ShareLevel.Value.Equals(ShareLevel.Admin);
                bool canWrite = change.ShareLevel.Value.Equals(ShareLevel.Edit) || change.ShareLevel.Value.Equals(ShareLevel.Admin);

                // New shares carry PermissionInfo, and the tenant's id is their OwnerId, so every
                // type passes OwnerId here.
                if (change.PermissionInfo != null)
                {
                    if (change.PermissionInfo.Type.Equals(ContentPermissionType.User))
                    {
                        client.UserContentPermissions_Create(canWrite, canPersist, change.PermissionInfo.OwnerId, _contentId, OnPermissionUpdated);
                        foreach (var id in _childObjects)
                        {
                            client.UserContentPermissions_Create(canWrite, canPersist, change.PermissionInfo.OwnerId, id, OnUpdatedChildPermission);
                        }
                    }
                    
                    if (change.PermissionInfo.Type.Equals(ContentPermissionType.OrganizationUnit))
                    {
                        client.OrganizationalUnitContentPermission_Create(canWrite, canPersist, change.PermissionInfo.OwnerId, _contentId, OnPermissionUpdated);
                        foreach (var id in _childObjects)
                        {
                            client.OrganizationalUnitContentPermission_Create(canWrite, canPersist, change.PermissionInfo.OwnerId, id, OnUpdatedChildPermission);
                        }
                    }
                    
                    if (change.PermissionInfo.Type.Equals(ContentPermissionType.Role))
                    {
                        client.RoleContentPermission_Create(canWrite, canPersist, change.PermissionInfo.OwnerId, _contentId, OnPermissionUpdated);
                        foreach (var id in _childObjects)
                        {
                            client.RoleContentPermission_Create(canWrite, canPersist, change.PermissionInfo.OwnerId, id, OnUpdatedChildPermission);
                        }
                    }

                    if (change.PermissionInfo.Type.Equals(ContentPermissionType.Tenant))
                    {
                        client.TenantContentPermissions_Create(canWrite, canPersist, change.PermissionInfo.OwnerId, _contentId, OnPermissionUpdated);
                        foreach (var id in _childObjects)
                        {
                            client.TenantContentPermissions_Create(canWrite, canPersist, change.PermissionInfo.OwnerId, id, OnUpdatedChildPermission);
                        }
                    }

                    if (change.PermissionInfo.Type.Equals(ContentPermissionType.Public))
                    {
                        client.PublicContentPermissions_Create(_contentId, OnPermissionUpdated);
                        foreach (var id in _childObjects)
                        {
                            client.PublicContentPermissions_Create(id, OnUpdatedChildPermission);
                        }
                    }
                }
                
                // Level edits on existing permissions are re-sent as creates with the new flags.
                // Tenant permissions pass TenantId instead of OwnerId.
                if (change.Permission != null)
                {
                    if (change.Permission.Type.Equals(ContentPermissionType.User))
                    {
                        _isLoading.Value = true;
                        client.UserContentPermissions_Create(canWrite, canPersist, change.Permission.OwnerId, _contentId, OnPermissionUpdated);
                        foreach (var id in _childObjects)
                        {
                            client.UserContentPermissions_Create(canWrite, canPersist, change.Permission.OwnerId, id, OnUpdatedChildPermission);
                        }
                    }
                    
                    if (change.Permission.Type.Equals(ContentPermissionType.OrganizationUnit))
                    {
                        _isLoading.Value = true;
                        client.OrganizationalUnitContentPermission_Create(canWrite, canPersist, change.Permission.OwnerId, _contentId, OnPermissionUpdated);
                        foreach (var id in _childObjects)
                        {
                            client.OrganizationalUnitContentPermission_Create(canWrite, canPersist, change.Permission.OwnerId, id, OnUpdatedChildPermission);
                        }
                    }
                    
                    if (change.Permission.Type.Equals(ContentPermissionType.Role))
                    {
                        _isLoading.Value = true;
                        client.RoleContentPermission_Create(canWrite, canPersist, change.Permission.OwnerId, _contentId, OnPermissionUpdated);
                        foreach (var id in _childObjects)
                        {
                            client.RoleContentPermission_Create(canWrite, canPersist, change.Permission.OwnerId, id, OnUpdatedChildPermission);
                        }
                    }

                    if (change.Permission.Type.Equals(ContentPermissionType.Tenant))
                    {
                        _isLoading.Value = true;
                        client.TenantContentPermissions_Create(canWrite, canPersist, change.Permission.TenantId, _contentId, OnPermissionUpdated);
                        foreach (var id in _childObjects)
                        {
                            client.TenantContentPermissions_Create(canWrite, canPersist, change.Permission.TenantId, id, OnUpdatedChildPermission);
                        }
                    }

                    if (change.Permission.Type.Equals(ContentPermissionType.Public))
                    {
                        _isLoading.Value = true;
                        client.PublicContentPermissions_Create(_contentId, OnPermissionUpdated);
                        foreach (var id in _childObjects)
                        {
                            client.PublicContentPermissions_Create(id, OnUpdatedChildPermission);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loading ends even when the request fails, and pending changes are then kept. On success
        /// the pending state is discarded and the loader reloads, which leads back to
        /// SyncPermissions. With several changes, each successful response triggers its own reload.
        /// </summary>
        private void OnPermissionUpdated(HTTPRequest req, HTTPResponse res)
        {
            _isLoading.Value = false;
            
            if (!res.IsNonNullAndSuccess())
            {
                return;
            }
            
            ClearPendingChanges();
            _permissionLoader.Refresh();
        }

        /// <summary>
        /// Only successful child responses are logged; failed ones produce no output.
        /// </summary>
        private void OnUpdatedChildPermission(HTTPRequest req, HTTPResponse res)
        {
            if (res.IsNonNullAndSuccess())
            {
                PlatformSpecificCodeSwitcher.Log("Successfully updated permission for child object.", false);
            }
        }

        /// <summary>
        /// Starts from the number of loaded admin permissions. It subtracts one for each pending
        /// change on an admin that removes it or sets a non-Admin level, and adds one for each new
        /// share at Admin. For example, 2 admins with one removal gives 1, which is true. Removing
        /// both gives 0, which is false unless a new Admin share brings it back to 1.
        /// </summary>
        private bool HasAdmins()
        {
            // With no loaded list there are no known admins, so saving stays disabled.
            if (_permissionLoader.Permissions == null || _permissionLoader.Permissions.PermissionList == null)
            {
                return false;
            }
            
            var admins = _permissionLoader.Permissions.PermissionList.Where(p => p.IsAdmin).ToArray();
            var count = admins.Length;
            foreach (var change in _pendingChanges)
            {
                if (change.Permission != null)
                {
                    if (admins.Contains(change.Permission) && ((ShareLevel) change.ShareLevel != ShareLevel.Admin || change.Remove.Value))
                    {
                        count--;
                    }
                }
                else if (change.PermissionInfo != null)
                {
                    if ((ShareLevel) change.ShareLevel == ShareLevel.Admin)
                    {
                        count++;
                    }
                }
            }
            
            return count > 0;
        }

        /// <summary>
        /// Defers the rebuild to the next frame through InputHandler under a fixed id. This lets
        /// filtering and syncing mark the layout many times without rebuilding it each time.
        /// </summary>
        private void DirtyAvailableUsersLayout()
        {
            InputHandler.Instance.CallNextFrameId("SharePopup_RefreshAvailableUsersLayout", RefreshAvailableUsersLayout);
        }

        /// <summary>
        /// Shows only candidates that pass the current filter, sorted by name.
        /// </summary>
        private void RefreshAvailableUsersLayout()
        {
            _availableShareItemsLayout.InitLayout(_availableUsersUiModels.Where(m => m.IsVisibleByFiltering).OrderBy(u => u.PermissionTemplate.Name));
        }
        
        private void DirtyPermissionsLayout()
        {
            InputHandler.Instance.CallNextFrameId("SharePopup_RefreshPermissionsLayout", RefreshPermissionsLayout);
        }
        
        /// <summary>
        /// The permissions list combines the existing-permission rows and the pending new rows,
        /// with duplicates removed by Union, sorted by name. The count and owner ids are logged
        /// each time.
        /// </summary>
        private void RefreshPermissionsLayout()
        {
            var uiModel = _activePermissionUiModels.Values.Union(_pendingNewPermissionModels.Values).OrderBy(u => u.PermissionTemplate.Name).ToArray();
            var ownerIds = string.Join("\n", uiModel.Select(m => m.PermissionTemplate.OwnerId));
            Debug.Log($"RefreshPermissionsLayout: {uiModel.Length}\n{ownerIds}");
            _permissionsLayout.InitLayout(uiModel);
        }

        /// <summary>
        /// The loading bar and save area are always opposite. Starting a load also hides any
        /// failure text.
        /// </summary>
        private void SetIsLoadingVisuals(bool isLoading)
        {
            _loadingBar.gameObject.SetActive(isLoading);
            _saveUi.gameObject.SetActive(!isLoading);

            if (isLoading)
            {
                _permissionRequestFailedIndicator.gameObject.SetActive(false);
            }
        }
        
        /// <summary>
        /// Closes the results list with a tween and drops all pending state. The candidate list is
        /// kept so that a later SetPermissions can sync immediately.
        /// </summary>
        public void Clear()
        {
            SetResultsListOpen(false);
            ClearPendingChanges();
        }
        
        /// <summary>
        /// Resets everything tied to the current permissions: rows, queued changes, candidate row
        /// events, the search text and the permissions layout. SyncPermissions and
        /// OnPermissionUpdated rely on it before rebuilding.
        /// </summary>
        private void ClearPendingChanges()
        {
            _activePermissionUiModels.Clear();
            _pendingChanges.Clear();
            _pendingNewPermissionModels.Clear();
            _pendingEditedPermissions.Clear();
            
            foreach (var model in _availableUsersUiModels)
            {
                model.ClearUsersListEvents();
            }
            
            ClearSearchList(false);
            _permissionsLayout.ClearLayout();
        }

        /// <summary>
        /// Admin takes precedence over write. A permission with IsAdmin true and CanWrite false
        /// still reads as Admin, and one with neither reads as View.
        /// </summary>
        private static ShareLevel GetShareLevel(IPermission permission)
        {
            if (permission.IsAdmin)
            {
                return ShareLevel.Admin;
            }
            
            if (permission.CanWrite)
            {
                return ShareLevel.Edit;
            }

            return ShareLevel.View;
        }
    }
}
