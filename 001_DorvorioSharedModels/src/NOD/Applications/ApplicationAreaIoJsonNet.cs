/*
 * Turns JSON into ApplicationArea objects from two shapes: a GeoJSON Feature whose properties bag
 * carries the attributes, and a flat stored record deserialized into ApplicationAreaRawCosmosDto.
 * The Feature path first reads the geometry and the constructor values, using fallback keys and
 * defaults, then builds the area and sets optional fields only when their key exists.
 * Stratigraphic, ApplicationYear, ApplicationNo and Comments are read with the indexer, so a
 * feature that lacks any of them fails the whole load. Participants and WorkProgram arrive as
 * nested JSON text and are parsed in their own try blocks, so bad text there is logged and
 * skipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using Dorvorio.Shared.Models.Generic.Countries;
using Dorvorio.Shared.Models.GeoJson;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.Internal.Utils;
using Newtonsoft.Json;
using Utils = Dorvorio.Shared.Models.GeoJson.GeoJsonParsingUtils;

namespace Dorvorio.Shared.Models.NOD.Applications
{
    public class ApplicationAreaIoJsonNet : IApplicationAreaIo
    {
        public IApplicationArea LoadFromText(string jsonString)
        {
             // Stays null until the constructor call below. Both catch blocks rethrow, so a caller
             // only ever receives a fully built area.
             ApplicationArea appLicence = null;
            try
            {
                // Text without a properties key is only written to the console; parsing goes ahead
                // either way.
                if (!jsonString.Contains("properties"))
                {
                    Console.WriteLine(jsonString);
                }

                Feature npdFeature = JsonConvert.DeserializeObject<Feature>(jsonString);
                var featGeo = npdFeature.Geometry;
                MultiPolygon mPoly = GeoJsonParsingUtils.ToMultiPolygon(featGeo);
                IDictionary<string, object> npdJsonProperties = npdFeature.Properties;

                // Name wins over ApplicationName; with neither key the area is named N/A.
                string name = "N/A";
                if (npdJsonProperties.TryGetValue("Name", out var value))
                {
                    name = GeoJsonParsingUtils.TryParseString(value);
                }
                else if (npdJsonProperties.TryGetValue("ApplicationName", out object valueAppName))
                {
                    name = GeoJsonParsingUtils.TryParseString(valueAppName);
                }

                // The id is taken from ContentId, then from Id, and becomes a new random Guid when
                // both are missing or the value found prints as empty. A random id differs on
                // every load, so loading the same feature twice gives two distinct ContentIds.
                // Text that is not a Guid makes the Guid constructor throw, and the outer catch
                // logs and rethrows it.
                Guid contentId = Guid.Empty;  
                if (npdJsonProperties.TryGetValue("ContentId", out object valueContentId))
                {
                    if (!string.IsNullOrEmpty(valueContentId.ToString()))
                    {
                        contentId = new Guid(GeoJsonParsingUtils.TryParseString(valueContentId));
                    }
                    else
                    {
                        contentId = Guid.NewGuid();
                    }
                }
                else if (npdJsonProperties.TryGetValue("Id", out object valueId))
                {
                    if (!string.IsNullOrEmpty(valueId.ToString()))
                    {
                        contentId = new Guid(GeoJsonParsingUtils.TryParseString(valueId));
                    }
                    else
                    {
                        contentId = Guid.NewGuid();
                    }
                }
                else
                {
                    contentId = Guid.NewGuid();
                }
                
                
                // -999 marks an area whose feature has neither ObjectId nor OBJECTID.
                int objectId = -999;
                if (npdJsonProperties.TryGetValue("ObjectId", out var valueObjectId))
                {
                    objectId = Conversions.ParseInt(valueObjectId.ToString());
                }
                else if (npdJsonProperties.TryGetValue("OBJECTID", out var valueObjectIdCaps))
                {
                    objectId = Conversions.ParseInt(valueObjectIdCaps.ToString());
                }
                
                var countryCode = Country.NotSet;
                if (npdJsonProperties.TryGetValue("CountryCode", out var valueCountryCode))
                {
                    countryCode = CountryUtils.TryParseCountryEnum(valueCountryCode.ToString());
                }
                
                // Operator wins over OperatorApplicantName; NotSet is kept when both are absent.
                string operatorName = "NotSet";
                if (npdJsonProperties.TryGetValue("Operator", out var valueOperator))
                {
                    operatorName = GeoJsonParsingUtils.TryParseString(valueOperator);
                }
                else if (npdJsonProperties.TryGetValue("OperatorApplicantName", out var valueAltOperator))
                {
                    operatorName = GeoJsonParsingUtils.TryParseString(valueAltOperator);
                }

                // Only the constructor values are needed here; every later assignment fills a
                // settable property on the area already built.
                appLicence = new ApplicationArea(name, objectId, operatorName, countryCode, contentId,
                    mPoly);
                
                if (npdJsonProperties.TryGetValue("Blocks", out var valueBlocks))
                {
                    var blocks = GeoJsonParsingUtils.TryParseStringArray(valueBlocks);
                    appLicence.Blocks = blocks;
                }

                if (npdJsonProperties.TryGetValue("ApplicationId", out var valueApplicationId))
                {
                    // Unlike its neighbours, this value is copied with ToString rather than
                    // TryParseString.
                    appLicence.ApplicationId = valueApplicationId.ToString();
                }
                
                if (npdJsonProperties.TryGetValue("Region", out var valueRegion))
                {
                    appLicence.Region = GeoJsonParsingUtils.TryParseString(valueRegion);
                }

                // The indexer makes Stratigraphic a required key. If it is missing,
                // KeyNotFoundException goes to the catch below and the load is abandoned.
                appLicence.Stratigraphic = GeoJsonParsingUtils.TryParseString(npdJsonProperties["Stratigraphic"]);
                
                if (npdJsonProperties.TryGetValue("StratigraphicDelimitation", out var valueStrat))
                {
                    appLicence.StratigraphicDelimitation = GeoJsonParsingUtils.TryParseString(valueStrat);
                }
                
                if (npdJsonProperties.TryGetValue("LicenseReferenceForAdditionalAcreage", out var valueLicensePhase))
                {
                    appLicence.LicenseReferenceForAdditionalAcreage = GeoJsonParsingUtils.TryParseString(valueLicensePhase);
                }
                
                // Both values are required in the same way as Stratigraphic.
                appLicence.ApplicationYear = Conversions.ParseInt(npdJsonProperties["ApplicationYear"].ToString());
                appLicence.ApplicationNo = Conversions.ParseInt(npdJsonProperties["ApplicationNo"].ToString());

                if (npdJsonProperties.TryGetValue("ApplicationDeliveredBy", out var valueApplicationDel))
                {
                    appLicence.ApplicationDeliveredBy = GeoJsonParsingUtils.TryParseString(valueApplicationDel);
                }

                if (npdJsonProperties.TryGetValue("FeePaidBy", out var valueFee))
                {
                    appLicence.FeePaidBy = GeoJsonParsingUtils.TryParseString(valueFee);
                }

                // A date is set only when the key exists and DateTime.TryParse accepts its text
                // under the current culture. Otherwise the property keeps default(DateTime), which
                // is DateTime.MinValue.
                if (npdJsonProperties.TryGetValue("ExpectedDateGranted", out var valueDateGr) && DateTime.TryParse(valueDateGr.ToString(), out DateTime dateGr))
                {
                    appLicence.ExpectedDateGranted = dateGr;
                }
                
                if (npdJsonProperties.TryGetValue("ExpectedDateValidTo", out var valueDateValid) && DateTime.TryParse(valueDateValid.ToString(), out DateTime dateValid))
                {
                    appLicence.ExpectedDateValidTo = dateValid;
                }

                // Prospect.Utils.TryParseString turns a null value into an empty string, which is
                // skipped; the text of any other value is parsed as a JSON list of Participant.
                if (npdJsonProperties.TryGetValue("Participants", out var participants))
                {
                    var partiObj = Prospect.Utils.TryParseString(participants);
                    if (!partiObj.Equals(""))
                    {
                        // A local catch, so malformed participant JSON is logged and the area is
                        // still returned, just without participants.
                        try
                        {
                            var participantsJson =
                                JsonConvert.DeserializeObject<List<Participant>>(partiObj);
                            if (participantsJson != null)
                            {
                                foreach (var part in participantsJson)
                                {
                                    // The deserialized objects are added as they are, so
                                    // AddParticipant is not needed.
                                    appLicence.Participants.Add(part);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e);
                        }
                    }
                }

                // Handled like Participants, but the values are merged into the WorkProgram the
                // constructor created, because that property has no setter.
                if (npdJsonProperties.TryGetValue("WorkProgram", out var wP))
                {
                    var wpObj = Prospect.Utils.TryParseString(wP);
                    if (!wpObj.Equals(""))
                    {
                        try
                        {
                            var wpJson =
                                JsonConvert.DeserializeObject<WorkProgram>(wpObj);
                            if (wpJson != null)
                            {
                                appLicence.WorkProgram.ExtensionPeriod = wpJson.ExtensionPeriod;
                                appLicence.WorkProgram.UseWorkProgramFromAnotherLicense = wpJson.UseWorkProgramFromAnotherLicense;
                                // Phases are appended after the two scalar settings. An exception
                                // part-way leaves the phases added so far in place, because the
                                // catch only logs.
                                foreach (var phase in wpJson.Phases)
                                {
                                    appLicence.WorkProgram.AddPhase(phase);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e);
                        }
                    }
                }
                
                // Comments is required. Its setter appends, and on this fresh area that leaves
                // exactly the parsed text.
                appLicence.Comments = GeoJsonParsingUtils.TryParseString(npdJsonProperties["Comments"]);
            }
            catch (KeyNotFoundException eKeyNotFound)
            {
                Console.Write(eKeyNotFound.Message);
                throw;
            }
            catch (Exception e)
            {
                Console.Write(e.Message);
                throw;
            }

            return appLicence;
        }
        
        /// <summary>
        /// Builds the area from the flat DTO with no fallback keys or defaults of its own, since
        /// the DTO constructor already turned most null strings into empty ones. Returns null when
        /// the JSON text is the literal null. Nothing here catches exceptions, so a missing or
        /// malformed ReferenceContentId makes Guid.Parse throw to the caller.
        /// </summary>
        public IApplicationArea LoadFromRawDataCosmos(string text)
        {
            var rawCosmos = JsonConvert.DeserializeObject<ApplicationAreaRawCosmosDto>(text);

            if (rawCosmos == null) return null;

            string name = rawCosmos.Name;
            Guid contentId = Guid.Parse(rawCosmos.ReferenceContentId);
            
            int objectId = rawCosmos.ObjectId;
            
            var countryCode = CountryUtils.TryParseCountryEnum(rawCosmos.CountryCode);
            
            ApplicationArea appLicence = new ApplicationArea(name, objectId, rawCosmos.Operator, countryCode, contentId,
                rawCosmos.Geometry);

            appLicence.Blocks = rawCosmos.Blocks;
            appLicence.ApplicationYear = rawCosmos.ApplicationYear;
            appLicence.ApplicationId = rawCosmos.ApplicationId;
            appLicence.ApplicationNo = rawCosmos.ApplicationNo;
            appLicence.Region = rawCosmos.Region;
            appLicence.Stratigraphic = rawCosmos.Stratigraphic;
            appLicence.StratigraphicDelimitation = rawCosmos.StratigraphicDelimitation;
            appLicence.LicenseReferenceForAdditionalAcreage = rawCosmos.LicenseReferenceForAdditionalAcreage;
            appLicence.ApplicationDeliveredBy = rawCosmos.ApplicationDeliveredBy;
            appLicence.FeePaidBy = rawCosmos.FeePaidBy;

            // Dates are stored as strings in the DTO; text that TryParse rejects leaves
            // DateTime.MinValue.
            if (DateTime.TryParse(rawCosmos.ExpectedDateGranted, out DateTime dateGranted))
            {
                appLicence.ExpectedDateGranted = dateGranted;
            }
            
            if (DateTime.TryParse(rawCosmos.ExpectedDateValidTo, out DateTime dateValidTo))
            {
                appLicence.ExpectedDateValidTo = dateValidTo;
            }
            
            // Called on a fresh area, so Comments ends up holding the DTO's text.
            appLicence.AppendComment(rawCosmos.Comments);

            // Participants are rebuilt through AddParticipant from the DTO's objects.
            if (rawCosmos.Participants != null)
            {
                foreach (var participant in rawCosmos.Participants)
                {
                    appLicence.AddParticipant(participant.CompanyName, participant.OperatorPartner, participant.SharePreferred, participant.ShareLower, participant.ShareUpper);
                }
            }

            // The extension period and phases are copied into the WorkProgram the constructor
            // already created.
            if (rawCosmos.WorkProgram != null)
            {
                appLicence.WorkProgram.SetExtensionPeriod(rawCosmos.WorkProgram.ExtensionPeriod);
                foreach (var phase in rawCosmos.WorkProgram.Phases)
                {
                    appLicence.WorkProgram.AddPhase(phase);
                }
            }

            return appLicence;
        }
    }
}
