/*
 * Raster metadata in the shape of GDAL information, bound by Newtonsoft.Json to the key names
 * given in each attribute. Most values are kept as raw strings, such as size, origin, pixel size
 * and corner coordinates. Only the band 1 minimum and maximum are numbers, and anything else goes
 * into an untyped catch-all property. The nested corner class is also used by
 * SurfaceCoordinateUtilities as its surface boundaries.
 */
using Newtonsoft.Json;

namespace Dorvorio.Shared.Models.Surfaces
{
    public class GdalMetaData
    {
        [JsonProperty(PropertyName = "Driver")]
        public string Driver { get; set; }

        [JsonProperty(PropertyName = "Files")]
        public string Files { get; set; }

        [JsonProperty(PropertyName = "Size")]
        public string Size { get; set; }

        [JsonProperty(PropertyName = "CoordinateSystem")]
        public string CoordinateSystem { get; set; }

        [JsonProperty(PropertyName = "Origin")]
        public string Origin { get; set; }

        [JsonProperty(PropertyName = "PixelSize")]
        public string PixelSize { get; set; }

        [JsonProperty(PropertyName = "Compression")]
        public string Compression { get; set; }

        [JsonProperty(PropertyName = "Interleave")]
        public string Interleave { get; set; }

        [JsonProperty(PropertyName = "CornerCoordinates")]
        public CornerCoordinatesClass CornerCoordinates { get; set; }

        /// <summary>
        /// If the JSON has no band statistics, both of these values stay at the double default of
        /// 0, so 0 cannot be told apart from a missing value.
        /// </summary>
        [JsonProperty(PropertyName = "Band1_Statistics_Min")]
        public double Band1_Statistics_Min { get; set; }

        [JsonProperty(PropertyName = "Band1_Statistics_Max")]
        public double Band1_Statistics_Max { get; set; }

        [JsonProperty(PropertyName = "ImageStructureCompression")]
        public string ImageStructureCompression { get; set; }

        [JsonProperty(PropertyName = "ImageStructureInterleave")]
        public string ImageStructureInterleave { get; set; }


        /// <summary>
        /// Because the type is object, Newtonsoft.Json fills this with a JToken such as a JObject.
        /// Callers must cast or inspect it.
        /// </summary>
        [JsonProperty(PropertyName = "RemainingMetaData")]
        public object RemainingMetaData { get; set; }

        /// <summary>
        /// Each corner and the center is an unparsed string, so any coordinate math must first
        /// split and parse the text.
        /// </summary>
        public class CornerCoordinatesClass
        {
            [JsonProperty(PropertyName = "UpperLeft")]
            public string UpperLeft { get; set; }

            [JsonProperty(PropertyName = "LowerLeft")]
            public string LowerLeft { get; set; }

            [JsonProperty(PropertyName = "UpperRight")]
            public string UpperRight { get; set; }

            [JsonProperty(PropertyName = "LowerRight")]
            public string LowerRight { get; set; }

            [JsonProperty(PropertyName = "Center")]
            public string Center { get; set; }

        }
    }
}
