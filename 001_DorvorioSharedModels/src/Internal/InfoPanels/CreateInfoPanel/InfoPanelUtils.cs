/*
 * Helpers that read values out of Json.NET objects without throwing on missing data, plus the two
 * filters that decide which raw properties a generic info panel shows. The TryGet methods look a
 * property up by exact name and hand the token to the matching TryAs method, which deserializes it
 * and turns conversion errors into null or an empty array. IsExcludedProp and IsPrimitiveType are
 * applied together when listing raw properties as text.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dorvorio.Shared.Models.Internal.InfoPanels.CreateInfoPanel
{
    public static class InfoPanelUtils
    {
        /// <summary>
        /// Unlike the TryGet methods, this lookup ignores case, so Name, name and NAME all match; a
        /// property whose value is JSON null still counts as present, so the default is not used
        /// for it.
        /// </summary>
        public static string GetSafeStringValueFromJObject(this JObject jObj, string attributeName, string defaultValue = "N/A")
        {
            if (jObj.TryGetValue(attributeName, StringComparison.OrdinalIgnoreCase, out var jToken))
            {
                return jToken.ToString();
            }

            return defaultValue;
        }
        /// <summary>
        /// Returns null rather than throwing when the object is null, the property is absent or
        /// JSON null, or the value cannot be converted to T.
        /// </summary>
        public static T? TryGetAs<T>(this JObject obj, string propertyName, JsonSerializer? serializer = null) where T : class
        {
            if (obj is null)
            {
                return null;
            }

            if (!obj.TryGetValue(propertyName, out var token) || token is null || token.Type == JTokenType.Null)
            {
                return null;
            }

            return token.TryAs<T>(serializer);
        }

        public static T? TryAs<T>(this JToken? token, JsonSerializer? serializer = null) where T : class
        {
            if (token is null || token.Type == JTokenType.Null)
            {
                return null;
            }

            // Only JSON, argument and format errors become null; any other exception from the
            // conversion reaches the caller.
            try
            {
                // Without a serializer a default one is created, so the global JsonConvert default
                // settings apply.
                serializer ??= JsonSerializer.CreateDefault();
                return token.ToObject<T>(serializer);
            }
            catch (JsonException)
            {
                return null;
            }
            catch (ArgumentException)
            {
                return null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// Same lookup as TryGetAs, but every failure yields an empty array, so callers can loop
        /// over the result without a null check.
        /// </summary>
        public static T[] TryGetAsArray<T>(this JObject obj, string propertyName, JsonSerializer? serializer = null)
        {
            if (obj is null)
            {
                return Array.Empty<T>();
            }
            if (!obj.TryGetValue(propertyName, out var token) || token is null || token.Type == JTokenType.Null)
                return Array.Empty<T>();
            return token.TryAsArray<T>(serializer);
        }

        public static T[] TryAsArray<T>(this JToken? token, JsonSerializer? serializer = null)
        {
            if (token is null || token.Type == JTokenType.Null)
            {
                return Array.Empty<T>();
            }

            try
            {
                serializer ??= JsonSerializer.CreateDefault();

                // An array token maps straight to T[]; any other token is read as one T and
                // wrapped, so a single object becomes a one-element array, and a single value that
                // reads as null gives an empty array.
                if (token.Type == JTokenType.Array)
                {
                    return token.ToObject<T[]>(serializer) ?? Array.Empty<T>();
                }

                var single = token.ToObject<T>(serializer);
                return single is null ? Array.Empty<T>() : new[] { single };
            }
            catch (JsonException)
            {
                return Array.Empty<T>();
            }
            catch (ArgumentException)
            {
                return Array.Empty<T>();
            }
            catch (FormatException)
            {
                return Array.Empty<T>();
            }
        }

        /// <summary>
        /// Accepts the scalar values Json.NET produces when filling a Dictionary of object:
        /// strings, booleans, DateTime, and CLR primitives such as long and double, plus decimal,
        /// which is not an IsPrimitive type; null, nested JObject and JArray values and anything
        /// else return false.
        /// </summary>
        public static bool IsPrimitiveType(object value)
        {
            if (value == null)
                return false;

            var type = value.GetType();

            // Handle Nullable<T>, e.g. int? → int
            var underlyingType = Nullable.GetUnderlyingType(type);
            if (underlyingType != null)
                type = underlyingType;

            // String is special (reference type but behaves like a value)
            if (type == typeof(string))
                return true;

            // All other CLR primitives (int, long, bool, double, decimal, etc.)
            if (type == typeof(bool))
                return true;

            if (type == typeof(DateTime))
                return true;

            if (type.IsPrimitive ||
                type == typeof(decimal) ||
                type == typeof(double) ||
                type == typeof(float) ||
                type == typeof(int) ||
                type == typeof(long))
                return true;

            return false;
        }

        /// <summary>
        /// Names are compared case-sensitively, so id is excluded but Id is not; the list covers
        /// type and provider markers, geometry, identifiers, licensee and licence-area data, file
        /// names and underscore-prefixed storage metadata.
        /// </summary>
        public static bool IsExcludedProp(string propName)
        {
            if (propName.Equals("DataType"))
                return true;
            if (propName.Equals("DataProvider"))
                return true;
            if (propName.Equals("Geometry"))
                return true;
            if (propName.Equals("ReferenceContentId"))
                return true;
            if (propName.Equals("ObjectId"))
                return true;
            if (propName.Equals("LicenceAreas"))
                return true;
            if (propName.Equals("Licensees"))
                return true;
            if (propName.Equals("id"))
                return true;
            if (propName.Equals("ContentId"))
                return true;
            if (propName.Equals("ContentType"))
                return true;
            if (propName.Equals("TenantId"))
                return true;
            if (propName.Equals("FileName"))
                return true;
            if (propName.Equals("_rid"))
                return true;
            if (propName.Equals("_self"))
                return true;
            if (propName.Equals("_etag"))
                return true;
            if (propName.Equals("_attachments"))
                return true;
            if (propName.Equals("_ts"))
                return true;

            return false;
        }
    }
}
