// Stand-in for GeoJSON.Net (GeoJSON objects read and written through Newtonsoft.Json), written from this project's calls.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GeoJSON.Net.Converters;
using Newtonsoft.Json;

namespace GeoJSON.Net.Geometry
{
    /// <summary>
    /// A polygon: its outer ring first, then its holes.
    /// </summary>
    [JsonConverter(typeof(GeometryConverter))]
    public class Polygon : GeoJSONObject, IGeometryObject
    {
        /// <summary>
        /// Creates the Polygon from its rings (outer ring first).
        /// </summary>
        public Polygon(IEnumerable<LineString> coordinates)
        {
            Coordinates = new ReadOnlyCollection<LineString>(coordinates.ToList());
        }

        /// <inheritdoc />
        public override GeoJSONObjectType Type => GeoJSONObjectType.Polygon;

        /// <summary>
        /// The rings (outer ring first).
        /// </summary>
        public ReadOnlyCollection<LineString> Coordinates { get; }
    }
}
