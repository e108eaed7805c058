/*
 * Reads a named feature property as text, returning an empty string when the key is missing or its
 * value is null.
 */
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;

namespace Dorvorio.IO.utils
{
    public static class JsonParserExtensions
    {
        public static string TryGetPropertyWithName(this Feature feature, string propertyName)
        {
            string output = "";
            if (feature.Properties.TryGetValue(propertyName, out var value) && value != null)
            {
                output = value.ToString();
            }

            return output;
        }
    }
}
