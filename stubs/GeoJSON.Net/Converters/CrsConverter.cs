// Stand-in for GeoJSON.Net (GeoJSON objects read and written through Newtonsoft.Json), written from this project's calls.
using System;
using GeoJSON.Net.CoordinateReferenceSystem;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GeoJSON.Net.Converters
{
    /// <summary>
    /// Reads and writes a "crs" member: {"type": "name"|"link", "properties": {...}}; JSON null
    /// is an unspecified system.
    /// </summary>
    public class CrsConverter : JsonConverter
    {
        /// <inheritdoc />
        public override bool CanConvert(Type objectType)
        {
            return typeof(ICRSObject).IsAssignableFromType(objectType);
        }

        /// <summary>
        /// Reads the system from existingValue when it is a JSON token, else from the reader.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = existingValue as JToken;
            if (token == null)
            {
                if (reader.TokenType == JsonToken.None)
                {
                    reader.Read();
                }
                token = reader.TokenType == JsonToken.Null ? JValue.CreateNull() : JToken.Load(reader);
            }
            if (token.Type == JTokenType.Null)
            {
                return new UnspecifiedCRS();
            }

            var type = token["type"]?.Value<string>();
            var properties = token["properties"] as JObject
                             ?? throw new JsonSerializationException("A crs needs a properties object.");
            CRSBase crs;
            switch (type?.ToLowerInvariant())
            {
                case "name":
                    crs = new NamedCRS(properties["name"]?.Value<string>());
                    break;
                case "link":
                    crs = new LinkedCRS(properties["href"]?.Value<string>(), properties["type"]?.Value<string>());
                    break;
                default:
                    throw new JsonSerializationException($"Unknown crs type '{type}'.");
            }
            foreach (var property in properties)
            {
                crs.Properties[property.Key] = property.Value is JValue value ? value.Value : property.Value;
            }
            return crs;
        }

        /// <summary>
        /// Writes the system; an unspecified one as JSON null.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            switch (value)
            {
                case CRSBase crs:
                    writer.WriteStartObject();
                    writer.WritePropertyName("type");
                    writer.WriteValue(crs.Type == CRSType.Link ? "link" : "name");
                    writer.WritePropertyName("properties");
                    serializer.Serialize(writer, crs.Properties);
                    writer.WriteEndObject();
                    break;
                case ICRSObject:
                    writer.WriteNull();
                    break;
                default:
                    throw new ArgumentException("CrsConverter: unsupported value type");
            }
        }
    }
}
