/*
 * Persists an array of GeoJSON features under the key "LinearRulers". ToJson wraps the array in a
 * DTO's Rulers field for serialization, and ToNiceObject returns that same field on load.
 */
using GeoJSON.Net.Feature;
using Dorvorio.IO.Serialization;
using Dorvorio.IO.ValueStorage;

namespace Dorvorio.IO.ApplicationSettings
{
    public class StoredLinearRulers : StoredObjectReference<Feature[], StoredLinearRulers.StoredLinearRulersDto>
    {
        public StoredLinearRulers(IValueStorage values) : base(values, "LinearRulers")
        {
        }
        protected override StoredLinearRulersDto ToJson(Feature[] value) => new StoredLinearRulersDto {Rulers = value};

        public class StoredLinearRulersDto : ISerializable<Feature[]>
        {
            public Feature[] Rulers;
            public Feature[] ToNiceObject() => Rulers;
        }
    }
}
