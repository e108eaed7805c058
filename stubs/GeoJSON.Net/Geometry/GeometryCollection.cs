// Stand-in for GeoJSON.Net (GeoJSON objects read and written through Newtonsoft.Json), written from this project's calls.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GeoJSON.Net.Converters;
using Newtonsoft.Json;

namespace GeoJSON.Net.Geometry
{
    /// <summary>
    /// A set of geometries of any type (the "geometries" member).
    /// </summary>
    [JsonConverter(typeof(GeometryConverter))]
    public class GeometryCollection : GeoJSONObject, IGeometryObject
    {
        /// <summary>
        /// Creates the collection from its geometries.
        /// </summary>
        public GeometryCollection(IEnumerable<IGeometryObject> geometries)
        {
            Geometries = new ReadOnlyCollection<IGeometryObject>(geometries.ToList());
        }

        /// <inheritdoc />
        public override GeoJSONObjectType Type => GeoJSONObjectType.GeometryCollection;

        /// <summary>
        /// The geometries.
        /// </summary>
        public ReadOnlyCollection<IGeometryObject> Geometries { get; }
    }
}
