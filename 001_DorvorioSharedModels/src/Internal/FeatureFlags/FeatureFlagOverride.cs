/*
 * Raw JSON override value for one flag, with its last-update time and author, serialized under
 * camelCase names through JsonProperty.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Dorvorio.Shared.Models.Internal.FeatureFlags
{
    public sealed class FeatureFlagOverride
    {
        [JsonProperty("value")]
        public JToken Value { get; set; }

        [JsonProperty("lastUpdatedAt")]
        public DateTime? LastUpdatedAt { get; set; }

        [JsonProperty("lastUpdatedBy")]
        public string? LastUpdatedBy { get; set; }
    }
}
