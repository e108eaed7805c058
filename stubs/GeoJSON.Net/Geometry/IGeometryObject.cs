// Stand-in for GeoJSON.Net (GeoJSON objects read and written through Newtonsoft.Json), written from this project's calls.
namespace GeoJSON.Net.Geometry
{
    /// <summary>
    /// A GeoJSON geometry.
    /// </summary>
    public interface IGeometryObject
    {
        /// <summary>The geometry's type.</summary>
        GeoJSONObjectType Type { get; }
    }
}
