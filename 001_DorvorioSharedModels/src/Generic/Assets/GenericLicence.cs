/*
 * Base for licence kinds: it hands the multipolygon outline to MultiPolygonObject and keeps the
 * identifying fields. Every field is fixed at construction except LicenceType, which has a public
 * setter and can change afterwards.
 */
using Dorvorio.Shared.Models.Generic.Countries;
using Dorvorio.Shared.Models.GeoJson.Models;
using GeoJSON.Net.Geometry;

namespace Dorvorio.Shared.Models.Generic.Assets
{
    /// <summary>
    /// What every licence has: name, id, operator, country, kind and its outline.
    /// </summary>
    public abstract class GenericLicence : MultiPolygonObject
    {
        protected GenericLicence(string name, int objectId, string operatorName, Country countryCode,
            LicenceType licenceType, MultiPolygon geo) : base(geo)
        {
            Name = name;
            ObjectId = objectId;
            Operator = operatorName;
            CountryCode = countryCode;
            LicenceType = licenceType;
        }

        public string Name { get; }
        public int ObjectId { get; }
        public string Operator { get; }
        public Country CountryCode { get; }
        public LicenceType LicenceType { get; set; }
    }
}
