// Stand-in for GeoJSON.Net (GeoJSON objects read and written through Newtonsoft.Json), written from this project's calls.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GeoJSON.Net.Converters;
using Newtonsoft.Json;

namespace GeoJSON.Net.Geometry
{
    /// <summary>
    /// A set of points.
    /// </summary>
    [JsonConverter(typeof(GeometryConverter))]
    public class MultiPoint : GeoJSONObject, IGeometryObject
    {
        /// <summary>
        /// Creates the MultiPoint from its points.
        /// </summary>
        public MultiPoint(IEnumerable<Point> coordinates)
        {
            Coordinates = new ReadOnlyCollection<Point>(coordinates.ToList());
        }

        /// <inheritdoc />
        public override GeoJSONObjectType Type => GeoJSONObjectType.MultiPoint;

        /// <summary>
        /// The points.
        /// </summary>
        public ReadOnlyCollection<Point> Coordinates { get; }
    }
}
