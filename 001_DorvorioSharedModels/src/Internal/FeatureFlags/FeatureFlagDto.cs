using System;
using System.Collections.Generic;

namespace Dorvorio.Shared.Models.Internal.FeatureFlags
{
    /// <summary>
    /// Document-based feature flags storage.
    ///
    /// Notes:
    /// - One document per scope context (global / tenant / user) - decision made by document's stored contentId.
    /// </summary>
    public class FeatureFlagDto
    {
        /// <summary>
        /// Computed with no setter, so it is written to JSON but any stored value is ignored on
        /// read.
        /// </summary>
        public string ContentType => ContentTypeConstants.FeatureFlag;
        public string? ContentId { get; set; }

        public FeatureFlagDocumentScope Scope { get; set; }

        /// <summary>
        /// Optional: for Scope == Global, tenant owning the global document.
        /// </summary>
        public int? OverrideTenantId { get; set; }

        /// <summary>
        /// Key: flag name (case-insensitive recommended).
        /// </summary>
        public Dictionary<string, FeatureFlagDefinition> Flags { get; set; }

        /// <summary>
        /// Key: flag name
        /// Value: per-overrideId value
        /// </summary>
        public Dictionary<string, FeatureFlagOverride> Overrides { get; set; }

        /// <summary>
        /// Nothing in this type fills it; it stays null until a writer sets it.
        /// </summary>
        public DateTime? LastUpdatedAt { get; set; }
        public string? LastUpdatedBy { get; set; }
    }
}
