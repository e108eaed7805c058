using System;

namespace Dorvorio.Core.Portfolio
{
    /// <summary>
    /// One ownership set in a saved portfolio view: its id and whether it is used.
    /// </summary>
    public class OwnershipSetSettings
    {
        public Guid SetId { get; }
        public bool IsActive { get; }

        public OwnershipSetSettings(Guid setId, bool isActive)
        {
            SetId = setId;
            IsActive = isActive;
        }
    }
}
