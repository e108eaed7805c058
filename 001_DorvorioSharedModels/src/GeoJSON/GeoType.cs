namespace Dorvorio.Shared.Models.GeoJson;

/// <summary>
/// None is last, so default(GeoType) is Point rather than None.
/// </summary>
public enum GeoType
{
    Point,
    Line,
    Polygon,
    None,

    /// <summary>
    /// A single feature and a collection of features (their icons); added last so no value changes.
    /// </summary>
    Feature,
    FeatureCollection
}
