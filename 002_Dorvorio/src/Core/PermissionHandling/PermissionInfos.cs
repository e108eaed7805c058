using System;
using Dorvorio.Models.ApplicationSettings;
using Dorvorio.Models.Permissions;

namespace Dorvorio.Core.PermissionHandling
{
    /// <summary>
    /// Base of the permission templates offered for sharing; two are equal when they name the same
    /// owner of the same kind.
    /// </summary>
    public abstract class PermissionInfoBase : IPermissionInfo, IEquatable<IPermissionInfo>
    {
        public abstract string Name { get; }
        public virtual string SecondaryInfo => string.Empty;
        /// <summary>The picture shown beside the name; none unless a kind provides one.</summary>
        public virtual UnityEngine.Sprite Image => null;
        public abstract long OwnerId { get; }
        public abstract ContentPermissionType Type { get; }

        public bool Equals(IPermissionInfo other) => other != null && OwnerId == other.OwnerId && Type == other.Type;
        public override bool Equals(object obj) => obj is IPermissionInfo other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(OwnerId, Type);
    }

    /// <summary>Sharing with one user, shown with the user's e-mail.</summary>
    public class UserPermissionInfo : PermissionInfoBase
    {
        private readonly DorvorioUserInfo _user;

        public UserPermissionInfo(DorvorioUserInfo user)
        {
            _user = user;
        }

        public override string Name => _user.Name;
        public override string SecondaryInfo => _user.EmailAddress;
        public override long OwnerId => _user.UserId;
        public override ContentPermissionType Type => ContentPermissionType.User;
    }

    /// <summary>Sharing with a whole tenant (organisation).</summary>
    public class TenantPermissionInfo : PermissionInfoBase
    {
        private readonly long _tenantId;
        private readonly string _tenantName;

        public TenantPermissionInfo(long tenantId, string tenantName)
        {
            _tenantId = tenantId;
            _tenantName = tenantName;
        }

        public override string Name => _tenantName;
        public override long OwnerId => _tenantId;
        public override ContentPermissionType Type => ContentPermissionType.Tenant;
    }

    /// <summary>Sharing with everyone.</summary>
    public class PublicPermissionInfo : PermissionInfoBase
    {
        public override string Name => "Public";
        public override long OwnerId => 0;
        public override ContentPermissionType Type => ContentPermissionType.Public;
    }
}
