/*
 * Enumerates the value types a feature flag can hold: boolean, number, string or JSON.
 */
namespace Dorvorio.Shared.Models.Internal.FeatureFlags;

public enum FeatureFlagValueType
{
    Boolean,
    Number,
    String,
    Json,
}
