/*
 * Holds the state for one row of a permission list: the permission, its template and watchable
 * values that a row view can subscribe to. The template-only constructor chains into the full one
 * with a null permission and interaction allowed. ClearUsersListEvents drops the data-updated
 * callback and the listeners on all four watchables, but leaves OnAdd and OnRemove set.
 */
using Dorvorio.Core.PermissionHandling;
using Dorvorio.Core.Watchables;
using System;

namespace Dorvorio.Pres.MonoBehaviours.UI.Popups.Permissions
{
    public class PermissionItemUiModel
    {
        public IPermission Permission { get; }
        public IPermissionInfo PermissionTemplate { get; }
        public Action OnDataUpdated;
        public Action OnAdd;
        public Action OnRemove;
        public readonly bool AllowInteraction;

        public PermissionItemUiModel(IPermissionInfo template) : this(null, template, true)
        {
        }

        public readonly SWatchable<AddedState> AddedState =
            new SWatchable<AddedState>();

        public readonly BoolWatchable ShowShareDropdown =
            new BoolWatchable();

        public readonly SWatchable<ShareLevel> ShareLevel =
            new SWatchable<ShareLevel>();

        /// <summary>
        /// Starts true, so a row stays visible until a filter sets it false.
        /// </summary>
        public readonly BoolWatchable IsVisibleByFiltering =
            new BoolWatchable(true);

        public PermissionItemUiModel(IPermission permission, IPermissionInfo permissionInfo, bool allowInteraction)
        {
            Permission = permission;
            PermissionTemplate = permissionInfo;
            AllowInteraction = allowInteraction;
        }

        public void ClearUsersListEvents()
        {
            OnDataUpdated = null;
            AddedState.RemoveAllListeners();
            ShowShareDropdown.RemoveAllListeners();
            ShareLevel.RemoveAllListeners();
            IsVisibleByFiltering.RemoveAllListeners();
        }
    }
}
