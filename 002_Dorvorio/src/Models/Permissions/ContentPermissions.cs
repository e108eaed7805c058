/*
 * Works out what the session's current user may do with a piece of content, starting from an array
 * of permission DTOs. The constructor wraps each DTO in a Permission. It then computes IsAdmin and
 * CanWrite once, matching tenant-type entries against the session's current tenant id and
 * user-type entries against the current user id. ShareLevel is derived from those two flags, and
 * equality compares the flags plus the contents of the permission list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.PermissionHandling;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models.API.Permissions;

namespace Dorvorio.Models.Permissions
{
    public class ContentPermissions : IContentPermissions, IEquatable<ContentPermissions>
    {
        public bool IsAdmin { get; }
        public bool CanWrite { get; }
        /// <summary>
        /// Picks the highest level the flags allow: Admin, then Edit, then View. For example,
        /// IsAdmin false and CanWrite true gives Edit.
        /// </summary>
        public ShareLevel ShareLevel
        {
            get
            {
                if (IsAdmin)
                {
                    return ShareLevel.Admin;
                }

                if (CanWrite)
                {
                    return ShareLevel.Edit;
                }

                return ShareLevel.View;
            }
        }

        public List<IPermission> PermissionList { get; }

        /// <summary>
        /// permissionDtos must not be null, since foreach over a null array throws. An empty array
        /// leaves both flags false, which gives ShareLevel View.
        /// </summary>
        public ContentPermissions(PermissionDto[] permissionDtos)
        {
            PermissionList = new List<IPermission>();
            foreach (var dto in permissionDtos)
            {
                var permission = new Permission(dto);
                PermissionList.Add(permission);
            }

            // The flags are computed once, from the session at construction time, and are not
            // refreshed if the session's user or tenant later changes.
            IsAdmin = GotAdminPermission();
            // Admin implies write, so the write check only runs when admin was not found.
            CanWrite = IsAdmin || GotWritePermission();
        }

        private bool GotAdminPermission()
        {
            // A tenant-type entry grants admin only if its TenantId equals the session's current
            // tenant id; otherwise the check falls through to user-type entries.
            if (PermissionList.Any(x => x.Type == ContentPermissionType.Tenant))
            {
                if (PermissionList.Where(x => x.Type == ContentPermissionType.Tenant)
                    .Any(x => x.TenantId == Dorvorio.Core.Managers.AppManagers.SessionManager.Instance.CurrentUserTenantId && x.IsAdmin))
                {
                    return true;
                }
            }

            // A user-type entry grants admin when its OwnerId is the current user's id and it is
            // marked admin.
            return PermissionList.Any(x =>
                x.Type == ContentPermissionType.User &&
                x.OwnerId == Dorvorio.Core.Managers.AppManagers.SessionManager.Instance.CurrentUserInfo.UserId && x.IsAdmin);
        }

        /// <summary>
        /// Uses the same two-step match as GotAdminPermission, tenant entries first and then the
        /// user's own entries, but tests CanWrite instead of IsAdmin.
        /// </summary>
        private bool GotWritePermission()
        {
            if (PermissionList.Any(x => x.Type == ContentPermissionType.Tenant))
            {
                if (PermissionList.Where(x => x.Type == ContentPermissionType.Tenant)
                    .Any(x => x.TenantId == Dorvorio.Core.Managers.AppManagers.SessionManager.Instance.CurrentUserTenantId && x.CanWrite))
                {
                    return true;
                }
            }

            return PermissionList.Any(x =>
                x.Type == ContentPermissionType.User
                && x.OwnerId == Dorvorio.Core.Managers.AppManagers.SessionManager.Instance.CurrentUserInfo.UserId && x.CanWrite);
        }

        public bool Equals(ContentPermissions other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Two instances are equal when both flags match and EqualsCollection reports the
            // permission lists equal.
            return this.IsAdmin == other.IsAdmin 
                && this.CanWrite == other.CanWrite 
                && this.PermissionList.EqualsCollection(other.PermissionList);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((ContentPermissions) obj);
        }

        /// <summary>
        /// Only the flags feed the hash, so equal instances always hash alike. Instances with
        /// different lists but the same flags collide, and there are just four possible values.
        /// </summary>
        public override int GetHashCode()
        {
            return (IsAdmin.GetHashCode() * 397) ^ CanWrite.GetHashCode();
        }

        /// <summary>
        /// Reports the permission count rather than the entries themselves.
        /// </summary>
        public override string ToString()
        {
            return $"IsAdmin: {IsAdmin}, CanWrite: {CanWrite}, Permissions.Count: {PermissionList.Count}";
        }
    }
}
