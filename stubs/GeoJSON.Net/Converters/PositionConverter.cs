// Stand-in for GeoJSON.Net (GeoJSON objects read and written through Newtonsoft.Json), written from this project's calls.
using System;
using System.Globalization;
using GeoJSON.Net.Geometry;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GeoJSON.Net.Converters
{
    /// <summary>
    /// Reads and writes a position as a GeoJSON array: [longitude, latitude] or
    /// [longitude, latitude, altitude].
    /// </summary>
    public class PositionConverter : JsonConverter
    {
        /// <inheritdoc />
        public override bool CanConvert(Type objectType)
        {
            return typeof(IPosition).IsAssignableFromType(objectType);
        }

        /// <summary>
        /// Reads the position from existingValue when it is a JSON array, else from the reader.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var array = existingValue as JArray;
            if (array == null)
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    return null;
                }
                array = JArray.Load(reader);
            }
            if (array.Count < 2)
            {
                throw new JsonSerializationException($"A position needs at least two numbers, got {array.Count}.");
            }

            var longitude = array[0].Value<double>();
            var latitude = array[1].Value<double>();
            double? altitude = array.Count > 2 && array[2].Type != JTokenType.Null ? array[2].Value<double>() : null;
            return new Position(latitude, longitude, altitude);
        }

        /// <summary>
        /// Writes the position as [longitude, latitude(, altitude)].
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is not IPosition position)
            {
                throw new ArgumentException("PositionConverter: unsupported value type");
            }

            writer.WriteStartArray();
            writer.WriteValue(position.Longitude);
            writer.WriteValue(position.Latitude);
            if (position.Altitude.HasValue)
            {
                writer.WriteValue(position.Altitude.Value);
            }
            writer.WriteEndArray();
        }
    }
}
