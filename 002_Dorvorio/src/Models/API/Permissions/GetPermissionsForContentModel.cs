using Dorvorio.Shared.Models.API;

namespace Dorvorio.Models.API.Permissions
{
    /// <summary>
    /// The API envelope of the permission grants on one content.
    /// </summary>
    public class GetPermissionsForContentModel : DorvorioApiResponseEnvelope<PermissionDto[]>
    {
    }
}
