/*
 * Flat stored form of a prospect, built by Newtonsoft.Json through the JsonConstructor. It accepts
 * two layouts: records that already carry case objects in case1 to case3, and records whose
 * case-level values sit at top level, which the constructor folds into a single Case1. The data
 * provider is taken as given or created from a dataSource string. Geometry arrives untyped and is
 * turned into a MultiPolygon whether the JSON holds a MultiPolygon or a Polygon.
 */
using System;
using System.Collections.Generic;
using GeoJSON.Net;
using GeoJSON.Net.Geometry;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.Internal;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Newtonsoft.Json;

namespace Dorvorio.Shared.Models.NOD.Prospect
{
    public class ProspectRawCosmosDto
    {
        public string Name { get; set; }
        public int ObjectId { get; set; }
        
        public string Block { get; set; }
        
        public string ProspectType { get; set; }
        
        public string Case { get; set; }
        
        public string ReportedByCompany { get; set; }
        
        public string ReferenceDocument { get; set; }
        
        public int AssessmentYear { get; set; }
        
        public int CaseNumber { get; set; }
        
        public string StructuralElement { get; set; }

        public double WaterDepthMeterMsl { get; set; }

        public int SeismicDatabase { get; set; }

        public string TypeOfTrap { get; set; }

        /// <summary>
        /// Case1 is always non-null after construction. Case2 and Case3 are set only when case1 was
        /// supplied, and even then they may be null.
        /// </summary>
        public Case Case1 { get; set; }
        
        public Case Case2 { get; set; }
        
        public Case Case3 { get; set; }
        
        public Resources InPlaceResources { get; set; }
        
        public Resources RecoverableResources { get; set; }
        
        public ReservoirInfo Reservoir { get; set; }
        
        public Probability Probability { get; set; }
        
        public ProspectParameters Parameters { get; set; }

        public double TemperatureTopRes { get; set; }

        public double PressureTopRes { get; set; }

        public string CutoffCriteria1 { get; set; }

        public string CutoffCriteria2 { get; set; }

        public string CutoffCriteria3 { get; set; }

        public string Comments { get; set; }
        
        public string Source { get; set; }
        
        public string Evaluation { get; set; }
        
        public string Result { get; set; }
        
        public string MainRisk { get; set; }
        
        public string Play { get; set; }
        
        public string BelongsToLicence { get; set; }
        
        public ContentIdentifier LicenceRef { get; set; }
        
        public ContentIdentifier NearestRelevantInfrastructure { get; set; }
        
        public double NearestRelevantInfraKm { get; set; }

        public int GeoxId { get; set; }
        
        public string RepId { get; set; }

        /// <summary>
        /// Null when the JSON had neither a dataProvider object nor a non-empty dataSource.
        /// </summary>
        public DataProviderDto DataProvider { get; set; }
        
        public string CountryCode { get; set; }
        
        public string ReferenceContentId { get; set; }
        
        public MultiPolygon P10Polygon { get; set; }
        
        public MultiPolygon P90Polygon { get; set; }
        
        /// <summary>
        /// Always a MultiPolygon; a single Polygon in the JSON is wrapped into one.
        /// </summary>
        public MultiPolygon Geometry { get; set; }
        
        /// <summary>
        /// Newtonsoft.Json fills these parameters from JSON keys matched by name and passes default
        /// values, null or zero, for keys it does not find. dataSource has no property of its own
        /// and serves only to create a provider.
        /// </summary>
        [JsonConstructor]
        public ProspectRawCosmosDto(string name, int objectId, string block,
                                    string prospectType, string @case, string reportedByCompany, string referenceDocument, 
                                    int assessmentYear, int caseNumber, string structuralElement, 
                                    double waterDepthMeterMsl, int seismicDatabase, string typeOfTrap, 
                                    Case case1, Case case2, Case case3,
                                    Resources inPlaceResources, Resources recoverableResources, ReservoirInfo reservoir, 
                                    Probability probability, ProspectParameters parameters, 
                                    double temperatureTopRes, double pressureTopRes, 
                                    string cutoffCriteria1, string cutoffCriteria2, string cutoffCriteria3,
                                    string comments, string source, string evaluation, string result, string mainRisk, string play, 
                                    string belongsToLicence, ContentIdentifier licenceRef, 
                                    ContentIdentifier nearestRelevantInfrastructure, double nearestRelevantInfraKm,
                                    int geoxId, string repId, string dataSource, DataProviderDto dataProvider,
                                    string countryCode, string referenceContentId, 
                                    MultiPolygon p10Poly, MultiPolygon p90Poly, object geometry)
        {
            Name = name;
            ObjectId = objectId;
            Block = block;
            ProspectType = prospectType;
            ReportedByCompany = reportedByCompany;
            ReferenceDocument = referenceDocument;
            AssessmentYear = assessmentYear;
            StructuralElement = structuralElement;
            WaterDepthMeterMsl = waterDepthMeterMsl;
            SeismicDatabase = seismicDatabase;
            TypeOfTrap = typeOfTrap;
            Reservoir = reservoir;
            Probability = probability;

            // A supplied case1 means the record already holds per-case objects, and these are
            // copied as they are. Otherwise one Case numbered OneOfOne is built from the top-level
            // resources, parameters, temperatures, cutoffs, infrastructure and comments, with its
            // kind taken from NpdProspectIoJsonNet.ParseHcCase on the @case text. The constructor
            // assigns those arguments only to that Case and not to the like-named properties here.
            if (case1 != null)
            {
                Case1 = case1;
                Case2 = case2;
                Case3 = case3;
            }
            else
            {
                Case1 = new Case(Prospect.Case.ProspectCaseNumber.OneOfOne,
                    NpdProspectIoJsonNet.ParseHcCase(@case), 
                    inPlaceResources, recoverableResources, parameters,
                    temperatureTopRes, pressureTopRes,
                    cutoffCriteria1, cutoffCriteria2, cutoffCriteria3,
                    nearestRelevantInfrastructure, nearestRelevantInfraKm,
                    comments);
            }
            
            Source = source;
            Evaluation = evaluation;
            Result = result;
            MainRisk = mainRisk;
            Play = play;
            BelongsToLicence = belongsToLicence;
            LicenceRef = licenceRef;
            GeoxId = geoxId;
            RepId = repId;
            
            // The provider comes from a supplied dataProvider first. Failing that, a new
            // DataProviderDto is created, tagged ContentTypeConstants.DataProvider, with a fresh
            // random id and dataSource passed as both of its next two arguments, so deserializing
            // the same record twice gives two different provider ids.
            if (dataProvider != null)
            {
                DataProvider = dataProvider;
            }
            else if(!string.IsNullOrEmpty(dataSource))
            {
                // create new data source
                DataProvider = new DataProviderDto(ContentTypeConstants.DataProvider, Guid.NewGuid().ToString(), dataSource, dataSource, "", "");
            }
            
            CountryCode = countryCode;
            ReferenceContentId = referenceContentId;
            P10Polygon = p10Poly;
            P90Polygon = p90Poly;

            // The raw geometry text is tried as a MultiPolygon first, and any exception falls
            // through to a Polygon parse wrapped in a one-item MultiPolygon. If that second parse
            // also throws, or geometry is null, the exception leaves the constructor and the
            // record cannot be built.
            try
            {
                var geo = JsonConvert.DeserializeObject<MultiPolygon>(geometry.ToString());
                Geometry = geo;
            }
            catch (Exception e)
            {
                var geo = JsonConvert.DeserializeObject<Polygon>(geometry.ToString());
                Geometry = new MultiPolygon(new List<Polygon> { geo });
            }
        }
    }
}
