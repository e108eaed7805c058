// Stand-in for the Mapbox Unity SDK (maps and geo utilities), written from this project's calls.
namespace Mapbox.Json
{
    /// <summary>Mapbox's bundled JSON serializer; hands on to Newtonsoft.Json.</summary>
    public static class JsonConvert
    {
        /// <summary>Reads an object of type <typeparamref name="T"/> from JSON text.</summary>
        public static T DeserializeObject<T>(string value) => Newtonsoft.Json.JsonConvert.DeserializeObject<T>(value);
    }
}

namespace Mapbox.Json.Linq
{
    /// <summary>JSON object parsing; hands on to Newtonsoft.Json.Linq.</summary>
    public static class JObject
    {
        /// <summary>Parses JSON text into an object tree.</summary>
        public static Newtonsoft.Json.Linq.JObject Parse(string json) => Newtonsoft.Json.Linq.JObject.Parse(json);
    }
}
