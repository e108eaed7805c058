/*
 * Flag values for one tenant. Flags starts as an empty dictionary, so it is not null by default.
 */
using System.Collections.Generic;

namespace Dorvorio.Shared.Models.Internal.FeatureFlags
{
    public class GetMyFeatureFlagsDto
    {
        public int TenantId { get; set; }
        public Dictionary<string, object> Flags { get; set; } = new();
    }
}
