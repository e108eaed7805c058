/*
 * Enumerates whether a feature flag document applies globally or to one tenant.
 */
namespace Dorvorio.Shared.Models.Internal.FeatureFlags;

public enum FeatureFlagDocumentScope
{
    Global,
    Tenant,
}
