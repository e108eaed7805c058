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

        /// <summary>
        /// True when the first and last positions are the same.
        /// </summary>
        public bool IsClosed()
        {
            if (Coordinates.Count == 0) return false;
            var first = Coordinates[0];
            var last = Coordinates[Coordinates.Count - 1];
            return first.Latitude == last.Latitude && first.Longitude == last.Longitude && first.Altitude == last.Altitude;
        }

        /// <summary>
        /// True for a closed line of at least four positions (a ring of a polygon).
        /// </summary>
        public bool IsLinearRing()
        {
            return Coordinates.Count >= 4 && IsClosed();
        }
    }
}
