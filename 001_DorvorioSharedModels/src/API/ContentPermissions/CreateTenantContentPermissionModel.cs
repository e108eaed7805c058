using System;

namespace Dorvorio.Shared.Models.API.ContentPermissions
{
    /// <summary>
    /// Request to grant one tenant rights on a content item.
    /// </summary>
    public class CreateTenantContentPermissionModel
    {
        public bool canWrite;
        public bool isAdmin;
        /// <summary>
        /// This is a private field, so Newtonsoft does not serialize it by default and the tenant
        /// id is missing from the JSON.
        /// </summary>
        private int tenantId;
        public Guid contentId;

        public CreateTenantContentPermissionModel(bool canWrite, bool isAdmin, int tenantId, Guid contentId)
        {
            this.canWrite = canWrite;
            this.isAdmin = isAdmin;
            this.tenantId = tenantId;
            this.contentId = contentId;
        }
    }
}
