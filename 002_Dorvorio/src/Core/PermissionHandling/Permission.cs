using System;
using Dorvorio.Models.API.Permissions;
using Dorvorio.Models.Permissions;

namespace Dorvorio.Core.PermissionHandling
{
    /// <summary>
    /// A permission grant read from the API. Equal when the grant id, owner and type match.
    /// </summary>
    public class Permission : IPermission, IEquatable<Permission>
    {
        public Guid PermissionId { get; }
        public Guid ContentId { get; }
        public ContentPermissionType Type { get; }
        public long OwnerId { get; }
        public int TenantId { get; }
        public bool CanWrite { get; }
        public bool IsAdmin { get; }
        /// <summary>True while a change to this grant is being saved.</summary>
        public Dorvorio.Core.Watchables.Watchable<bool> IsLoading { get; } = new Dorvorio.Core.Watchables.Watchable<bool>(false);

        /// <summary>
        /// The dto's numeric type follows the order of ContentPermissionType's API numbering:
        /// 0 user, 1 organisation unit, 2 role, 3 tenant, 4 public.
        /// </summary>
        public Permission(PermissionDto dto)
        {
            PermissionId = dto.id;
            ContentId = dto.contentId;
            Type = dto.type switch
            {
                0 => ContentPermissionType.User,
                1 => ContentPermissionType.OrganizationUnit,
                2 => ContentPermissionType.Role,
                3 => ContentPermissionType.Tenant,
                _ => ContentPermissionType.Public
            };
            OwnerId = dto.ownerId;
            TenantId = dto.tenantId;
            CanWrite = dto.canWrite;
            IsAdmin = dto.isAdmin;
        }

        public bool Equals(Permission other)
        {
            if (other is null) return false;
            return PermissionId.Equals(other.PermissionId) && OwnerId == other.OwnerId && Type == other.Type;
        }

        public override bool Equals(object obj) => obj is Permission p && Equals(p);

        public override int GetHashCode() => HashCode.Combine(PermissionId, OwnerId, (int)Type);
    }
}
