/*
 * Stores a map object identifier as four strings and converts it back, parsing ContentId into a
 * Guid and DataType through DataTypeExtensions.Parse. A static helper converts a whole array.
 */
using System;
using Dorvorio.IO.Serialization;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Newtonsoft.Json;
using Sirenix.Utilities;

namespace Dorvorio.Models.Tags
{
    public class MapObjectIdentifierJson : ISerializable<MapObjectIdentifier>
    {
        public string Name;
        public string ContentId;
        public string ContentType;
        public string DataType;

        /// <summary>
        /// Marks the empty constructor as the one Json.NET uses when reading.
        /// </summary>
        [JsonConstructor]
        public MapObjectIdentifierJson() { }

        public MapObjectIdentifierJson(IMapObjectIdentifier source)
        {
            // A null source leaves all four fields null, which ToNiceObject reads back as an empty
            // content id.
            if (source == null)
            {
                return;
            }

            Name = source.NameRef;
            ContentId = source.ContentId.ToString();
            ContentType = source.ContentType;
            DataType = source.DataType.ToString();
        }

        public MapObjectIdentifier ToNiceObject()
        {
            Guid contentId = Guid.Empty;
            // Null or whitespace gives Guid.Empty; any other text must be a valid Guid or
            // Guid.Parse throws.
            if (ContentId != null && !ContentId.IsNullOrWhitespace())
            {
                contentId = Guid.Parse(ContentId);
            }
            
            return new MapObjectIdentifier(Name, contentId, ContentType, DataTypeExtensions.Parse(DataType));
        }

        public static MapObjectIdentifier[] ToMapObjectIdentifierArray(MapObjectIdentifierJson[] list)
        {
            // A null array yields an empty array, so callers never get null.
            if (list == null)
            {
                return new MapObjectIdentifier[] { };
            }

            var objs = new MapObjectIdentifier[list.Length];
            for (var i = 0; i < list.Length; i++)
            {
                // Each element must be non-null.
                objs[i] = list[i].ToNiceObject();
            }

            return objs;
        }
    }
}
