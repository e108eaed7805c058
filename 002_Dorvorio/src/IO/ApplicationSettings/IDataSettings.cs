using Dorvorio.Core.Search;
using Dorvorio.Pres.MapObjects.Tags;
using GeoJSON.Net.Feature;

namespace Dorvorio.IO.ApplicationSettings
{
    /// <summary>
    /// The signed-in user's data kept in the cloud: search history, tags, custom polygons and
    /// rulers.
    /// </summary>
    public interface IDataSettings
    {
        ISearchHistory SearchHistory { get; set; }
        MapObjectTag[] MapObjectTags { get; set; }
        Feature[] CustomPolygons { get; set; }
        Feature[] LinearRulers { get; set; }
        Feature[] RadiusRulers { get; set; }
    }
}
