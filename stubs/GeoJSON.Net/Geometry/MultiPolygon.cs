// Stand-in for GeoJSON.Net (GeoJSON objects read and written through Newtonsoft.Json), written from this project's calls.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GeoJSON.Net.Converters;
using Newtonsoft.Json;

namespace GeoJSON.Net.Geometry
{
    /// <summary>
    /// A set of polygons.
    /// </summary>
    [JsonConverter(typeof(GeometryConverter))]
    public class MultiPolygon : GeoJSONObject, IGeometryObject
    {
        /// <summary>
        /// Creates the MultiPolygon from its polygons.
        /// </summary>
        public MultiPolygon(IEnumerable<Polygon> coordinates)
        {
            Coordinates = new ReadOnlyCollection<Polygon>(coordinates.ToList());
        }

        /// <inheritdoc />
        public override GeoJSONObjectType Type => GeoJSONObjectType.MultiPolygon;

        /// <summary>
        /// The polygons.
        /// </summary>
        public ReadOnlyCollection<Polygon> Coordinates { get; }
    }
}
