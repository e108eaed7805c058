// Stand-in for GeoJSON.Net (GeoJSON objects read and written through Newtonsoft.Json), written from this project's calls.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GeoJSON.Net.Converters;
using Newtonsoft.Json;

namespace GeoJSON.Net.Geometry
{
    /// <summary>
    /// A set of lines.
    /// </summary>
    [JsonConverter(typeof(GeometryConverter))]
    public class MultiLineString : GeoJSONObject, IGeometryObject
    {
        /// <summary>
        /// Creates the MultiLineString from its lines.
        /// </summary>
        public MultiLineString(IEnumerable<LineString> coordinates)
        {
            Coordinates = new ReadOnlyCollection<LineString>(coordinates.ToList());
        }

        /// <inheritdoc />
        public override GeoJSONObjectType Type => GeoJSONObjectType.MultiLineString;

        /// <summary>
        /// The lines.
        /// </summary>
        public ReadOnlyCollection<LineString> Coordinates { get; }
    }
}
