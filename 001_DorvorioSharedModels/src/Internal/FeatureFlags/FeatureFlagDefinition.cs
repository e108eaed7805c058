/*
 * Serializable description of one feature flag: its value type, a JSON default, and descriptive
 * and audit fields.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Dorvorio.Shared.Models.Internal.FeatureFlags
{
    public sealed class FeatureFlagDefinition
    {
        /// <summary>
        /// Left out of Newtonsoft.Json serialization, so a deserialized definition has no Name
        /// until code sets it.
        /// </summary>
        [JsonIgnore]
        public string Name { get; set; }

        public FeatureFlagValueType ValueType { get; set; }
        public JToken DefaultValue { get; set; }

        public string? Description { get; set; }
        public string? Owner { get; set; }

        public bool IsArchived { get; set; }

        public DateTime? CreatedAt { get; set; }
        public string? CreatedBy { get; set; }
    }
}
