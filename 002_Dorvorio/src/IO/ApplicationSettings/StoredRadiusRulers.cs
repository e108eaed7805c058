/*
 * Persists an array of GeoJSON features under the key "RadiusRulers". ToJson wraps the array in a
 * DTO's Rulers field for serialization, and ToNiceObject returns that same field on load.
 */
using GeoJSON.Net.Feature;
using Dorvorio.IO.Serialization;
using Dorvorio.IO.ValueStorage;

namespace Dorvorio.IO.ApplicationSettings
{
    public class StoredRadiusRulers : StoredObjectReference<Feature[], StoredRadiusRulers.StoredRadiusRulersDto>
    {
        public StoredRadiusRulers(IValueStorage values) : base(values, "RadiusRulers")
        {
        }
        protected override StoredRadiusRulersDto ToJson(Feature[] value) => new StoredRadiusRulersDto {Rulers = value};

        public class StoredRadiusRulersDto : ISerializable<Feature[]>
        {
            public Feature[] Rulers;
            public Feature[] ToNiceObject() => Rulers;
        }
    }
}
