// Stand-in for GeoJSON.Net (GeoJSON objects read and written through Newtonsoft.Json), written from this project's calls.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GeoJSON.Net.Feature
{
    /// <summary>
    /// A list of features.
    /// </summary>
    public class FeatureCollection : GeoJSONObject
    {
        /// <summary>
        /// Creates an empty collection.
        /// </summary>
        public FeatureCollection() : this(new List<Feature>())
        {
        }

        /// <summary>
        /// Creates a collection holding the given list.
        /// </summary>
        public FeatureCollection(List<Feature> features)
        {
            Features = features ?? new List<Feature>();
        }

        /// <inheritdoc />
        public override GeoJSONObjectType Type => GeoJSONObjectType.FeatureCollection;

        /// <summary>
        /// The features.
        /// </summary>
        [JsonProperty("features")]
        public List<Feature> Features { get; private set; }
    }
}
