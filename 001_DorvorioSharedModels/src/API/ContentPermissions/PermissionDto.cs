/*
 * A content permission as returned by the API: write and admin flags, the content and tenant, and
 * a numeric type.
 */
namespace Dorvorio.Shared.Models.API.ContentPermissions
{
    public class PermissionDto
    {
        public string id { get; set; }
        public bool canWrite { get; set; }
        public bool isAdmin { get; set; }
        public string contentId { get; set; }
        public int type { get; set; }
        public int tenantId { get; set; }
    }
}
