// Stand-in for GeoJSON.Net (GeoJSON objects read and written through Newtonsoft.Json), written from this project's calls.
using GeoJSON.Net.Converters;
using Newtonsoft.Json;

namespace GeoJSON.Net.Geometry
{
    /// <summary>
    /// A single position.
    /// </summary>
    [JsonConverter(typeof(GeometryConverter))]
    public class Point : GeoJSONObject, IGeometryObject
    {
        /// <summary>
        /// Creates the point at a position.
        /// </summary>
        public Point(IPosition coordinates)
        {
            Coordinates = coordinates;
        }

        /// <inheritdoc />
        public override GeoJSONObjectType Type => GeoJSONObjectType.Point;

        /// <summary>
        /// The position.
        /// </summary>
        public IPosition Coordinates { get; }
    }
}
