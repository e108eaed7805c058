// Stand-in for EGIS.ShapeFileLib (Esri shapefile reader), written from this project's calls.
namespace EGIS.ObjectModels
{
    /// <summary>
    /// A named value picked from a map feature.
    /// </summary>
    public class NameGeoValue
    {
        /// <summary>The value as text.</summary>
        public string Value { get; set; }
    }
}
