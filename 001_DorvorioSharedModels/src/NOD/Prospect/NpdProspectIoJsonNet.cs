/*
 * Reads prospect records stored as GeoJSON features, or as a flat DTO document, and builds
 * NpdProspectCases objects from them. LoadAll walks a directory and hands each file to
 * LoadFromFile, which reads the text and passes it to LoadFromText. LoadFromText first turns the
 * geometry into a MultiPolygon, then maps the feature's property bag onto the prospect; each
 * grouped block may arrive as nested JSON text or as flat keys with a prefix such as "Reservoir_".
 * A "Case1" key switches it to serialised multi-case data, otherwise one case's resources,
 * parameters and remarks are read from the properties. LoadFromRawDataCosmos copies a
 * ProspectRawCosmosDto field by field, and the static Parse helpers turn numbers or alias strings
 * into ProspectType, HydrocarbonCase and SeismicDatabase, falling back to NotSet.
 */
using GeoJSON.Net;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using Dorvorio.Shared.Models.GeoJson;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Dorvorio.Shared.Models;
using Dorvorio.Shared.Models.Generic.Countries;
using Dorvorio.Shared.Models.GeoJson.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Newtonsoft.Json.Serialization;

namespace Dorvorio.Shared.Models.NOD.Prospect
{
    /// <summary>
    /// Implements INpdProspectIo with Newtonsoft.Json and GeoJSON.Net; it declares no fields, so
    /// every call works only on its own arguments and locals.
    /// </summary>
    public class NpdProspectIoJsonNet : INpdProspectIo
    {
        /// <summary>
        /// Load from directory
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public IList<INpdProspect> LoadAll(string source)
        {
            // Any file that is not a GeoJSON feature makes LoadFromText throw, and the whole call
            // then fails with no list returned. A feature whose geometry is a Point yields null,
            // and that null is still added to the list.
            IList<INpdProspect> prospects = new List<INpdProspect>();
            // Directory.GetFiles returns the full paths of files directly inside source, without
            // subfolders or an extension filter, and throws when the directory does not exist.
            var files = Directory.GetFiles(source);
            foreach (var file in files)
            {
                var prospect = LoadFromFile(file);
                prospects.Add(prospect);
            }
            return prospects;
        }

        /// <summary>
        /// Load from file
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public INpdProspect LoadFromFile(string source)
        {
            // Reads the whole file into one string; a missing file throws here, before any JSON is
            // parsed.
            var text = File.ReadAllText(source);
            return LoadFromText(text);
        }

