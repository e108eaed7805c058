// Stand-in for GeoJSON.Net (GeoJSON objects read and written through Newtonsoft.Json), written from this project's calls.
using System.Collections.Generic;
using GeoJSON.Net.Converters;
using GeoJSON.Net.Geometry;
using Newtonsoft.Json;

namespace GeoJSON.Net.Feature
{
    /// <summary>
    /// A geometry with its properties and an optional id.
    /// </summary>
    public class Feature : GeoJSONObject
    {
        private IDictionary<string, object> _properties = new Dictionary<string, object>();

        /// <summary>
        /// Creates a feature; null properties give an empty set.
        /// </summary>
        public Feature(IGeometryObject geometry, IDictionary<string, object> properties = null, string id = null)
        {
            Geometry = geometry;
            Id = id;
            Properties = properties;
        }

        [JsonConstructor]
        private Feature()
        {
        }

        /// <inheritdoc />
        public override GeoJSONObjectType Type => GeoJSONObjectType.Feature;

        /// <summary>
        /// The feature's id, if any.
        /// </summary>
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public string Id { get; private set; }

        /// <summary>
        /// The geometry, null for a feature without one.
        /// </summary>
        [JsonProperty("geometry", NullValueHandling = NullValueHandling.Include)]
        [JsonConverter(typeof(GeometryConverter))]
        public IGeometryObject Geometry { get; private set; }

        /// <summary>
        /// The properties by name; never null.
        /// </summary>
        [JsonProperty("properties")]
        public IDictionary<string, object> Properties
        {
            get => _properties;
            private set => _properties = value ?? new Dictionary<string, object>();
        }
    }
}
