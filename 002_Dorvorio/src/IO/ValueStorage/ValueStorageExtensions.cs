/*
 * Adds typed helpers over IValueStorage that move values through JSON text. Reads fetch the stored
 * object, serialize it and deserialize the text into a DTO type, TJson, whose ToNiceObject gives
 * the model type. Writes serialize the DTO and parse the text back into a plain JSON value, so the
 * storage receives generic JSON data rather than the DTO instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.IO.Serialization;
using Newtonsoft.Json;

namespace Dorvorio.IO.ValueStorage
{
    public static class ValueStorageExtensions
    {
        public static T GetObject<T, TJson>(
            this IValueStorage values,
            string key
        )
            where T : class
            where TJson : ISerializable<T>, new()
        {
            return GetObject<T, TJson>(values, key, json => json);
        }

        /// <summary>
        ///   <para>Parse a Dorvorio Json structure</para>
        /// </summary>
        public static T GetObject<T, TJson>(
            this IValueStorage values, 
            string key,
            Func<TJson, TJson> transform
        )
            where T : class
            where TJson : ISerializable<T>, new()
        {
            // The default factory yields default(TJson), so a missing key is detected by comparing
            // with that default, and null is returned without calling transform.
            var json = values.GetJson(key, () => default(TJson));
            if (!Equals(json, default(TJson))) {
                json = transform(json);
                return json.ToNiceObject();
            } else {
                return null;
            }
        }

        public static TJson GetJson<TJson>(
            this IValueStorage values,
            string key,
            Func<TJson> makeDefault
        ) where TJson : new()
        {
            // The stored object is serialized to text and deserialized as TJson, which works
            // whether the storage returns a dictionary or a JSON token.
            var objectResult = values.GetObject(key);
            var maybeJson = Deserialize<TJson>(objectResult);
            var jsonString = maybeJson.Item1;
            var json = maybeJson.Item2;
            // On .Net, JsonConvert.SerializeObject returns null for Null.
            // On mono and IL2CPP it returns the string "null", so check for that too.
            if (objectResult == null) jsonString = "";
            // With objectResult null the text is forced empty, so makeDefault decides the result;
            // any other stored value returns the deserialized json.
            if (!string.IsNullOrEmpty(jsonString)) {
                return json;
            } else {
                return makeDefault();
            }
        }

        private static (string, TJson) Deserialize<TJson>(
            object obj
        )
        {
            try
            {
                // Exceptions are written to the console and rethrown unchanged, so callers still
                // see the failure.
                var jsonString = JsonConvert.SerializeObject(obj);
                var json = JsonConvert.DeserializeObject<TJson>(jsonString);
                return (jsonString, json);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }
        public static void SetObject<T> (
            this IValueStorage values,
            string key, 
            ISerializable<T> json
        )
        {
            // Serializing and then deserializing as object turns the DTO into a plain JSON object,
            // so the storage keeps its fields rather than the DTO type.
            var dictionary =
                JsonConvert.DeserializeObject<object>(
                    JsonConvert.SerializeObject(json)
                );
            values.SetObject(key, dictionary);
        }
      public static IEnumerable<TElement> GetJsonEnumerable<TElement, TElementJson>(
          this IValueStorage values,
          string key
      )
          where TElementJson : ISerializable<TElement>, new()
      {
        var objectResult = values.GetObject(key);
        var jsonString = JsonConvert.SerializeObject(objectResult);
        // On .Net, JsonConvert.SerializeObject returns null for Null.
        // On mono and IL2CPP it returns the string "null", so check for that too.
        if (objectResult == null) jsonString = "[]";
        // ToNiceObject runs lazily as the caller enumerates, so conversion errors appear at
        // enumeration, not at this call.
        return JsonConvert
          .DeserializeObject<IEnumerable<TElementJson>>(jsonString)
          .Select(x => x.ToNiceObject());
      }

      public static void SetJsonEnumerable<TElement, TElementJson>(
          this IValueStorage values,
          string key,
          IEnumerable<TElement> value,
          Func<TElement, TElementJson> convert
      )
          where TElementJson : ISerializable<TElement>
      {
          // The explicit TElement range variable casts each element; convert runs when
          // SerializeObject enumerates the sequence.
          var elements = from TElement elem in value
                         select convert(elem);
          // Parsing the serialized array gives a plain JSON array for the storage, the same form
          // GetJsonEnumerable reads back.
          var objectResult = JsonConvert.DeserializeObject(
                JsonConvert.SerializeObject(elements)
            );
        values.SetObject(key, objectResult);
      }
    }
}
