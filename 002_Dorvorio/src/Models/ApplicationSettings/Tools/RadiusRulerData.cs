using Dorvorio.IO.Serialization;
using Dorvorio.IO.utils;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;

namespace Dorvorio.Models.ApplicationSettings.Tools
{
    /// <summary>
    /// Represent radius ruler
    /// </summary>
    public class RadiusRulerData
    {
        /// <summary>
        /// Name of the ruler
        /// </summary>
        public string Name;
        /// <summary>
        /// Location of 2D center position
        /// </summary>
        public Mapbox.Utils.Vector2d Position;
        /// <summary>
        /// Radius segments, length of each segment as it sequentially goes beyond the center.
        /// </summary>
        public double[] RadiusSegments;
    }

    /// <summary>
    /// Serialization object of <see cref="RadiusRulerData"/>
    /// </summary>
    public class RadiusRulerDataDto : ISerializable<RadiusRulerData>
    {
        /// <summary>
        /// Name of the ruler
        /// </summary>
        public string Name;
        /// <summary>
        /// Location of 2D center position
        /// </summary>
        public Vector2DJson Position;
        /// <summary>
        /// Radius segments, length of each segment as it sequentially goes beyond the center.
        /// </summary>
        public double[] RadiusSegments;
        /// <summary>
        /// Key used to map the segment when building from geojson.
        /// </summary>
        public const string RadiusSegmentsKey = "RadiusSegments";

        /// <summary>
        /// Parameterless constructor for JSON deserialization. Fields are filled after
        /// construction.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        public RadiusRulerDataDto()
        {
        }

        public RadiusRulerDataDto(RadiusRulerData data)
        {
            Name = data.Name;
            Position = new Vector2DJson(data.Position);
            // The segment array is shared with the source, not copied, so later edits to either
            // one affect both.
            RadiusSegments = data.RadiusSegments;
        }

        /// <summary>
        /// RadiusSegments is passed through as the same array instance.
        /// </summary>
        public RadiusRulerData ToNiceObject()
        {
            return new RadiusRulerData
            {
                Name = Name,
                Position = Position.ToNiceObject(),
                RadiusSegments = RadiusSegments,
            };
        }
        
        /// <summary>
        /// Expects a Point geometry holding the centre, plus "Name" and RadiusSegments properties.
        /// A missing property or another geometry type throws.
        /// </summary>
        public static RadiusRulerData ParseFeature(Feature feature)
        {
            return new RadiusRulerData
            {
                Name = feature.Properties["Name"].ToString(),
                Position = (feature.Geometry as Point).Coordinates.ToVector2d(),
                RadiusSegments = Newtonsoft.Json.JsonConvert.DeserializeObject<double[]>(feature.Properties[RadiusSegmentsKey].ToString()),
            };

        }
    }
}
