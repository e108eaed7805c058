/*
 * Extension methods that read values from a GeoJSON Feature's Properties dictionary by key,
 * returning a string, a Guid or a typed value, with a fallback when the key is missing.
 */
using System;
using GeoJSON.Net.Feature;
using Newtonsoft.Json.Linq;

namespace Dorvorio.Shared.Models.GeoJson.Utils
{
    public static class FeatureExtensions
    {
        /// <summary>
        /// Gets the name of the feature.
        /// </summary>
        /// <param name="feature">The feature.</param>
        /// <returns>The name of the feature</returns>
        public static string? GetName(this Feature feature)
        {
            var name = "";
            // Checks the key "Name" first, then the literal key "properties.Name"; returns an
            // empty string, not null, when neither exists.
            if (feature.Properties.TryGetValue("Name", out var nameProperty))
            {
                name = nameProperty.ToString();
            }
            else if (feature.Properties.TryGetValue("properties.Name", out var properties))
            {
                name = properties.ToString();
            }
            return name;
        }

        /// <summary>
        /// Gets the content identifier from the feature properties.
        /// </summary>
        /// <param name="feature">The feature.</param>
        /// <returns>The contentId as a guid, or guid.empty</returns>
        public static Guid GetContentId(this Feature feature)
        {
            // Guid.Parse throws FormatException if the stored value is not a valid GUID; only a
            // missing key yields Guid.Empty.
            if (feature.Properties.TryGetValue("ContentId", out var contentId))
                return Guid.Parse(contentId.ToString());
            return Guid.Empty;
        }

        /// <summary>
        /// Gets the content type.
        /// </summary>
        /// <param name="feature">The feature extension.</param>
        /// <returns></returns>
        public static string GetContentType(this Feature feature)
        {
            if (feature.Properties.ContainsKey("ContentType"))
                return feature.Properties["ContentType"].ToString();
            return string.Empty;
        }

        public static string GetPropertyIfExists(this Feature feature, string propertyName, string defaultValue = "Not Set")
        {
            // Falls back to defaultValue ("Not Set" unless given) only when the key is absent.
            if (feature.Properties.ContainsKey(propertyName))
                return feature.Properties[propertyName].ToString();
            return defaultValue;
        }

        public static string TryGetPropertyWithName(this Feature feature, string propertyName)
        {
            var value = "";
            // A key whose value is null also yields the empty string.
            if (feature.Properties.ContainsKey(propertyName) && feature.Properties.TryGetValue(propertyName, out var outValue) && outValue != null)
            {
                value = feature.Properties[propertyName].ToString();
            }
            return value;
        }

        public static bool TryGetPropertyWithName<T>(this Feature feature, string propertyName, out T? value)
        {
            value = default(T);
            if (!feature.Properties.TryGetValue(propertyName, out var outValue) || outValue == null)
                return false;
            try
            {
                // Converting through a JToken lets JSON-shaped values, such as a JObject or
                // JArray, be read as T.
                value = JToken.FromObject(outValue).ToObject<T>();
                return true;
            }
            catch
            {
                // Any conversion failure is swallowed, so value keeps default(T) and false is
                // returned, the same as for a missing or null entry.
                return false;
            }
        }
    }
}
