/*
 * Lets Newtonsoft.Json read and write any sequence of IPosition as a JSON array, handing each
 * element to one shared PositionConverter. On reading it takes a JArray, either one passed in or
 * one loaded from the reader, and converts each item. On writing it emits the array brackets
 * around one converted position per item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using GeoJSON.Net.Geometry;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GeoJSON.Net.Converters
{
    public class PositionEnumerableConverter : JsonConverter
    {
        static readonly PositionConverter PositionConverter = new PositionConverter();

        public override bool CanConvert(Type objectType)
        {
            // Returns true for any type that can be assigned to IEnumerable<IPosition>, such as
            // lists or arrays of positions.
            return typeof(IEnumerable<IPosition>).IsAssignableFromType(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Select is lazy, so the positions are converted only when the returned sequence is
            // enumerated. Each array item is converted with its own token reader, and Cast
            // produces the IEnumerable<IPosition> result.
            return
                (existingValue as JArray ?? serializer.Deserialize<JArray>(reader))
                .Select(pos => PositionConverter.ReadJson(pos.CreateReader(), typeof(IPosition), pos, serializer))
                .Cast<IPosition>();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var positionEnumerable = value as IEnumerable<IPosition>;

            // A null value, or anything that is not a sequence of positions, falls through to the
            // exception, so nothing partial is written.
            if (positionEnumerable != null)
            {
                writer.WriteStartArray(); // [

                foreach (var pos in positionEnumerable)
                {
                    PositionConverter.WriteJson(writer, pos, serializer);
                }

                writer.WriteEndArray(); // ]
            }
            else
            {
                throw new ArgumentException("PositionEnumerableConverter: unsupported value type");
            }
        }
    }
}
