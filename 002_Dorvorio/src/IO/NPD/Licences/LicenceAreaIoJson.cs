using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Dorvorio.IO.NPD.Licences;
using Dorvorio.IO.utils;
using Dorvorio.Models.NPD.Licences;

//third party

using Newtonsoft.Json;
using Debug = UnityEngine.Debug;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;

namespace Dorvorio.IO.NPD.Licences
{
    /// <summary>
    /// Loads product licence area from the Norwegian Petroleum Directory site using JSON raw data.
    /// Data format derived from :
    ///     "{ 
    ///            "layerDefinitions": null, "isVisible": false, "showLegend": false, "opacity": 1, "outFields": null, "capabilities":
    ///            "Data", "ArcGISProperties": { "title": "Quads.shp" }, "serviceLayerType": "path", "drawingInfo": { "renderer": {
    ///            "type": "uniqueValue", "field1": "PL_nr", "defaultSymbol": { "type": "esriSMS", "style": "esriSMSCircle", "color":
    ///            [227, 26, 28, 153 ], "size": 4, "angle": 0, "xoffset": 0, "yoffset": 0, "outline": { "type": "esriSLS", "style":
    ///            "esriSLSSolid", "color": [110, 110, 110, 255], "width": 1 } }, "uniqueValueInfos": [{ "value": "PL007", "symbol": {
    ///            "type": "esriSMS", "style": "esriSMSCircle", "color": [197,90,17, 153], "size": 4, "angle": 0, "xoffset": 0,
    ///            "yoffset": 0, "outline": { "type": "esriSLS", "style":"esriSLSSolid", "color": [110, 90, 17, 255], "width": 1 } } },
    ///            ] }, "fields": [ { "name": "Field", "alias": "Field", "type": "esriFieldTypeString" }, { "name": "Status", "alias":
    ///            "Status", "type": "esriFieldTypeString"}, { "name": "Status_YM", "alias": "Status_YM", "type":
    ///            "esriFieldTypeString" }, { "name": "Areal", "alias": "Areal","type": "esriFieldTypeDouble"}, { "name": "prl_speyr",
    ///            "alias": "prl_speyr", "type": "esriFieldTypeString" }, { "name": "met_strat", "alias": "met_strat", "type":
    ///            "esriFieldTypeDouble" }, { "name": "strat", "alias": "strat", "type": "esriFieldTypeString" }, { "name": "faktaside","alias": "faktaside",
    ///            "type": "esriFieldTypeString" }, { "name": "PL_nr", "alias": "PL_nr", "type": "esriFieldTypeString"} ] "minScale":
    ///             0, "maxScale": 0, "fields": null, "featureCollection": { "layers": [{ "layerDefinition": { "geometryType":
    ///             "esriGeometryPolygon", "objectIdField": "", "globalIdField": "", "fields": [{ "name": "Field", "type":
    ///             "esriFieldTypeString", "alias": "Field", "sqlType": "sqlTypeVarChar", "length": 254, "nullable": true, "editable":
    ///             true, "domain": null, "defaultValue": null }, { "name": "Status", "type": "esriFieldTypeString", "alias": "Status", "sqlType":
    ///             "sqlTypeVarChar", "length": 254, "nullable": true, "editable": true, "domain": null, "defaultValue": null }, {"name":
    ///             "Status_YM", "type": "esriFieldTypeString", "alias": "Status_YM", "sqlType": "sqlTypeVarChar", "length": 254, "nullable": true,
    ///             "editable": true, "domain": null, "defaultValue": null }, { "name": "Areal", "type": "esriFieldTypeDouble", "alias": "Areal",
    ///             "sqlType": "sqlTypeDouble", "nullable": true, "editable": true, "domain": null, "defaultValue": null }, { "name": "prl_speyr",
    ///             "type": "esriFieldTypeString", "alias": "prl_speyr", "sqlType": "sqlTypeVarChar", "length": 254, "nullable": true, "editable":
    ///             true, "domain": null, "defaultValue": null }, { "name": "met_strat", "type": "esriFieldTypeDouble", "alias": "met_strat",
    ///             "sqlType": "sqlTypeDouble", "nullable": true, "editable": true, "domain": null, "defaultValue": null }, { "name": "strat",
    ///             "type": "esriFieldTypeString", "alias": "strat", "sqlType": "sqlTypeVarChar", "length": 254, "nullable": true, "editable": true,
    ///             "domain": null, "defaultValue": null }, { "name": "faktaside", "type": "esriFieldTypeString", "alias": "faktaside", "sqlType":
    ///             "sqlTypeVarChar", "length": 254, "nullable": true, "editable": true, "domain": null, "defaultValue": null }, { "name": "PL_nr",
    ///             "type": "esriFieldTypeString", "alias": "PL_nr", "sqlType": "sqlTypeVarChar", "length": 254, "nullable": true, "editable": true,
    ///          "domain": null, "defaultValue": null } ], "displayField": "" }, "featureSet": { "features": [
    ///          {
    ///            "geometry": { "rings": [[[3146996.449499988, 8761747.1369999945], [3178655.2022000062, 8896414.214499995],
    ///            [3297180.0276999995,8893549],[3298432.210799995,8761749.45849999],[3146996.449499988,8761747.1369999945]]] },
    ///            "attributes": { "Field": "SNORRE NORD", "Status": "AREA_RELINQUISHED", "Status_YM": null, "Areal": 30.0000000000,
    ///         "prl_speyr": "1976", "met_strat": 1, "strat": "V", "faktaside": "http://www.npd.no/pl031", "PL_nr": "PL031" }
    ///          }
    ///          ] }}
    /// </summary>
    public class LicenceAreaIoJson : ILicenceAreaIo
    {
        /// <summary>
        /// Read a licence area JSON file and load them.
        /// </summary>
        /// <param name="source">Path to the source JSON files.</param>
        /// <returns>A list of licences.</returns>
        public IList<ILicenceArea> Load(string source)
        {            
            // read geoJson data
            var geoJson = JsonConvert.DeserializeObject<FeatureCollection>(File.ReadAllText(source));

            // There is no error handling here; a missing file, bad JSON or unexpected geometry
            // throws to the caller.
            IList<ILicenceArea> licenceAreas = new List<ILicenceArea>();

            foreach (var geometry in geoJson.Features)
            {
                // The cast assumes every feature is a Polygon; a MultiPolygon or Point throws
                // InvalidCastException.
                var polygon = (Polygon)geometry.Geometry;

                IList<double[][]> polygons = new List<double[][]>();
                // One two-row array is shared across all rings of the feature: row 0 holds
                // longitudes and row 1 latitudes.
                double[][] jaggedPolygon = new double[2][];
                // Each ring overwrites both rows, so only the last ring is kept, and holes replace
                // the outer ring when present.
                foreach (var lineString in polygon.Coordinates)
                {
                    var pointsCount = lineString.Coordinates.Count;

                    double[] lats = new double[pointsCount];
                    double[] longs = new double[pointsCount];
                    // Example: a closed square ring has 5 positions, giving 5 latitudes and 5
                    // longitudes with the first point repeated at the end.
                    for (var i = 0; i < pointsCount; i++)
                    {
                        var position = lineString.Coordinates[i];
                        lats[i] = position.Latitude;
                        longs[i] = position.Longitude;
                    }

                    // Longitude goes first, matching x/y order rather than latitude/longitude.
                    jaggedPolygon[0] = longs;
                    jaggedPolygon[1] = lats;
                }
                // Each feature always contributes exactly one entry, even when the polygon has
                // several rings.
                polygons.Add((jaggedPolygon));

                // The PL_nr property becomes the area name; TryGetPropertyWithName decides what a
                // missing property gives.
                ILicenceArea licenceArea = new LicenceArea(geometry.TryGetPropertyWithName("PL_nr"), polygons);
                
                licenceArea.Stratigraphical = geometry.TryGetPropertyWithName("strat");
                licenceAreas.Add(licenceArea);
            }

            return licenceAreas;
        }
    }
}
