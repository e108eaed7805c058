/*
 * Turns JSON text into an ISurface, accepting two layouts. Text containing "properties" is read as
 * a GeoJSON Feature whose property bag supplies the UTM position, name, id, content type, datum,
 * domain, metadata and image. Any other text is read as a flat SurfaceDto. Both branches build a
 * Surface from a multipolygon and then set the remaining properties on it. Any exception is
 * written to the console and rethrown, so callers never receive a half-built surface.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using Dorvorio.Shared.Models.GeoJson;
using Dorvorio.Shared.Models.GeoJson.Models;
using Dorvorio.Shared.Models.Internal;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.Internal.InfoPanels;
using Dorvorio.Shared.Models.Surfaces.InfoPanel;
using Newtonsoft.Json;

namespace Dorvorio.Shared.Models.Surfaces
{
    public class SurfaceIoJson : ISurfaceIo
    {

        public IList<ISurface> LoadAll(string source)
        {
            throw new NotImplementedException();
        }


        public ISurface LoadFromFile(string source)
        {
            string jsonString = File.ReadAllText(source);
            // Reads the whole file into memory and parses it the same way as text input.
            return LoadFromText(jsonString);
        }

        public ISurface LoadFromText(string jsonString)
        {
            ISurface surface = null;
            MultiPolygon multiPolygon = null;

            try
            {
                // A plain substring test on the whole text, so a flat DTO whose text contains
                // "properties" anywhere, even inside a value, takes the Feature branch.
                if (jsonString.Contains("properties"))
                {
                    var featureResult = JsonConvert.DeserializeObject<Feature>(jsonString);


                    multiPolygon = featureResult.Geometry.ToMultiPolygon();

                    var featureProps = featureResult.Properties;
                    // Values used when the matching property is missing, null or empty.
                    string contentType = "N/A";
                    var contentId = Guid.Empty;
                    string name = "N/A";
                    string geodeticDatum = "";
                    var dataType = DataType.Surface;

                    // UtmPosition is required: the indexer throws KeyNotFoundException when it is
                    // absent. Its value is turned back into JSON text and deserialized as a
                    // UtmCoordinate.
                    var utmPosition = JsonConvert
                        .DeserializeObject<UtmCoordinate>(featureProps["UtmPosition"]
                        .ToString());
                    // The TryGetValue results are not used; a missing key leaves nameString null,
                    // and the null and empty checks keep the default.
                    var lString = featureProps.TryGetValue("Name", out object nameString);
                    if (nameString != null && !string.IsNullOrEmpty(nameString.ToString()))
                    {
                        name = nameString.ToString();
                    }

                    var cId = featureProps.TryGetValue("ContentId", out object contentIdString);
                    if (contentIdString != null && !string.IsNullOrEmpty(contentIdString.ToString()))
                    {
                        // A non-empty, malformed id makes Guid.Parse throw FormatException, which
                        // the catch below logs and rethrows.
                        contentId = Guid.Parse(contentIdString.ToString());
                    }

                    var cType = featureProps.TryGetValue("ContentType", out object contTypeString);
                    if (contTypeString != null && !string.IsNullOrEmpty(contTypeString.ToString()))
                    {
                        contentType = contTypeString.ToString();
                    }

                    var geoDatum = featureProps.TryGetValue("GeodeticDatum", out object geoDatumString);
                    if (geoDatumString != null && !string.IsNullOrEmpty(geoDatumString.ToString()))
                    {
                        geodeticDatum = geoDatumString.ToString();
                    }

                    // The UTM zone comes from UtmPosition, not from a separate property.
                    surface = new Surface(name, contentId, contentType, dataType, utmPosition.UtmZone, geodeticDatum,
                        multiPolygon);
                    surface.UtmPosition = utmPosition;

                    var domain = featureProps.TryGetValue("Domain", out object domString);
                    if (domString != null && !string.IsNullOrEmpty(domString.ToString()))
                    {
                        Domain parsedDomain;
                        // The parse is case-sensitive and also accepts numeric strings. On failure
                        // parsedDomain is the zero value of Domain, which is still assigned.
                        Enum.TryParse(domString.ToString(), out parsedDomain);
                        surface.Domain = parsedDomain;
                    }

                    var surfCordUtit = featureProps.TryGetValue("SurfaceCoordinateUtilities",
                        out object surfaceCoordinateUtilitiesString);
                    // Only null is skipped here, not an empty string as for the text properties
                    // above.
                    if (surfaceCoordinateUtilitiesString != null)
                    {
                        surface.SurfaceCoordinateUtilities = JsonConvert.DeserializeObject<SurfaceCoordinateUtilities>(
                            surfaceCoordinateUtilitiesString.ToString());
                    }

                    // Copies every property, including the ones already mapped above, into a new
                    // dictionary.
                    surface.SurfaceProperty = new Dictionary<string, object>(featureResult.Properties);

                    var meta = featureProps.TryGetValue("Metadata", out object metaString);
                    if (metaString != null)
                    {
                        surface.Metadata = JsonConvert.DeserializeObject<GdalMetaData>(metaString.ToString());
                    }

                    var originP = featureProps.TryGetValue("OriginalImagePng", out object originalImagePng);
                    if (originalImagePng != null)
                    {
                        surface.OriginalImagePng = originalImagePng.ToString();
                    }
                }
                else
                {
                    // Json.NET builds the DTO through its JsonConstructor, then sets ContentType
                    // and ContentId through their setters, since the constructor does not take
                    // them.
                    var surfaceDto = JsonConvert.DeserializeObject<SurfaceDto>(jsonString);
                    // A DTO without surfacePolygon makes this call fail.
                    multiPolygon = surfaceDto.surfacePolygon.ToMultiPolygon();

                    surface = new Surface(surfaceDto.SurfaceName, surfaceDto.ContentId, surfaceDto.ContentType,
                        surfaceDto.DataType, surfaceDto.UtmZone, surfaceDto.GeodeticDatum, multiPolygon);
                    // Domain from the DTO is copied onto the surface here.
                    surface.Domain = surfaceDto.Domain;
                    surface.Metadata = surfaceDto.Metadata;
                    surface.OriginalImagePng = surfaceDto.OriginalImagePng;
                    surface.SurfaceCoordinateUtilities = surfaceDto.SurfaceCoordinateUtilities;
                    surface.UtmPosition = surfaceDto.UtmPosition;
                }
            }
            catch (Exception e)
            {
                // The full exception is printed; `throw;` rethrows it with its original stack
                // trace.
                Console.WriteLine(e);
                throw;
            }

            return surface;
        }


        /// <summary>
        /// Flat JSON shape for a surface, used when the text contains no "properties".
        /// </summary>
        public class SurfaceDto : ISurfaceDto
        {
            /// <summary>
            /// Json.NET matches these parameters to JSON keys by name, ignoring case.
            /// </summary>
            [JsonConstructor]
            public SurfaceDto(string surfaceName, DataType dataType,
                UtmCoordinate utmPosition, int utmZone, Domain domain, string geodeticDatum, GdalMetaData metadata,
                SurfaceCoordinateUtilities surfaceCoordinateUtilities, string originalImagePng,
                Polygon surfacePolygon)
            {
                SurfaceName = surfaceName;
                DataType = dataType;
                UtmPosition = utmPosition;
                UtmZone = utmZone;
                Domain = domain;
                GeodeticDatum = geodeticDatum;
                Metadata = metadata;
                SurfaceCoordinateUtilities = surfaceCoordinateUtilities;
                OriginalImagePng = originalImagePng;
                this.surfacePolygon = surfacePolygon;
            }
            

            public string ContentType { get; set; }
            public Guid ContentId { get; set; }
            public string SurfaceName { get; set; }
            public DataType DataType { get; set; }
            public UtmCoordinate UtmPosition { get; set; }
            public int UtmZone { get; set; }
            public Domain Domain { get; set; }
            public string GeodeticDatum { get; set; }
            public GdalMetaData Metadata { get; set; }
            public SurfaceCoordinateUtilities SurfaceCoordinateUtilities { get; set; }
            public string OriginalImagePng { get; set; }
            public Polygon surfacePolygon { get; set; }

            public Polygon GetPolygon()
            {
                throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Lists the same properties as SurfaceDto.
        /// </summary>
        public interface ISurfaceDto : IPolygonObject
        {
            string ContentType { get; set; }
            System.Guid ContentId { get; set; }
            string SurfaceName { get; set; }
            DataType DataType { get; set; }
            UtmCoordinate UtmPosition { get; set; }
            int UtmZone { get; set; }
            Domain Domain { get; set; }
            string GeodeticDatum { get; set; }
            GdalMetaData Metadata { get; set; }
            SurfaceCoordinateUtilities SurfaceCoordinateUtilities { get; set; }
            string OriginalImagePng { get; set; }
            Polygon surfacePolygon { get; set; }
        }

        public ISurface LoadFromRawDataCosmos(string text)
        {
            throw new NotImplementedException();
        }
    }


}
