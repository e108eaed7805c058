using Dorvorio.Core.PermissionHandling;
using Dorvorio.Shared.Models.Generic.Assets.Ownership;

namespace Dorvorio.Core.Ownership
{
    /// <summary>
    /// An ownership set with the user's permissions on it. The permissions start loading at once
    /// unless the set is new and not in the cloud yet.
    /// </summary>
    public class PermissionOwnershipSet : IPermissionObject
    {
        public OwnershipSet OwnershipSet { get; }
        public PermissionLoader PermissionLoader { get; }

        public PermissionOwnershipSet(OwnershipSet ownershipSet, bool isNew)
        {
            OwnershipSet = ownershipSet;
            PermissionLoader = new PermissionLoader(ownershipSet.ContentId, ownershipSet.Name);
            if (!isNew)
                PermissionLoader.Refresh();
        }
    }
}
