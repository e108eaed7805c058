/*
 * Keeps map object tags in value storage through its base class, passing the name MapObjectTags
 * and supplying ToJson so each tag is written as a MapObjectTagJson. The nested record copies a
 * tag's id, text, icon, color and tagged objects, and rebuilds the tag with those identifiers
 * converted back.
 */
using System;
using System.Linq;
using Dorvorio.IO.Serialization;
using Dorvorio.IO.ValueStorage;
using Dorvorio.Pres.MapObjects.Tags;
using Newtonsoft.Json;

namespace Dorvorio.Models.Tags
{
    public class StoredMapObjectTags : StoredEnumerableReference<MapObjectTag, StoredMapObjectTags.MapObjectTagJson>
    {
        public StoredMapObjectTags(IValueStorage values) : base(values, "MapObjectTags") { }

        protected override MapObjectTagJson ToJson(MapObjectTag value)
        {
            return new MapObjectTagJson(value);
        }

        public class MapObjectTagJson : ISerializable<MapObjectTag>
        {
            public Guid Id;
            public string Name;
            public string Description;
            public int IconId;
            public ColorJson Color;
            public MapObjectIdentifierJson[] TaggedMapObjects;

            public MapObjectTagJson() { }

            public MapObjectTagJson(MapObjectTag source)
            {
                Id = source.Id;
                Name = source.Name;
                Description = source.Description;
                IconId = source.IconId;
                Color = new ColorJson(source.Color);
                // The source's TaggedMapObjects must be non-null; each identifier gets its own
                // JSON record.
                TaggedMapObjects = source.TaggedMapObjects.Select(id => new MapObjectIdentifierJson(id)).ToArray();
            }

            public MapObjectTag ToNiceObject()
            {
                // An empty Id is replaced with a new Guid and written back into this record, so
                // calling ToNiceObject again on the same record returns the same id.
                Id = Id == Guid.Empty ? Guid.NewGuid() : Id;
                // Color must be non-null, while a missing TaggedMapObjects array becomes an empty
                // array.
                return new MapObjectTag(
                    Id,
                    Name,
                    Description,
                    Color.ToNiceObject(),
                    IconId,
                    MapObjectIdentifierJson.ToMapObjectIdentifierArray(TaggedMapObjects)
                );
            }
        }
    }
}
