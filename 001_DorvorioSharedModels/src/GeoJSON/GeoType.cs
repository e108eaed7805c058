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
    /// A collection of features (its icon); added last so no value changes.
    /// </summary>
    FeatureCollection
}
