using System.Linq;
using BestHTTP;
using Newtonsoft.Json.Linq;

namespace Dorvorio.Core.Utils
{
    /// <summary>
    /// Reading the "result" of the API's response envelope ({ result, success, error, ... }, see
    /// DorvorioApiResponseEnvelope) from a response.
    /// </summary>
    public static class HttpDataModelExtensions
    {
        /// <summary>
        /// The envelope's result as JSON text; null when the body has no result.
        /// </summary>
        public static string GetDataModelResultToJsonString(this HTTPResponse response)
        {
            return GetResult(response)?.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// The items of the envelope's result array; empty when the result is missing, and a single
        /// item when the result is one object.
        /// </summary>
        public static JToken[] GetDataModelResultAsJsonObjectArray(this HTTPResponse response)
        {
            var result = GetResult(response);
            if (result == null || result.Type == JTokenType.Null) return new JToken[0];
            return result is JArray array ? array.ToArray() : new[] { result };
        }

        private static JToken GetResult(HTTPResponse response)
        {
            var text = response?.DataAsText;
            if (string.IsNullOrWhiteSpace(text)) return null;
            var root = JToken.Parse(text);
            if (root is JObject obj)
            {
                return obj.Properties().FirstOrDefault(p => string.Equals(p.Name, "result", System.StringComparison.OrdinalIgnoreCase))?.Value;
            }
            return root;
        }
    }
}
