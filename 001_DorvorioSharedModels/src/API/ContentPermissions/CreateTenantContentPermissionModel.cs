using System;
using Newtonsoft.Json;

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
        /// This is a private field, so it is marked for Newtonsoft to include the tenant
        /// id in the JSON.
        /// </summary>
        [JsonProperty]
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
