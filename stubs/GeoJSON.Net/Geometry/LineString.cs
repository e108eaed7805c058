// Stand-in for GeoJSON.Net (GeoJSON objects read and written through Newtonsoft.Json), written from this project's calls.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GeoJSON.Net.Converters;
using Newtonsoft.Json;

namespace GeoJSON.Net.Geometry
{
    /// <summary>
    /// A line through two or more positions; a closed one is a ring of a polygon.
    /// </summary>
    [JsonConverter(typeof(GeometryConverter))]
    public class LineString : GeoJSONObject, IGeometryObject
    {
        /// <summary>
        /// Creates the LineString from its positions, in order.
        /// </summary>
        public LineString(IEnumerable<IPosition> coordinates)
        {
            Coordinates = new ReadOnlyCollection<IPosition>(coordinates.ToList());
        }

        /// <inheritdoc />
        public override GeoJSONObjectType Type => GeoJSONObjectType.LineString;

        /// <summary>
        /// The positions, in order.
        /// </summary>
        public ReadOnlyCollection<IPosition> Coordinates { get; }
    }
}
