using Dorvorio.Core.PermissionHandling;
using Dorvorio.Shared.Models.ProductionProfiles;

namespace Dorvorio.Core.Portfolio
{
    /// <summary>
    /// A production profile set with the user's permissions on it, which start loading at once.
    /// </summary>
    public class PermissionProfileSet : IPermissionObject
    {
        public ProfileSet ProfileSet { get; }
        public PermissionLoader PermissionLoader { get; }

        public PermissionProfileSet(ProfileSet profileSet)
        {
            ProfileSet = profileSet;
            PermissionLoader = new PermissionLoader(profileSet.ContentId, profileSet.Name);
            PermissionLoader.Refresh();
        }
    }
}
