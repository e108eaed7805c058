/*
 * GeoJSON feature helpers. The getters read the ContentId, ContentType and other properties back
 * out of a feature. The builders create a feature whose base properties include a UTM position
 * taken from the geometry's midpoint. The getters read every value through ToString, so the Guid
 * and the enum name stored by CreateBaseProperties come back as text.
 */
using System;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using Dorvorio.IO.utils;
using Dorvorio.Shared.Models;
using Dorvorio.Shared.Models.GeoJson;
using Dorvorio.Shared.Models.Internal.DataManagement;
using System.Collections.Generic;

namespace Dorvorio.Pres.Utils
{
    public static class FeatureExtensions
    {
        /// <summary>
        /// Guid.Parse throws when the stored value is not a GUID. Only a missing key is logged and
        /// mapped to Guid.Empty.
        /// </summary>
        public static Guid GetContentId(this Feature feature)
        {
            if (feature.Properties.TryGetValue("ContentId", out var jObject))
            {
                return Guid.Parse(jObject.ToString());
            }
            
            PlatformSpecificCodeSwitcher.Log($"{nameof(FeatureExtensions)}.{nameof(FeatureExtensions.GetContentId)}: cannot find Id. returning Guid.Empty", false);
            return Guid.Empty;
        }
        
        public static string GetContentType(this Feature feature)
        {
            if (feature.Properties.TryGetValue("ContentType", out var jObject))
            {
                return jObject.ToString();
            }
            
            return string.Empty;
        }

        /// <summary>
        /// Returns the value's text form, or defaultValue ("Not Set" unless given) when the key is
        /// absent.
        /// </summary>
        public static string GetPropertyIfExists(this Feature feature, string propertyName, string defaultValue = "Not Set")
        {
            if (feature.Properties.TryGetValue(propertyName, out var value))
            {
                return value.ToString();
            }
            return defaultValue;
        }

        public static Feature CreateBaseDrawingData(string contentType, Guid id, string name, DataType dataType,
            IGeometryObject geometry, Dictionary<string, object> customProperties = null)
        {
            //Finds the mid point of the the geometry, ether by finding the centroid or looking through the feature property datatype
            var latLonMidpointPosition = GeoJsonUtils.FindMidPointLatLonPosition(geometry);
            // The midpoint is converted at altitude 0.
            var utmPosition = GeoConversions.LatLonToUtmCoordinate(latLonMidpointPosition.Latitude, latLonMidpointPosition.Longitude, 0d);
    
            var properties = CreateBaseProperties(contentType, id, name, dataType, utmPosition);

            // Add custom properties if they are provided
            if (customProperties != null)
            {
                foreach (var customProp in customProperties)
                {
                    // Dictionary.Add throws on a duplicate key, including a custom key that
                    // repeats a base key such as "Name".
                    properties.Add(customProp.Key, customProp.Value);
                }
            }
            var drawingData = new Feature(geometry, properties);

            // The bounding box is added after the feature is built, from its final geometry.
            drawingData.CreateAndAddBoundingBox(drawingData.Geometry);

            return drawingData;
        }

        /// <summary>
        /// DataType is stored as its enum name, while ContentId stays a Guid object.
        /// </summary>
        public static Dictionary<string, object> CreateBaseProperties(string contentType, Guid id, string name, DataType dataType, UtmCoordinate utmPosition)
        {
            return new Dictionary<string, object>
            {
                {"ContentType", contentType},
                {"ContentId", id},
                {"Name", name},
                {"DataType", dataType.ToString()},
                {"UtmPosition", utmPosition}
            };
        }
    }
}
