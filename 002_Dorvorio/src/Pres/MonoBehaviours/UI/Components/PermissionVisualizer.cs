/*
 * Colors an Image by how a piece of content is shared: yellow for private, blue for shared and
 * green for public. An overlay pattern marks admins, and a tooltip states the sharing level and
 * the user's privilege. Init moves the OnGotPermissions subscription from the previous permission
 * object to the new one, applies the theme, and can ask the loader to refresh. It then applies the
 * permissions the loader already holds. SetVisualizerType turns those permissions into _type, the
 * admin and edit flags, the tooltip and the colors, and hides the whole GameObject when they are
 * null. OnDestroy calls Init(null) to drop the subscription.
 */
using Dorvorio.Core.PermissionHandling;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Tooltip;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Models.Permissions;
using Dorvorio.Startup;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    public class PermissionVisualizer : MonoBehaviour
    {
        private Image _graphic;
        private Image Graphic => _graphic ?? (_graphic = GetComponent<Image>());

        /// <summary>
        /// Defaults to Private, so the color shown before any permissions arrive is the private
        /// one.
        /// </summary>
        private PermissionVisualizeType _type;
        private IPermissionObject _permission;
        private bool _isAdmin;
        private bool _canEdit;
        
        private IUiStyle _style;

        private bool _isDestroyed;
        
        /// <summary>
        /// The previous object's handler is removed first, so a reused visualizer only reacts to
        /// the current permission object.
        /// </summary>
        public void Init(IPermissionObject permissions, bool refreshPermission = true)
        {
            if (_permission != null)
            {
                _permission.PermissionLoader.OnGotPermissions -= SetVisualizerType;
            }

            if (permissions != null)
            {
                permissions.PermissionLoader.OnGotPermissions += SetVisualizerType;
            }
            
            _permission = permissions;
            
            // SetTheme runs before any permissions are applied, so _style is always set by the
            // time SetVisualizerColor reads it.
            SetTheme(ApplicationSettings.Theme.UiStyle);
            
            if (permissions != null)
            {
                if (refreshPermission)
                {
                    RefreshPermissions();
                }
                
                // Applies the permissions already cached on the loader; later loads come in
                // through the OnGotPermissions handler.
                SetVisualizerType(permissions.PermissionLoader.Permissions);
            }
        }

        public void SetTheme(IUiStyle style)
        {
            _style = style;
            
            Graphic.type = Image.Type.Sliced;
            SetVisualizerColor();
        }

        /// <summary>
        /// The share pattern sprite appears only for admins and is drawn sliced; the tint comes
        /// from _type.
        /// </summary>
        private void SetVisualizerColor()
        {
            Graphic.sprite = _isAdmin ? _style.UiIcons.SharePattern : null;
            Graphic.color = _type switch
            {
                PermissionVisualizeType.Private => _style.UiYellow,
                PermissionVisualizeType.Shared => _style.UiBlue,
                PermissionVisualizeType.Public => _style.UiGreen,
                _ => throw new System.ArgumentOutOfRangeException()
            };
        }
        
        public void RefreshPermissions()
        {
            _permission?.PermissionLoader.Refresh();
        }

        /// <summary>
        /// After destruction, a late callback only logs and unsubscribes through Init(null).
        /// </summary>
        private void SetVisualizerType(IContentPermissions permissions)
        {
            if (_isDestroyed)
            {
                Debug.LogError("Trying to call SetVisualizerType after being destroyed");
                Init(null);
                return;
            }
            
            bool validPermission = permissions != null;
            
            // Null permissions hide the whole GameObject; valid ones make it active again.
            gameObject.SetActive(validPermission);
            if (!validPermission)
            {
                return;
            }
            
            _isAdmin = permissions.IsAdmin;
            _canEdit = permissions.CanWrite;
            
            _type = GetVisualizeType(permissions);
            
            Graphic.rectTransform.SetTooltip(TooltipState.PointToRectTransform(GetTooltip(), Graphic.rectTransform, Alignment.Left));
            SetVisualizerColor();
        }
        
        /// <summary>
        /// The first Public entry decides at once. Otherwise, more than one User entry or any
        /// Tenant, OrganizationUnit or Role entry means Shared. For example, two User entries give
        /// Shared, and a single User entry or an empty list gives Private. Any other permission
        /// type throws.
        /// </summary>
        private PermissionVisualizeType GetVisualizeType(IContentPermissions permissions)
        {
            int usersCount = 0;
            bool containsRole = false;
            
            foreach (IPermission permission in permissions.PermissionList)
            {
                if (permission.Type == ContentPermissionType.Public)
                {
                    return PermissionVisualizeType.Public;
                }
                else if (permission.Type == ContentPermissionType.User)
                {
                    usersCount++;
                }
                else if (permission.Type is ContentPermissionType.Tenant or ContentPermissionType.OrganizationUnit or ContentPermissionType.Role)
                {
                    containsRole = true;
                }
                else if (permission.Type == ContentPermissionType.Public)
                {
                    return PermissionVisualizeType.Public;
                }
                else
                {
                    throw new System.ArgumentOutOfRangeException();
                }
            }
            
            if (usersCount > 1 | containsRole)
            {
                return PermissionVisualizeType.Shared;
            }

            return PermissionVisualizeType.Private;
        }
        
        private string GetTooltip()
        {
            return _type switch
            {
                PermissionVisualizeType.Private => $"Only accessible to you.{IsAdminText()}",
                PermissionVisualizeType.Shared => $"Shared with multiple users or your organization.{IsAdminText()}",
                PermissionVisualizeType.Public => $"Public data.{IsAdminText()}",
                _ => throw new System.ArgumentOutOfRangeException()
            };
        }
        
        /// <summary>
        /// Admin outranks write: a user with both gets the admin line.
        /// </summary>
        private string IsAdminText()
        {
            if (_isAdmin)
            {
                return "\nYou have admin privileges.";
            }

            if (_canEdit)
            {
                return "\nYou have edit/write privileges.";
            }
            
            return "\nYou have read-only privileges.";
        }
        
        [UsedImplicitly]
        private void OnDestroy()
        {
            // The flag is set before Init(null), so any handler that still fires knows this object
            // is gone.
            _isDestroyed = true;
            Init(null);
        }
        
        private enum PermissionVisualizeType
        {
            Private,
            Shared,
            Public
        }
    }
}
