// Stand-in for GeoJSON.Net (GeoJSON objects read and written through Newtonsoft.Json), written from this project's calls.
namespace GeoJSON.Net.Geometry
{
    /// <summary>
    /// A position: latitude, longitude and an optional altitude.
    /// </summary>
    public interface IPosition
    {
        /// <summary>The latitude (y).</summary>
        double Latitude { get; }

        /// <summary>The longitude (x).</summary>
        double Longitude { get; }

        /// <summary>The altitude (z), null when the position has two coordinates.</summary>
        double? Altitude { get; }
    }
}
