using System;
using System.Collections.Generic;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Watchables;
using Dorvorio.Models.Permissions;

namespace Dorvorio.Core.PermissionHandling
{
    /// <summary>
    /// Loads and holds the current user's permissions on one content through the
    /// PermissionManager, which batches the requests of a frame.
    /// </summary>
    public class PermissionLoader
    {
        private readonly Guid _contentId;
        private readonly string _name;
        private readonly List<Action<IContentPermissions>> _pendingCallbacks = new List<Action<IContentPermissions>>();

        /// <summary>The last permissions loaded, or null before the first load.</summary>
        public IContentPermissions Permissions { get; private set; }

        public bool HasPermissionsLoaded { get; private set; }
        public bool PermissionLoadingFailed { get; private set; }
        public readonly BoolWatchable IsLoadingPermissions = new BoolWatchable();

        /// <summary>Raised with the permissions each time a load succeeds.</summary>
        public event Action<IContentPermissions> OnGotPermissions;
        /// <summary>Raised after each successful load, after OnGotPermissions.</summary>
        public event Action OnPermissionsLoaded;
        public event Action OnPermissionLoadingFailed;

        public PermissionLoader(Guid contentId, string name)
        {
            _contentId = contentId;
            _name = name;
        }

        /// <summary>
        /// Asks the API again for the permissions. A refresh while one is running is dropped.
        /// </summary>
        public void Refresh()
        {
            if (IsLoadingPermissions.Value)
                return;
            IsLoadingPermissions.Value = true;
            Singleton<PermissionManager>.Instance.GetAllPermissionsForContent(_contentId, _name, OnLoaded, nameof(Refresh));
        }

        /// <summary>
        /// Calls back at once when loaded, otherwise after the load that this starts.
        /// </summary>
        public void GetPermissions(Action<IContentPermissions> callback)
        {
            if (HasPermissionsLoaded)
            {
                callback?.Invoke(Permissions);
                return;
            }

            if (callback != null)
                _pendingCallbacks.Add(callback);
            Refresh();
        }

        private void OnLoaded(bool success, IContentPermissions permissions)
        {
            IsLoadingPermissions.Value = false;
            if (!success)
            {
                PermissionLoadingFailed = true;
                OnPermissionLoadingFailed?.Invoke();
                return;
            }

            PermissionLoadingFailed = false;
            Permissions = permissions;
            HasPermissionsLoaded = true;
            var pending = _pendingCallbacks.ToArray();
            _pendingCallbacks.Clear();
            foreach (var callback in pending)
                callback(permissions);
            OnGotPermissions?.Invoke(permissions);
            OnPermissionsLoaded?.Invoke();
        }
    }
}
