using System;
using Dorvorio.Models.Permissions;

namespace Dorvorio.Core.PermissionHandling
{
    /// <summary>
    /// One permission grant on a content: the party it is for and what it allows.
    /// </summary>
    public interface IPermission
    {
        /// <summary>The grant's id, used to delete it.</summary>
        Guid PermissionId { get; }
        Guid ContentId { get; }
        ContentPermissionType Type { get; }
        /// <summary>The user, organisation unit or role id, by type.</summary>
        long OwnerId { get; }
        int TenantId { get; }
        bool CanWrite { get; }
        bool IsAdmin { get; }
    }

    /// <summary>
    /// A party a content can be shared with (user, organisation unit, role, tenant or everyone).
    /// </summary>
    public interface IPermissionInfo
    {
        string Name { get; }
        /// <summary>Extra text shown under the name and searched with it, e.g. an e-mail.</summary>
        string SecondaryInfo { get; }
        long OwnerId { get; }
        ContentPermissionType Type { get; }
        /// <summary>The picture shown beside the name; null for none.</summary>
        UnityEngine.Sprite Image { get; }
    }

    /// <summary>
    /// Anything whose permissions are loaded through a PermissionLoader.
    /// </summary>
    public interface IPermissionObject
    {
        PermissionLoader PermissionLoader { get; }
    }
}
