/*
 * Defines the ways content can be shared and the permission view of one item: admin and write
 * flags, its permission list and its share level.
 */
using System.Collections.Generic;
using Dorvorio.Core.PermissionHandling;

namespace Dorvorio.Models.Permissions
{
    public enum ContentPermissionType
    {
		User,
        Tenant,
        OrganizationUnit,
        Role,
        Public
    }
    
    public interface IContentPermissions
    {
        bool IsAdmin { get; }
        bool CanWrite { get; }

        List<IPermission> PermissionList { get; }
        ShareLevel ShareLevel { get; }
    }
}
