/*
 * Builds the string-keyed property dictionaries that geometries carry, so the set of base
 * attribute keys is fixed in one place. Each static method returns a new dictionary. Enum
 * arguments are stored as their names through ToString, and every other argument is stored as the
 * object passed in.
 */
using Dorvorio.Shared.Models.Generic.Countries;
using Dorvorio.Shared.Models.Generic.DataSource;
using Dorvorio.Shared.Models.Internal.DataManagement;
using GeoJSON.Net;
using GeoJSON.Net.CoordinateReferenceSystem;
using GeoJSON.Net.Geometry;
using System;
using System.Collections.Generic;

namespace Dorvorio.Shared.Models.GeoJson
{
    /// <summary>
    /// Hilfsmethode um die Monotonie der Geometry Properties zu verbessern und fest an einer stelle zu definieren, welche Attribute Basesälich eine geometry enthalten kann.
    /// </summary>
    public class CreateBasePropertiesUtils
    {
        /// <summary>
        /// Uses the keys ContentType, ContentId, Name, DataType and UtmPosition. The id stays a
        /// Guid and utmPosition stays a UtmCoordinate object, so whatever serializes the dictionary
        /// decides their final form.
        /// </summary>
        public static Dictionary<string, object> CreateBaseProperties(string contentType, DataType dataType, Guid id, string name, UtmCoordinate utmPosition)
        {
            return new Dictionary<string, object>
            {
                { "ContentType", contentType },
                { "ContentId", id },
                { "Name", name },
                { "DataType", dataType.ToString() },
                { "UtmPosition", utmPosition }
            };
        }

        public static Dictionary<string, object> CreateBaseRawData(string name, DataType dataType, Guid refContentId, Country countryCode, DataProvider source, IGeometryObject geometry)
        {
            return new Dictionary<string, object>
            {
                { "Name", name },
                { "DataType", dataType.ToString() },
                { "DataProvider", source },
                { "CountryCode", countryCode.ToString() },
                { "Geometry", geometry },
                { "ReferenceContentId", refContentId }

            };
        }

        /// <summary>
        /// Stores only source.Name, not the whole provider, unlike CreateBaseRawData, which stores
        /// the DataProvider object itself.
        /// </summary>
        public static Dictionary<string, object> CreateBaseFilterData(Country countryCode, DataProvider source)
        {
            var props = new Dictionary<string, object>
            {
                { "DataProvider", source.Name },
                { "Country Code", countryCode.ToString() },

            };

            return props;
        }
    }
}
