/*
 * Persists an array of GeoJSON features under the key "CustomPolygons". ToJson wraps the array in
 * a DTO's Polygons field for serialization, and ToNiceObject returns that field unchanged on load.
 * The array is passed through as is, not copied.
 */
using Dorvorio.IO.Serialization;
using Dorvorio.IO.ValueStorage;
using Dorvorio.Pres.Utils;
using GeoJSON.Net.Feature;


namespace Dorvorio.IO.ApplicationSettings
{
    public class StoredCustomPolygons : StoredObjectReference<Feature[], StoredCustomPolygons.StoredCustomPolygonsDto>
    {
        public StoredCustomPolygons(IValueStorage values) : base(values, "CustomPolygons")
        {
        }
        protected override StoredCustomPolygonsDto ToJson(Feature[] value) => new StoredCustomPolygonsDto {Polygons = value};

        public class StoredCustomPolygonsDto : ISerializable<Feature[]>
        {
            public Feature[] Polygons;
            public Feature[] ToNiceObject() => Polygons;
        }
    }
}
