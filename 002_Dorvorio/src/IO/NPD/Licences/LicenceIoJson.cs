using System.Collections.Generic;
using System.IO;
using Dorvorio.IO.NPD.Licences;
using Dorvorio.IO.utils;
using Dorvorio.Models.NPD.Licences;

using UnityEngine;

//third party

using Newtonsoft.Json;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;

namespace Dorvorio.IO.NPD.Licences
{
    /// <summary>
    /// Loads product licence from the Norwegian Petroleum Directory site using JSON raw data.
    ///
    /// Data format derived from :
    ///            {
    ///            "layerDefinitions": null, "isVisible": false, "showLegend": false, "opacity": 1, "outFields": null, "capabilities":
    ///            "Data", "ArcGISProperties": { "title": "Quads.shp" }, "serviceLayerType": "path", "drawingInfo": { "renderer": {
    ///            "type": "uniqueValue", "field1": "PL_nr", "defaultSymbol": { "type": "esriSMS", "style": "esriSMSCircle", "color":
    ///            [227, 26, 28, 153 ], "size": 4, "angle": 0, "xoffset": 0, "yoffset": 0, "outline": { "type": "esriSLS", "style":
    ///            "esriSLSSolid", "color": [110, 110, 110, 255], "width": 1 } }, "uniqueValueInfos": [{ "value": "PL007", "symbol": {
    ///            "type": "esriSMS", "style": "esriSMSCircle", "color": [197,90,17, 153], "size": 4, "angle": 0, "xoffset": 0, "yoffset":
    ///            0, "outline": { "type": "esriSLS", "style":"esriSLSSolid", "color": [110, 90, 17, 255], "width": 1 } } }, ] }, "fields":
    ///            [ { "name": "Field", "alias": "Field", "type":"esriFieldTypeString" }, { "name": "Status", "alias": "Status", "type":
    ///            "esriFieldTypeString"}, { "name": "Status_YM", "alias": "Status_YM", "type": "esriFieldTypeString" }, { "name": "Areal",
    ///            "alias": "Areal", "type": "esriFieldTypeDouble"}, { "name": "prl_speyr", "alias": "prl_speyr", "type":  "esriFieldTypeString"
    ///            }, { "name": "met_strat", "alias": "met_strat", "type": "esriFieldTypeDouble"}, { "name": "strat", "alias": "strat", "type":
    ///            "esriFieldTypeString"},{ "name": "faktaside", "alias": "faktaside", "type": "esriFieldTypeString"}, { "name": "PL_nr",
    ///            "alias": "PL_nr", "type": "esriFieldTypeString"} ] "minScale": 0, "maxScale": 0, "fields": null, "featureCollection":{ "layers":
    ///            [{ "layerDefinition": { "geometryType": "esriGeometryPolygon", "objectIdField": "", "globalIdField": "", "fields":[{ "name":
    ///            "Field", "type": "esriFieldTypeString", "alias": "Field", "sqlType": "sqlTypeVarChar", "length": 254, "nullable": true,
    ///            "editable": true, "domain": null, "defaultValue": null }, { "name": "Status", "type": "esriFieldTypeString", "alias":
    ///            "Status", "sqlType": "sqlTypeVarChar", "length": 254, "nullable": true, "editable": true, "domain": null, "defaultValue":
    ///            null }, { "name": "Status_YM", "type": "esriFieldTypeString", "alias": "Status_YM", "sqlType": "sqlTypeVarChar", "length":
    ///            254, "nullable": true, "editable": true, "domain": null, "defaultValue": null }, { "name": "Areal", "type":
    ///            "esriFieldTypeDouble", "alias": "Areal", "sqlType": "sqlTypeDouble", "nullable": true, "editable": true, "domain": null,
    ///            "defaultValue": null }, { "name": "prl_speyr", "type": "esriFieldTypeString", "alias": "prl_speyr", "sqlType":
    ///            "sqlTypeVarChar", "length": 254, "nullable": true, "editable": true, "domain": null, "defaultValue": null }, { "name":
    ///            "met_strat", "type": "esriFieldTypeDouble", "alias": "met_strat", "sqlType": "sqlTypeDouble", "nullable": true, "editable":
    ///            true,"domain": null, "defaultValue": null}, { "name": "strat", "type": "esriFieldTypeString",  "alias": "strat", "sqlType":
    ///            "sqlTypeVarChar", "length": 254, "nullable": true, "editable" : true, "domain": null, "defaultValue": null }, { "name":
    ///            "faktaside", "type": "esriFieldTypeString", "alias": "faktaside", "sqlType": "sqlTypeVarChar", "length": 254, "nullable":
    ///            true, "editable": true, "domain": null, "defaultValue": null }, { "name": "PL_nr", "type": "esriFieldTypeString", "alias":
    ///            "PL_nr", "sqlType": "sqlTypeVarChar", "length": 254, "nullable": true, "editable": true, "domain": null, "defaultValue": null } ],
    ///            "displayField": "" }, "featureSet": { "features": [ { "geometry": { "rings": [[3146996.449499988, 8761747.1369999945],
    ///            [3178655.2022000062, 8896414.214499995], [3297180.0276999995, 8893549],[3298432.210799995, 8761749.45849999],[3146996.449499988,
    ///            8761747.1369999945]]] },"attributes": { "Field": "SNORRE NORD","Status": "AREA_RELINQUISHED", "Status_YM": null, "Areal":
    ///            30.0000000000, "prl_speyr": "1976", "met_strat": 1, "strat": "V", "faktaside": "http://www.npd.no/pl031", "PL_nr": "PL031" }
    ///            } ] }},
    /// </summary>
    public class LicenceIoJson : ILicenceIo
    {
        /// <summary>
        /// Read a licence JSON file and load them.
        /// </summary>
        /// <param name="textReader">Reader on the source JSON data.</param>
        /// <returns>A list of licences.</returns>
        public IList<ILicence> Load(TextReader textReader)
        {
            // read geoJson data
            var geoJson = JsonConvert.DeserializeObject<FeatureCollection>(textReader.ReadToEnd());

            // Deserialisation throws straight to the caller; this method catches nothing.
            IList<ILicence> licences = new List<ILicence>();

            // A null Features collection would throw here; an empty one gives an empty list.
            foreach (var geometry in geoJson.Features)
            {               
                // Only name and stratigraphy are filled, and every other licence field keeps its
                // default value.
                ILicence licence = new Licence();
                // The "strat" and "PL_nr" property names must match the feature attributes
                // exactly.
                licence.StratigraphicalLicencing = geometry.TryGetPropertyWithName("strat");
                licence.ProductionLicense = geometry.TryGetPropertyWithName("PL_nr");
                // Features are added in file order, and duplicate PL_nr values are kept as
                // separate licences.
                licences.Add(licence);
             }      

            return licences;
        }
    }
}
