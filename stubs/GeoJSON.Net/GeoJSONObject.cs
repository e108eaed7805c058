// Stand-in for GeoJSON.Net (GeoJSON objects read and written through Newtonsoft.Json), written from this project's calls.
using GeoJSON.Net.Converters;
using GeoJSON.Net.CoordinateReferenceSystem;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace GeoJSON.Net
{
    /// <summary>
    /// Base of every GeoJSON object: its type, bounding box and coordinate reference system.
    /// </summary>
    public abstract class GeoJSONObject
    {
        /// <summary>
        /// The GeoJSON type of this object.
        /// </summary>
        [JsonProperty("type", Order = -2)]
        [JsonConverter(typeof(StringEnumConverter))]
        public abstract GeoJSONObjectType Type { get; }

        /// <summary>
        /// The bounding box ("bbox"): the lows of all axes, then the highs.
        /// </summary>
        [JsonProperty("bbox", NullValueHandling = NullValueHandling.Ignore)]
        public double[] BoundingBoxes { get; set; }

        /// <summary>
        /// The coordinate reference system ("crs"); null when the text has none.
        /// </summary>
        [JsonProperty("crs", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(CrsConverter))]
        public ICRSObject CRS { get; set; }
    }
}
