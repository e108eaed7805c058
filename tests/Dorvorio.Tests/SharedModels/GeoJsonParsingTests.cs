/*
 * Checks how GeoJSON text becomes geometry objects and is read back as coordinates. The first test
 * parses a bare polygon through GeoJsonParsingUtils and reads its ring. The second goes through
 * Json.NET into a FeatureCollection and reads the name, content id and positions kept on one
 * feature. In both, GeoJSON's longitude-first pairs must come out as separate Latitude and
 * Longitude values.
 */
using System;
using System.Linq;
using Dorvorio.Shared.Models.GeoJson;
using Dorvorio.Shared.Models.GeoJson.Utils;
using GeoJSON.Net;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using Newtonsoft.Json;
using Xunit;

namespace Dorvorio.Tests.SharedModels
{
    public class GeoJsonParsingTests
    {
        [Fact]
        public void GeometryTextBecomesPolygonWithLatLonCoordinates()
        {
            // The ring is closed: its fourth point repeats the first, and all four points count
            // below.
            const string text = "{\"type\":\"Polygon\",\"coordinates\":[[[5.0,60.0],[6.0,60.0],[6.0,61.5],[5.0,60.0]]]}";

            var geometry = GeoJsonParsingUtils.Parse(text);

            Assert.Equal(GeoJSONObjectType.Polygon, geometry.Type);
            var coordinates = GeoJsonParsingUtils.GetCoordinates(geometry);
            Assert.Equal(4, coordinates.Count);
            // The third pair [6.0,61.5] is longitude first, so it reads back as latitude 61.5 and
            // longitude 6.0.
            Assert.Equal(61.5, coordinates[2].Latitude);
            Assert.Equal(6.0, coordinates[2].Longitude);
            Assert.Equal(GeoType.Polygon, geometry.GetGeoType());
            // One polygon turned into a multipolygon holds exactly one polygon.
            Assert.Single(GeoJsonParsingUtils.ToMultiPolygon(geometry).Coordinates);
        }

        [Fact]
        public void FeatureCollectionTextBecomesFeaturesWithPropertiesAndGeometry()
        {
            var id = Guid.NewGuid();
            // The first line has three-value points and the second has two, so altitude is present
            // on some positions and absent on others; the crs member must be kept on the
            // collection.
            var text = "{\"type\":\"FeatureCollection\",\"features\":[" +
                       "{\"type\":\"Feature\",\"geometry\":{\"type\":\"MultiLineString\",\"coordinates\":[[[2.5,58.0,-10.0],[3.0,58.5,-12.0]],[[4.0,59.0],[4.5,59.5]]]}," +
                       "\"properties\":{\"Name\":\"Line A\",\"ContentId\":\"" + id + "\"}}]," +
                       "\"crs\":{\"type\":\"name\",\"properties\":{\"name\":\"EPSG:4326\"}}}";

            var collection = JsonConvert.DeserializeObject<FeatureCollection>(text);

            var feature = Assert.Single(collection.Features);
            Assert.Equal("Line A", feature.GetName());
            Assert.Equal(id, feature.GetContentId());
            Assert.Equal(GeoType.Line, feature.Geometry.GetGeoType());
            // GetPositions flattens both lines into one array, two points each, four in all.
            var positions = GeoJsonParsingUtils.GetPositions(feature.Geometry);
            Assert.Equal(4, positions.Length);
            Assert.Equal(58.5, positions[1].Latitude);
            Assert.Equal(-12.0, positions[1].Altitude);
            // The fourth point came from a two-value pair, so its altitude is null rather than
            // zero.
            Assert.Null(positions[3].Altitude);
            Assert.NotNull(collection.CRS);
        }
    }
}