        /// <summary>
        /// Parse from JSON content
        /// </summary>
        /// <param name="jsonString"></param>
        /// <returns></returns>
        public INpdProspect LoadFromText(string jsonString)
        {
            // Everything below runs inside one try whose catches only log and rethrow. Any failure
            // not handled by an inner handler therefore reaches the caller; only the nested
            // Reservoir block, the P10/P90 polygons and TryParseJsonProperty handle their own
            // errors.
            try
            {
                // The whole text is echoed to the console when the substring "properties" appears
                // nowhere in it; parsing still continues afterwards.
                if (!jsonString.Contains("properties"))
                {
                    Console.WriteLine(jsonString);
                }

                // Deserialises into GeoJSON.Net's Feature. Its Properties dictionary is what every
                // lookup below reads, and JSON numbers arrive there as boxed numeric values, not
                // strings, which is why the Parse helpers test the text form as well as the int
                // type.
                var feature = JsonConvert.DeserializeObject<Feature>(jsonString);

                // Every prospect geometry ends up as a MultiPolygon. A Polygon is wrapped into a
                // one-element MultiPolygon, and a LineString becomes a polygon whose only ring is
                // that line before being wrapped the same way. A Point leaves the method with null
                // before any property is read, and every other type goes to
                // GeoJsonParsingUtils.ToMultiPolygon.
                MultiPolygon geometry = null;
                if (feature.Geometry.Type == GeoJSONObjectType.Polygon)
                {
                    geometry = new MultiPolygon(new List<Polygon>() { GeoJsonParsingUtils.ToPolygon(feature.Geometry) });
                }
                else
                {
                    // A Point feature is not turned into a prospect: null is returned, and LoadAll
                    // stores that null unchanged.
                    if (feature.Geometry.Type == GeoJSONObjectType.Point) return null;
                    if (feature.Geometry.Type == GeoJSONObjectType.LineString)
                    {
                        var lineString = (LineString)feature.Geometry;
                        var polygon = new Polygon(new List<LineString> { lineString });
                        geometry = new MultiPolygon(new List<Polygon> { polygon });
                    }
                    else
                    {
                        geometry = GeoJsonParsingUtils.ToMultiPolygon(feature.Geometry);
                    }
                }

                var properties = feature.Properties;

                // Two key spellings are accepted for the name. When both exist, "Name" wins, and
                // "N/A" stays when neither is present.
                string name = "N/A";
                if (properties.TryGetValue("Name", out var nameObj))
                {
                    name = Utils.TryParseString(nameObj);
                }
                else if (properties.TryGetValue("ProspectName", out var nameObj2))
                {
                    name = Utils.TryParseString(nameObj2);
                }

                // The id follows the same pattern: "ObjectId" is checked before "OBJECTID", and
                // NpdProspect.DefaultNullIntValue marks an absent id.
                int objectId = NpdProspect.DefaultNullIntValue;
                if (properties.TryGetValue("ObjectId", out var objectIdObj))
                {
                    objectId = Utils.ParseInt(objectIdObj.ToString());
                }
                else if (properties.TryGetValue("OBJECTID", out var objectIdObj2))
                {
                    objectId = Utils.ParseInt(objectIdObj2.ToString());
                }

                // Guid.TryParse sets contentId to Guid.Empty when the text is not a GUID, so a
                // malformed value and a missing key give the same result and raise no exception.
                Guid contentId = Guid.Empty;
                if (properties.TryGetValue("ContentId", out var contentIdObj))
                {
                    Guid.TryParse(contentIdObj.ToString(), out contentId);
                }

                // The || short-circuits, so "ProspectType" is only read when "Type" is absent. The
                // empty-string fallback goes through ParseProspectType's string path and comes out
                // as ProspectType.NotSet.
                object prospectTypeObj;
                if (!(properties.TryGetValue("Type", out prospectTypeObj) || properties.TryGetValue("ProspectType", out prospectTypeObj)))
                {
                    prospectTypeObj = "";
                }

                // ParseProspectType accepts either form, so both {"Type": 1} and {"Type":
                // "Prospect"} give ProspectType.Prospect.
                ProspectType type = ParseProspectType(prospectTypeObj);

                // The prospect is created once identity, type and geometry are known; every later
                // block fills in or replaces its members.
                var prospect = new NpdProspectCases(name, objectId, contentId, type, geometry);
                // Meta-data
                prospect.Block = Utils.TryParseString(feature.TryGetPropertyWithName("Block"));
                prospect.ReportedByCompany = Utils.TryParseString(feature.TryGetPropertyWithName("ReportedByCompany"));
                prospect.ReferenceDocument = Utils.TryParseString(feature.TryGetPropertyWithName("ReferenceDocument"));
                prospect.AssessmentYear = Utils.ParseInt(feature.TryGetPropertyWithName("AssessmentYear"));
                prospect.CaseNumber = Utils.ParseInt(feature.TryGetPropertyWithName("CaseNumber"));
                // StructuralElement is read with the dictionary indexer, so this key must be
                // present. When it is missing, a KeyNotFoundException leaves the method through
                // the first catch after its message is written to the console.
                prospect.StructuralElement = Utils.TryParseString(properties["StructuralElement"]);
                prospect.TypeOfTrap = Utils.TryParseString(feature.TryGetPropertyWithName("TypeOfTrap"));
                prospect.WaterDepthMeterMsl = Utils.ParseDouble(feature.TryGetPropertyWithName("WaterDepthMeterMsl"));
                // The seismic value may be a number or a word; ParseSeismicDb resolves both, so 1
                // and "3D" both give ThreeDimensional.
                var seismicDbObj = feature.TryGetPropertyWithName("SeismicDatabase");
                prospect.SeismicDatabase = ParseSeismicDb(seismicDbObj);

                // A fresh ReservoirInfo is set first, so the prospect keeps an empty, non-null
                // reservoir when neither form is present or the nested JSON fails to parse.
                prospect.Reservoir = new ReservoirInfo();
                //  nested json or individual properties
                if (properties.TryGetValue("Reservoir", out var nestedReservoirNode))
                {
                    // The nested value is read as text and only handed to Json.NET when it begins
                    // with "{" after leading whitespace. A plain string is skipped without any
                    // message, and a parse failure is only logged, leaving the empty ReservoirInfo
                    // in place. When the "Reservoir" key exists, flat "Reservoir_" keys are never
                    // looked at.
                    var tryRead = Utils.TryParseString(nestedReservoirNode);
                    if (!string.IsNullOrWhiteSpace(tryRead) && tryRead.TrimStart().StartsWith("{")) // Check if content is valid JSON
                    {
                        try
                        {
                            var reservoirInfo = JsonConvert.DeserializeObject<ReservoirInfo>(tryRead);
                            prospect.Reservoir = reservoirInfo;
                        }
                        catch (Exception ex)
                        {
                            // Log parsing issue, but continue processing to allow for fallback/manual parameters
                            Console.WriteLine("JSON parse failed for Reservoir: " + ex.Message);
                        }
                    }
                }
                else if (properties.Keys.Any(x => x.StartsWith("Reservoir_"))) { 
                    // In the flat form, each "Reservoir_"-prefixed key maps to the field named
                    // after the prefix. Absent keys leave their field at its ReservoirInfo
                    // default, so a lone "Reservoir_SealLitho" fills only SealLitho.
                    if (properties.TryGetValue("Reservoir_ReservoirChronoFrom", out var reservoirChronoFromObj))
                    {
                        prospect.Reservoir.ReservoirChronoFrom = Utils.TryParseString(reservoirChronoFromObj);
                    }

                    if (properties.TryGetValue("Reservoir_ReservoirChronoTo", out var reservoirChronoToObj))
                    {
                        prospect.Reservoir.ReservoirChronoTo = Utils.TryParseString(reservoirChronoToObj);
                    }

                    if (properties.TryGetValue("Reservoir_ReservoirLithoFrom", out var reservoirLithoFromObj))
                    {
                        prospect.Reservoir.ReservoirLithoFrom = Utils.TryParseString(reservoirLithoFromObj);
                    }

                    if (properties.TryGetValue("Reservoir_ReservoirLithoTo", out var reservoirLithoToObj))
                    {
                        prospect.Reservoir.ReservoirLithoTo = Utils.TryParseString(reservoirLithoToObj);
                    }

                    if (properties.TryGetValue("Reservoir_SourceRockChronoPrimary", out var sourceRockChronoPrimaryObj))
                    {
                        prospect.Reservoir.SourceRockChronoPrimary = Utils.TryParseString(sourceRockChronoPrimaryObj);
                    }

                    if (properties.TryGetValue("Reservoir_SourceRockChronoSecondary", out var sourceRockChronoSecondaryObj))
                    {
                        prospect.Reservoir.SourceRockChronoSecondary = Utils.TryParseString(sourceRockChronoSecondaryObj);
                    }

                    if (properties.TryGetValue("Reservoir_SourceRockLithoPrimary", out var sourceRockLithoPrimaryObj))
                    {
                        prospect.Reservoir.SourceRockLithoPrimary = Utils.TryParseString(sourceRockLithoPrimaryObj);
                    }

                    if (properties.TryGetValue("Reservoir_SourceRockLithoSecondary", out var sourceRockLithoSecondaryObj))
                    {
                        prospect.Reservoir.SourceRockLithoSecondary = Utils.TryParseString(sourceRockLithoSecondaryObj);
                    }

                    if (properties.TryGetValue("Reservoir_SealChrono", out var sealChronoObj))
                    {
                        prospect.Reservoir.SealChrono = Utils.TryParseString(sealChronoObj);
                    }

                    if (properties.TryGetValue("Reservoir_SealLitho", out var sealLithoObj))
                    {
                        prospect.Reservoir.SealLitho = Utils.TryParseString(sealLithoObj);
                    }
                }

                // Probability follows the same nested-or-flat rule. Here the nested text goes
                // through TryParseJsonProperty, which returns null on plain text or bad JSON, and
                // the new Probability then stays in place.
                prospect.Probability = new Probability();
                if (properties.TryGetValue("Probability", out var nestedProbabilityNode))
                {
                    var tryRead = Utils.TryParseString(nestedProbabilityNode);
                    var probabilityInfo = TryParseJsonProperty<Probability>(tryRead);
                    if (probabilityInfo != null)
                    {
                        prospect.Probability = probabilityInfo;
                    }
                }
                else if (properties.Keys.Any(x => x.StartsWith("Probability_")))
                {
                    // Each flat probability value is turned into text first and then into a double
                    // by Utils.ParseDouble; only keys that are present are touched.
                    if (properties.TryGetValue("Probability_TotalCase", out var totalCaseObj)) {
                        prospect.Probability.TotalCase = Utils.ParseDouble(Utils.TryParseString(totalCaseObj));
                    }
                    if (properties.TryGetValue("Probability_OilCase", out var oilCaseObj)) {
                        prospect.Probability.OilCase = Utils.ParseDouble(Utils.TryParseString(oilCaseObj));
                    }
                    if (properties.TryGetValue("Probability_GasCase", out var gasCaseObj)) {
                        prospect.Probability.GasCase = Utils.ParseDouble(Utils.TryParseString(gasCaseObj));
                    }
                    if (properties.TryGetValue("Probability_OilAndGasCase", out var oilAndGasCaseObj)) {
                        prospect.Probability.OilAndGasCase = Utils.ParseDouble(Utils.TryParseString(oilAndGasCaseObj));
                    }
                    if (properties.TryGetValue("Probability_ReservoirP1", out var reservoirP1Obj)){ 
                        prospect.Probability.ReservoirP1 = Utils.ParseDouble(Utils.TryParseString(reservoirP1Obj));
                    }
                    if (properties.TryGetValue("Probability_TrapP2", out var trapP2Obj)) {
                        prospect.Probability.TrapP2 = Utils.ParseDouble(Utils.TryParseString(trapP2Obj));
                    }
                    if (properties.TryGetValue("Probability_ChargeP3", out var chargeP3Obj)) {
                        prospect.Probability.ChargeP3 = Utils.ParseDouble(Utils.TryParseString(chargeP3Obj));
                    }
                    if (properties.TryGetValue("Probability_RetentionP4", out var retentionP4Obj)) {
                        prospect.Probability.RetentionP4 = Utils.ParseDouble(Utils.TryParseString(retentionP4Obj));
                    }
                }

                // Write results
                prospect.Source = Utils.TryParseString(feature.TryGetPropertyWithName("Source"));
                // These descriptive strings, like Source just above, are read in both case
                // formats; only the data further down depends on the Case1 test.
                prospect.Evaluation = Utils.TryParseString(feature.TryGetPropertyWithName("Evaluation"));
                prospect.Result = Utils.TryParseString(feature.TryGetPropertyWithName("Result"));
                prospect.MainRisk = Utils.TryParseString(feature.TryGetPropertyWithName("MainRisk"));
                prospect.Play = Utils.TryParseString(feature.TryGetPropertyWithName("Play"));

                // OilCom Properties
                string belongsToLicence = NpdProspect.DefaultNullStringValue;
                // Only a non-empty value replaces NpdProspect.DefaultNullStringValue, so an empty
                // string in the file reads the same as a missing key.
                if (feature.Properties.TryGetValue("BelongsToLicence", out var o) && !string.IsNullOrEmpty(o.ToString()))
                {
                    belongsToLicence = Utils.TryParseString(o);
                }
                prospect.BelongsToLicence = belongsToLicence;

                // The licence reference is a nested object whose ToString text is parsed back into
                // a ContentIdentifier. There is no local catch here, so text that does not
                // deserialise as that type ends the whole load through the outer catch.
                if (feature.Properties.TryGetValue("LicenceRef", out var o2))
                {
                    if (o2 != null)
                    {
                        var licenceRef = JsonConvert.DeserializeObject<ContentIdentifier>(o2.ToString());
                        if (licenceRef != null) { prospect.LicenceRef = licenceRef; }
                    }
                }

                if (feature.Properties.TryGetValue("GeoxId", out var o3))
                {
                    // GeoxId goes through the three-argument Utils.ParseInt, with
                    // NpdProspect.DefaultNullIntValue passed in.
                    prospect.GeoxId = Utils.ParseInt(o3.ToString(), NpdProspect.DefaultNullIntValue, null);
                }

                if (feature.Properties.TryGetValue("RepId", out var o4))
                {
                    prospect.RepId = Utils.TryParseString(o4);
                }

                // CountryCode is read as text and mapped by CountryUtils.TryParseCountryEnum; the
                // prospect's CountryCode is left untouched when the key is absent.
                if (feature.Properties.TryGetValue("CountryCode", out var countryCodeObj))
                {
                    var countryCode = Utils.TryParseString(countryCodeObj);
                    prospect.CountryCode = CountryUtils.TryParseCountryEnum(countryCode);
                }

                // The P10 and P90 outlines are nested MultiPolygon JSON. Unlike LicenceRef, a
                // failure here is caught, printed in full and turned into a null polygon, so one
                // bad outline does not stop the load.
                if (feature.Properties.TryGetValue("P10Polygon", out var extentPolygonP10Obj))
                {
                    if (extentPolygonP10Obj != null)
                    {
                        try { prospect.P10Polygon = JsonConvert.DeserializeObject<MultiPolygon>(extentPolygonP10Obj.ToString()); }
                        catch (Exception e) { Console.WriteLine(e); prospect.P10Polygon = null; }
                    }
                }
                if (feature.Properties.TryGetValue("P90Polygon", out var extentPolygonP90Obj))
                {
                    if (extentPolygonP90Obj != null)
                    {
                        try { prospect.P90Polygon = JsonConvert.DeserializeObject<MultiPolygon>(extentPolygonP90Obj.ToString()); }
                        catch (Exception e) { Console.WriteLine(e); prospect.P90Polygon = null; }

                    }
                }

                // Write results - Case
                if (properties.ContainsKey("Case1"))
                {
                    // The presence of "Case1" chooses the format. With it, up to three serialised
                    // Case objects are read and added under their 1-based index; without it, the
                    // else branch fills the first case from flat or nested properties. A key whose
                    // value is null is skipped, so Case2 can still be added when Case1 is null. In
                    // this branch the resources, parameters, top-of-reservoir values and comments
                    // are not read from the file.
                    if (properties.TryGetValue("Case1", out var caseObj1))
                    {
                        if (caseObj1 != null)
                        {
                            var volumes1 = JsonConvert.DeserializeObject<Case>(caseObj1.ToString());
                            prospect.AddCase(volumes1, 1); // serialized json was already 1-index based
                        }
                    }

                    if (properties.TryGetValue("Case2", out var caseObj2))
                    {
                        if (caseObj2 != null)
                        {
                            var volumes2 = JsonConvert.DeserializeObject<Case>(caseObj2.ToString());
                            prospect.AddCase(volumes2, 2); // serialized json was already 1-index based
                        }
                    }

                    if (properties.TryGetValue("Case3", out var caseObj3))
                    {
                        if (caseObj3 != null)
                        {
                            var volumes3 = JsonConvert.DeserializeObject<Case>(feature.TryGetPropertyWithName("Case3"));
                            prospect.AddCase(volumes3, 3); // serialized json was already 1-index based
                        }
                    }
                }
                else
                {
                    // In the single-case format, the "Case" property sets only the hydrocarbon
                    // type of Case1. For example, "Oil/Gas" lower-cases to "oil/gas" and maps to
                    // OilAndGas, while "Oil & Gas" matches no alias and gives NotSet.
                    var hcCaseObj = feature.TryGetPropertyWithName("Case");
                    prospect.Case1.HcCase = ParseHcCase(hcCaseObj);

                    // In-place resources come either as one nested JSON object or as flat keys
                    // named InPlaceResources_<phase>_<statistic>. The nested key wins when both
                    // exist, and a parse failure keeps the empty Resources set here.
                    prospect.InPlaceResources = new Resources();
                    if (properties.TryGetValue("InPlaceResources", out var nestedInPlaceNode))
                    {
                        var tryRead = Utils.TryParseString(nestedInPlaceNode);
                        var inPlaceResources = TryParseJsonProperty<Resources>(tryRead);
                        if (inPlaceResources != null)
                        {
                            prospect.InPlaceResources = inPlaceResources;
                        }
                    } else if (properties.Keys.Any(x => x.StartsWith("InPlaceResources_")))
                    {
                        // Each of the four phases is gated by its own prefix test, so a file that
                        // carries only OilMainPhase keys never touches the other phase objects.
                        // Inside a phase, LowP90, BaseMode, BaseMean and HighP10 are each set only
                        // when their key is present.
                        if (properties.Keys.Any(x => x.StartsWith("InPlaceResources_GasMainPhase")))
                        {
                            if (properties.TryGetValue("InPlaceResources_GasMainPhase_LowP90", out var value))
                            {
                                prospect.InPlaceResources.GasMainPhase.LowP90 = Utils.ParseDouble(value.ToString());
                            }
                            if (properties.TryGetValue("InPlaceResources_GasMainPhase_BaseMode", out var value2))
                            {
                                prospect.InPlaceResources.GasMainPhase.BaseMode = Utils.ParseDouble(value2.ToString());
                            }
                            if (properties.TryGetValue("InPlaceResources_GasMainPhase_BaseMean", out var value3))
                            {
                                prospect.InPlaceResources.GasMainPhase.BaseMean = Utils.ParseDouble(value3.ToString());
                            }
                            if (properties.TryGetValue("InPlaceResources_GasMainPhase_HighP10", out var value4))
                            {
                                prospect.InPlaceResources.GasMainPhase.HighP10 = Utils.ParseDouble(value4.ToString());
                            }
                        }
                        if (properties.Keys.Any(x => x.StartsWith("InPlaceResources_GasAssociatedPhase"))) {
                            if (properties.TryGetValue("InPlaceResources_GasAssociatedPhase_LowP90", out var value))
                            {
                                prospect.InPlaceResources.GasAssociatedPhase.LowP90 = Utils.ParseDouble(value.ToString());
                            }
                            if (properties.TryGetValue("InPlaceResources_GasAssociatedPhase_BaseMode", out var value2))
                            {
                                prospect.InPlaceResources.GasAssociatedPhase.BaseMode = Utils.ParseDouble(value2.ToString());
                            }
                            if (properties.TryGetValue("InPlaceResources_GasAssociatedPhase_BaseMean", out var value3))
                            {
                                prospect.InPlaceResources.GasAssociatedPhase.BaseMean = Utils.ParseDouble(value3.ToString());
                            }
                            if (properties.TryGetValue("InPlaceResources_GasAssociatedPhase_HighP10", out var value4))
                            {
                                prospect.InPlaceResources.GasAssociatedPhase.HighP10 = Utils.ParseDouble(value4.ToString());
                            }
                        }
                        if (properties.Keys.Any(x => x.StartsWith("InPlaceResources_OilMainPhase"))) {
                            if (properties.TryGetValue("InPlaceResources_OilMainPhase_LowP90", out var value))
                            {
                                prospect.InPlaceResources.OilMainPhase.LowP90 = Utils.ParseDouble(value.ToString());
                            }
                            if (properties.TryGetValue("InPlaceResources_OilMainPhase_BaseMode", out var value2))
                            {
                                prospect.InPlaceResources.OilMainPhase.BaseMode = Utils.ParseDouble(value2.ToString());
                            }
                            if (properties.TryGetValue("InPlaceResources_OilMainPhase_BaseMean", out var value3))
                            {
                                prospect.InPlaceResources.OilMainPhase.BaseMean = Utils.ParseDouble(value3.ToString());
                            }
                            if (properties.TryGetValue("InPlaceResources_OilMainPhase_HighP10", out var value4))
                            {
                                prospect.InPlaceResources.OilMainPhase.HighP10 = Utils.ParseDouble(value4.ToString());
                            }
                        }
                        if (properties.Keys.Any(x => x.StartsWith("InPlaceResources_OilAssociatedPhase"))) {
                            if (properties.TryGetValue("InPlaceResources_OilAssociatedPhase_LowP90", out var value))
                            {
                                prospect.InPlaceResources.OilAssociatedPhase.LowP90 = Utils.ParseDouble(value.ToString());
                            }
                            if (properties.TryGetValue("InPlaceResources_OilAssociatedPhase_BaseMode", out var value2))
                            {
                                prospect.InPlaceResources.OilAssociatedPhase.BaseMode = Utils.ParseDouble(value2.ToString());
                            }
                            if (properties.TryGetValue("InPlaceResources_OilAssociatedPhase_BaseMean", out var value3))
                            {
                                prospect.InPlaceResources.OilAssociatedPhase.BaseMean = Utils.ParseDouble(value3.ToString());
                            }
                            if (properties.TryGetValue("InPlaceResources_OilAssociatedPhase_HighP10", out var value4))
                            {
                                prospect.InPlaceResources.OilAssociatedPhase.HighP10 = Utils.ParseDouble(value4.ToString());
                            }
                        }
                    }

                    // Recoverable resources repeat the in-place layout under the
                    // "RecoverableResources" name and prefix, with the same precedence and the
                    // same empty fallback.
                    prospect.RecoverableResources = new Resources();
                    if (properties.TryGetValue("RecoverableResources", out var nestedRecoverableNode))
                    {
                        var tryRead = Utils.TryParseString(nestedRecoverableNode);
                        var recoverableResources = TryParseJsonProperty<Resources>(tryRead);
                        if (recoverableResources != null)
                        {
                            prospect.RecoverableResources = recoverableResources;
                        }
                    } else if (properties.Keys.Any(x => x.StartsWith("RecoverableResources_")))
                    {
                        // The same per-phase prefix gating as in the in-place block applies here.
                        if (properties.Keys.Any(x => x.StartsWith("RecoverableResources_GasMainPhase"))) {
                            if (properties.TryGetValue("RecoverableResources_GasMainPhase_LowP90", out var value))
                            {
                                prospect.RecoverableResources.GasMainPhase.LowP90 = Utils.ParseDouble(value.ToString());
                            }
                            if (properties.TryGetValue("RecoverableResources_GasMainPhase_BaseMode", out var value2))
                            {
                                prospect.RecoverableResources.GasMainPhase.BaseMode = Utils.ParseDouble(value2.ToString());
                            }
                            if (properties.TryGetValue("RecoverableResources_GasMainPhase_BaseMean", out var value3))
                            {
                                prospect.RecoverableResources.GasMainPhase.BaseMean = Utils.ParseDouble(value3.ToString());
                            }
                            if (properties.TryGetValue("RecoverableResources_GasMainPhase_HighP10", out var value4))
                            {
                                prospect.RecoverableResources.GasMainPhase.HighP10 = Utils.ParseDouble(value4.ToString());
                            }
                        }
                        if (properties.Keys.Any(x => x.StartsWith("RecoverableResources_GasAssociatedPhase"))) {
                            if (properties.TryGetValue("RecoverableResources_GasAssociatedPhase_LowP90", out var value))
                            {
                                prospect.RecoverableResources.GasAssociatedPhase.LowP90 = Utils.ParseDouble(value.ToString());
                            }
                            if (properties.TryGetValue("RecoverableResources_GasAssociatedPhase_BaseMode", out var value2))
                            {
                                prospect.RecoverableResources.GasAssociatedPhase.BaseMode = Utils.ParseDouble(value2.ToString());
                            }
                            if (properties.TryGetValue("RecoverableResources_GasAssociatedPhase_BaseMean", out var value3))
                            {
                                prospect.RecoverableResources.GasAssociatedPhase.BaseMean = Utils.ParseDouble(value3.ToString());
                            }
                            if (properties.TryGetValue("RecoverableResources_GasAssociatedPhase_HighP10", out var value4))
                            {
                                prospect.RecoverableResources.GasAssociatedPhase.HighP10 = Utils.ParseDouble(value4.ToString());
                            }
                        }
                        if (properties.Keys.Any(x => x.StartsWith("RecoverableResources_OilMainPhase"))) {
                            if (properties.TryGetValue("RecoverableResources_OilMainPhase_LowP90", out var value))
                            {
                                prospect.RecoverableResources.OilMainPhase.LowP90 = Utils.ParseDouble(value.ToString());
                            }
                            if (properties.TryGetValue("RecoverableResources_OilMainPhase_BaseMode", out var value2))
                            {
                                prospect.RecoverableResources.OilMainPhase.BaseMode = Utils.ParseDouble(value2.ToString());
                            }
                            if (properties.TryGetValue("RecoverableResources_OilMainPhase_BaseMean", out var value3))
                            {
                                prospect.RecoverableResources.OilMainPhase.BaseMean = Utils.ParseDouble(value3.ToString());
                            }
                            if (properties.TryGetValue("RecoverableResources_OilMainPhase_HighP10", out var value4))
                            {
                                prospect.RecoverableResources.OilMainPhase.HighP10 = Utils.ParseDouble(value4.ToString());
                            }
                        }
                        if (properties.Keys.Any(x => x.StartsWith("RecoverableResources_OilAssociatedPhase"))) { 
                            if (properties.TryGetValue("RecoverableResources_OilAssociatedPhase_LowP90", out var value))
                            {
                                prospect.RecoverableResources.OilAssociatedPhase.LowP90 = Utils.ParseDouble(value.ToString());
                            }
                            if (properties.TryGetValue("RecoverableResources_OilAssociatedPhase_BaseMode", out var value2))
                            {
                                prospect.RecoverableResources.OilAssociatedPhase.BaseMode = Utils.ParseDouble(value2.ToString());
                            }
                            if (properties.TryGetValue("RecoverableResources_OilAssociatedPhase_BaseMean", out var value3))
                            {
                                prospect.RecoverableResources.OilAssociatedPhase.BaseMean = Utils.ParseDouble(value3.ToString());
                            }
                            if (properties.TryGetValue("RecoverableResources_OilAssociatedPhase_HighP10", out var value4))
                            {
                                prospect.RecoverableResources.OilAssociatedPhase.HighP10 = Utils.ParseDouble(value4.ToString());
                            }
                        }

                    }

                    // Parameters accept either the nested object or flat keys of the form
                    // Parameters_<name>_Base. The flat form can set only the Base value of each
                    // parameter, so any other statistic has to come through the nested JSON.
                    prospect.Parameters = new ProspectParameters();
                    if (properties.TryGetValue("Parameters", out var nestedParametersNode))
                    {
                        var tryRead = Utils.TryParseString(nestedParametersNode);
                        var parameters = TryParseJsonProperty<ProspectParameters>(tryRead);
                        if (parameters != null)
                        {
                            prospect.Parameters = parameters;
                        }
                    } else if (properties.Keys.Any(x => x.StartsWith("Parameters_"))) {
                        // Each flat key is optional. A file with only "Parameters_Porosity_Base"
                        // fills Porosity.Base and leaves every other parameter at its
                        // ProspectParameters default.
                        if (properties.TryGetValue("Parameters_DepthToTopOfProspect_Base", out var value))
                        {
                            prospect.Parameters.DepthToTopOfProspect.Base = Utils.ParseDouble(Utils.TryParseString(value));
                        }
                        if (properties.TryGetValue("Parameters_AreaOfClosure_Base", out var value2))
                        {
                            prospect.Parameters.AreaOfClosure.Base = Utils.ParseDouble(Utils.TryParseString(value2));
                        }
                        if (properties.TryGetValue("Parameters_ReservoirThickness_Base", out var value3))
                        {
                            prospect.Parameters.ReservoirThickness.Base = Utils.ParseDouble(Utils.TryParseString(value3));
                        }
                        if (properties.TryGetValue("Parameters_HcColumnInProspect_Base", out var value4))
                        {
                            prospect.Parameters.HcColumnInProspect.Base = Utils.ParseDouble(Utils.TryParseString(value4));
                        }
                        if (properties.TryGetValue("Parameters_GrossRockVol_Base", out var value5))
                        {
                            prospect.Parameters.GrossRockVol.Base = Utils.ParseDouble(Utils.TryParseString(value5));
                        }
                        if (properties.TryGetValue("Parameters_NetGross_Base", out var value6))
                        {
                            prospect.Parameters.NetGross.Base = Utils.ParseDouble(Utils.TryParseString(value6));
                        }
                        if (properties.TryGetValue("Parameters_Porosity_Base", out var value7))
                        {
                            prospect.Parameters.Porosity.Base = Utils.ParseDouble(Utils.TryParseString(value7));
                        }
                        if (properties.TryGetValue("Parameters_Permeability_Base", out var value8))
                        {
                            prospect.Parameters.Permeability.Base = Utils.ParseDouble(Utils.TryParseString(value8));
                        }
                        if (properties.TryGetValue("Parameters_WaterSaturation_Base", out var value9))
                        {
                            prospect.Parameters.WaterSaturation.Base = Utils.ParseDouble(Utils.TryParseString(value9));
                        }
                        if (properties.TryGetValue("Parameters_Bg_Base", out var value10))
                        {
                            prospect.Parameters.Bg.Base = Utils.ParseDouble(Utils.TryParseString(value10));
                        }
                        if (properties.TryGetValue("Parameters_Bo_Base", out var value11))
                        {
                            prospect.Parameters.Bo.Base = Utils.ParseDouble(Utils.TryParseString(value11));
                        }
                        if (properties.TryGetValue("Parameters_GorFreeGas_Base", out var value12))
                        {
                            prospect.Parameters.GorFreeGas.Base = Utils.ParseDouble(Utils.TryParseString(value12));
                        }
                        if (properties.TryGetValue("Parameters_GorOil_Base", out var value13))
                        {
                            prospect.Parameters.GorOil.Base = Utils.ParseDouble(Utils.TryParseString(value13));
                        }
                        if (properties.TryGetValue("Parameters_RecovOilMain_Base", out var value14))
                        {
                            prospect.Parameters.RecovOilMain.Base = Utils.ParseDouble(Utils.TryParseString(value14));
                        }
                        if (properties.TryGetValue("Parameters_RecovGasAss_Base", out var value16))
                        {
                            prospect.Parameters.RecovGasAss.Base = Utils.ParseDouble(Utils.TryParseString(value16));
                        }
                        if (properties.TryGetValue("Parameters_RecovGasMain_Base", out var value17))
                        {
                            prospect.Parameters.RecovGasMain.Base = Utils.ParseDouble(Utils.TryParseString(value17));
                        }
                        if (properties.TryGetValue("Parameters_RecovLiquidAss_Base", out var value18))
                        {
                            prospect.Parameters.RecovLiquidAss.Base = Utils.ParseDouble(Utils.TryParseString(value18));
                        }
                    }

                    // Temperature and pressure at the reservoir top are read only in the
                    // single-case format.
                    prospect.TemperatureTopRes = Utils.ParseDouble(feature.TryGetPropertyWithName("TemperatureTopRes"));
                    prospect.PressureTopRes = Utils.ParseDouble(feature.TryGetPropertyWithName("PressureTopRes"));

                    // The three cutoff criteria are stored as free text.
                    prospect.CutoffCriteria1 = Utils.TryParseString(feature.TryGetPropertyWithName("CutoffCriteria1"));
                    prospect.CutoffCriteria2 = Utils.TryParseString(feature.TryGetPropertyWithName("CutoffCriteria2"));
                    prospect.CutoffCriteria3 = Utils.TryParseString(feature.TryGetPropertyWithName("CutoffCriteria3"));

                    // The nearest-infrastructure reference is parsed like LicenceRef, from the
                    // value's JSON text into a ContentIdentifier, and also has no local catch.
                    if (feature.Properties.TryGetValue("NearestRelevantInfrastructure", out var nearestInfraObj))
                    {
                        if (nearestInfraObj != null)
                        {
                            var nearestInfraInfo = JsonConvert.DeserializeObject<ContentIdentifier>(nearestInfraObj.ToString());
                            if (nearestInfraInfo != null) { prospect.NearestRelevantInfrastructure = nearestInfraInfo; }
                        }
                    }

                    if (feature.Properties.TryGetValue("NearestRelevantInfraKm", out var nearestInfraKmObj))
                    {
                        // NearestRelevantInfraKm uses the three-argument Utils.ParseDouble, with
                        // NpdProspect.DefaultNullDoubleValue passed in.
                        prospect.NearestRelevantInfraKm = Utils.ParseDouble(nearestInfraKmObj.ToString(), NpdProspect.DefaultNullDoubleValue, null);
                    }

                    // Comments are passed to AppendComment rather than assigned to a property.
                    prospect.AppendComment(Utils.TryParseString(feature.TryGetPropertyWithName("Comments")));
                }

                return prospect;
            }
            catch (KeyNotFoundException ex)
            {
                // Both catches only print the message and rethrow with throw;, which keeps the
                // original exception type and stack trace for the caller.
                Console.WriteLine(ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Parse raw data structure.
        /// </summary>
        /// <param name="text">JSON-structured string</param>
        /// <returns></returns>
        public INpdProspect LoadFromRawDataCosmos(string text)
        {
            // Maps a document already shaped like ProspectRawCosmosDto field by field, with far
            // fewer conversions than LoadFromText. Text that deserialises to null, such as "null",
            // yields a null prospect.
            var raw = JsonConvert.DeserializeObject<ProspectRawCosmosDto>(text);
            if (raw == null) return null;

            // Base identifiers
            var name = raw.Name;
            // Guid.Parse throws on a missing or malformed ReferenceContentId, whereas LoadFromText
            // falls back to Guid.Empty.
            var contentId = Guid.Parse(raw.ReferenceContentId);
            var objectId = raw.ObjectId;

            // Type parsing (API already sends enum; but handle numeric / string safely)
            var type = ParseProspectType(raw.ProspectType);

            // The DTO geometry is passed on as it is, without the Polygon, LineString or Point
            // handling applied to GeoJSON features.
            var prospect = new NpdProspectCases(name, objectId, contentId, type, raw.Geometry);
            // Meta-data
            prospect.Block = raw.Block;
            prospect.ReportedByCompany = raw.ReportedByCompany;
            prospect.ReferenceDocument = raw.ReferenceDocument;
            prospect.AssessmentYear = raw.AssessmentYear;
            prospect.CaseNumber = raw.CaseNumber;
            prospect.StructuralElement = raw.StructuralElement;
            prospect.WaterDepthMeterMsl = raw.WaterDepthMeterMsl;
            // The seismic database arrives as a number here and goes straight to the int mapping:
            // 0 gives TwoDimensional, 1 gives ThreeDimensional and anything else gives NotSet.
            prospect.SeismicDatabase = ParseSeismicDbFromInt(raw.SeismicDatabase);
            prospect.TypeOfTrap = raw.TypeOfTrap;
            // Reservoir and Probability are assigned directly from the DTO; no empty default is
            // created for them here.
            prospect.Reservoir = raw.Reservoir;
            prospect.Probability = raw.Probability;

            // Cases
            prospect.AddCase(raw.Case1, 1);
            // Case1 is always passed to AddCase, while Case2 and Case3 are added only when the DTO
            // holds them. No resource or parameter fields are read outside these cases.
            if (raw.Case2 != null) prospect.AddCase(raw.Case2, 2);
            if (raw.Case3 != null) prospect.AddCase(raw.Case3, 3);

            // Descriptions
            prospect.Source = raw.Source;
            prospect.Evaluation = raw.Evaluation;
            prospect.Result = raw.Result;
            prospect.MainRisk = raw.MainRisk;
            prospect.Play = raw.Play;

            // Oilcom
            prospect.BelongsToLicence = raw.BelongsToLicence;
            // Licence and country fields are copied directly; only CountryCode is converted,
            // through CountryUtils.TryParseCountryEnum.
            prospect.LicenceRef = raw.LicenceRef;
            prospect.GeoxId = raw.GeoxId;
            prospect.RepId = raw.RepId;
            prospect.CountryCode = CountryUtils.TryParseCountryEnum(raw.CountryCode);
            prospect.P10Polygon = raw.P10Polygon;
            prospect.P90Polygon = raw.P90Polygon;

            return prospect;
        }

        #region Parse static

        /// <summary>
        /// Accepts a boxed int, any value whose text is an invariant-culture integer (such as a
        /// boxed long from JSON), or a string alias. For example, 2 and "2" give Lead, "Discovery"
        /// gives Discovery and "X" gives NotSet.
        /// </summary>
        public static ProspectType ParseProspectType(object prospectTypeObj)
        {
            if (prospectTypeObj is int || int.TryParse(prospectTypeObj.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var _))
            {
                return ParseProspectTypeFromInt(Utils.ParseInt(prospectTypeObj.ToString()));
            }
            else if (prospectTypeObj is string)
            {
                // This line is reached only when the invariant parse above failed; it retries with
                // the current culture before falling back to the alias table.
                if (int.TryParse(prospectTypeObj.ToString(), out var numberResult))
                {
                    return ParseProspectTypeFromInt(numberResult);
                }
                return ParseProspectTypeFromString(prospectTypeObj.ToString());
            }

            // Only values that are neither integers nor strings get here, such as a bool or a
            // nested JSON object.
            return ProspectType.NotSet;
        }

        /// <summary>
        /// Integer codes map as 0 to Discovery, 1 to Prospect and 2 to Lead; negative or larger
        /// values give NotSet.
        /// </summary>
        private static ProspectType ParseProspectTypeFromInt(int type)
        {
            switch (type)
            {
                case 0: return ProspectType.Discovery;
                case 1: return ProspectType.Prospect;
                case 2: return ProspectType.Lead;
                default: return ProspectType.NotSet;
            }
        }

        private static ProspectType ParseProspectTypeFromString(string type)
        {
            // Matching is done on the whole lower-cased string, so surrounding spaces or extra
            // words fall through to NotSet; " lead" does not match "lead".
            type = type.ToLower();
            switch (type)
            {
                case "p": return ProspectType.Prospect;
                case "prosp": return ProspectType.Prospect;
                case "prospect": return ProspectType.Prospect;
                case "prospects": return ProspectType.Prospect;
                case "lead": return ProspectType.Lead;
                case "leads": return ProspectType.Lead;
                case "l": return ProspectType.Lead;
                case "d": return ProspectType.Discovery;
                case "disc": return ProspectType.Discovery;
                case "discovery": return ProspectType.Discovery;
                default: return ProspectType.NotSet;
            }
        }

        /// <summary>
        /// Uses the same decision order as ParseProspectType but yields a HydrocarbonCase; the
        /// single-case branch sends the feature's "Case" value here.
        /// </summary>
        public static HydrocarbonCase ParseHcCase(object hcCaseObj)
        {
            if (hcCaseObj is int || int.TryParse(hcCaseObj.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var _))
            {
                return ParseHcCaseFromInt(Utils.ParseInt(hcCaseObj.ToString()));
            }
            else if (hcCaseObj is string)   // e.g. "Oil"
            {
                // As in ParseProspectType, a second integer parse with the current culture runs
                // before the alias table.
                if (int.TryParse(hcCaseObj.ToString(), out var numberResult))
                {
                    return ParseHcCaseFromInt(numberResult);
                }
                return ParseHcCaseFromString(hcCaseObj.ToString());
            }

            return HydrocarbonCase.NotSet;
        }

        /// <summary>
        /// Codes map as 0 to Oil, 1 to Gas and 2 to OilAndGas. No integer code gives Other, which
        /// is reachable only through the string "other".
        /// </summary>
        private static HydrocarbonCase ParseHcCaseFromInt(int hcType)
        {
            switch (hcType)
            {
                case 0: return HydrocarbonCase.Oil;
                case 1: return HydrocarbonCase.Gas;
                case 2: return HydrocarbonCase.OilAndGas;
                default: return HydrocarbonCase.NotSet;
            }
        }

        private static HydrocarbonCase ParseHcCaseFromString(string hcType)
        {
            // The value is lower-cased before matching. The oil-and-gas spellings differ only in
            // their separator, so "OIL+GAS" becomes "oil+gas" and maps to OilAndGas.
            hcType = hcType.ToLower();
            switch (hcType)
            {
                case "oil": return HydrocarbonCase.Oil;
                case "o": return HydrocarbonCase.Oil;
                case "gas": return HydrocarbonCase.Gas;
                case "g": return HydrocarbonCase.Gas;
                case "oilandgas": return HydrocarbonCase.OilAndGas;
                case "oil/gas": return HydrocarbonCase.OilAndGas;
                case "oilgas": return HydrocarbonCase.OilAndGas;
                case "oil-gas": return HydrocarbonCase.OilAndGas;
                case "oil&gas": return HydrocarbonCase.OilAndGas;
                case "oil gas": return HydrocarbonCase.OilAndGas;
                case "oil+gas": return HydrocarbonCase.OilAndGas;
                case "other": return HydrocarbonCase.Other;
                default: return HydrocarbonCase.NotSet;
            }
        }

        /// <summary>
        /// Uses the same decision order but yields a SeismicDatabase; the metadata block sends the
        /// feature's "SeismicDatabase" value here.
        /// </summary>
        public static SeismicDatabase ParseSeismicDb(object seismicDbObj)
        {
            if (seismicDbObj is int || int.TryParse(seismicDbObj.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var _))
            {
                return ParseSeismicDbFromInt(Utils.ParseInt(seismicDbObj.ToString()));
            }
            else if (seismicDbObj is string)
            {
                if (int.TryParse(seismicDbObj.ToString(), out var numberResult))
                {
                    return ParseSeismicDbFromInt(numberResult);
                }
                return ParseSeismicDatabaseFromString(seismicDbObj.ToString());
            }

            return SeismicDatabase.NotSet;
        }

        /// <summary>
        /// Codes map as 0 to TwoDimensional and 1 to ThreeDimensional, with other values giving
        /// NotSet; LoadFromRawDataCosmos calls this method directly.
        /// </summary>
        private static SeismicDatabase ParseSeismicDbFromInt(int type)
        {
            switch (type)
            {
                case 0: return SeismicDatabase.TwoDimensional;
                case 1: return SeismicDatabase.ThreeDimensional;
                default: return SeismicDatabase.NotSet;
            }
        }

        private static SeismicDatabase ParseSeismicDatabaseFromString(string type)
        {
            // "2D" and "TwoDimensional" both lower-case to keys in this switch, while a spelling
            // such as "2-D" gives NotSet.
            type = type.ToLower();
            switch (type)
            {
                case "2d": return SeismicDatabase.TwoDimensional;
                case "twodimensional": return SeismicDatabase.TwoDimensional;
                case "3d": return SeismicDatabase.ThreeDimensional;
                case "threedimensional": return SeismicDatabase.ThreeDimensional;
                default: return SeismicDatabase.NotSet;
            }
        }
        

        #endregion

        #region Local helper methods

        /// <summary>
        /// Converts a nested property's text into T and returns null instead of throwing, so
        /// callers keep the default they created first. Empty or whitespace text returns null
        /// without any console output.
        /// </summary>
        private T TryParseJsonProperty<T>(string text) where T : class
        {
            if (string.IsNullOrWhiteSpace(text)) return null;

            // Only text that starts with "{" after leading whitespace is treated as JSON; anything
            // else is logged together with its content and gives null.
            if (text.TrimStart().StartsWith("{")) // Check if content is valid JSON
            {
                try
                {
                    // FloatParseHandling.Double reads non-integer numbers as double, and
                    // MissingMemberHandling.Ignore lets the JSON carry fields that T does not
                    // declare.
                    var settings = new JsonSerializerSettings
                    {
                        FloatParseHandling = FloatParseHandling.Double,
                        MissingMemberHandling = MissingMemberHandling.Ignore
                    };
                    return JsonConvert.DeserializeObject<T>(text, settings);
                }
                catch (Exception)
                {
                    // Any deserialisation error is reduced to a console line naming T, and the
                    // exception itself is dropped.
                    Console.WriteLine("Failed to parse JSON for type " + typeof(T).Name);
                    return null;
                }
            }
            else
            {
                Console.WriteLine(
                    "Plain text found where JSON expected for " + typeof(T).Name + ": " + text);
                return null;
            }
        }

        #endregion
    }
}
