/*
 * Represents a prospect that carries a single hydrocarbon case directly on the object, along with
 * its outline inherited from MultiPolygonObject and separate P10/P90 outlines. Construction runs
 * through a chain. The short constructors supply Guid.Empty or an empty MultiPolygon, the JSON
 * constructor fills every other field with sentinel defaults, and the full constructor assigns
 * everything. The case-list members required by INpdProspect never hold cases here, and AddCase
 * and RemoveCase throw, so multi-case data has to live in NpdProspectCases. The static sentinels
 * at the end also supply the numeric defaults of Phase and Probability.
 */
using System;
using System.Collections.Generic;
using GeoJSON.Net.Geometry;
using Dorvorio.Shared.Models.GeoJson.Models;
using Dorvorio.Shared.Models.Generic.Countries;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Newtonsoft.Json;

namespace Dorvorio.Shared.Models.NOD.Prospect
{
    public class NpdProspect : MultiPolygonObject, INpdProspect
    {
        public string ContentType => "Prospect";
        public Guid ContentId { get; }
        public int ObjectId { get; }
        public string Name { get; }
        public string Block { get; set; }
        public Country CountryCode { get; set; }
        public ProspectType ProspectType { get; }
        /// <summary>
        /// Because this property is named Case, the JSON constructor maps the "Case" JSON property
        /// onto its hcCase parameter.
        /// </summary>
        public HydrocarbonCase Case { get; }
        public string ReportedByCompany { get; set; }
        public string ReferenceDocument { get; set; }
        public int AssessmentYear { get; set; }
        public int CaseNumber { get; set; }
        public string StructuralElement { get; set; }
        public string TypeOfTrap { get; set; }
        public double WaterDepthMeterMsl { get; set; }
        public SeismicDatabase SeismicDatabase { get; set; }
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
        private string _comments;
        /// <summary>
        /// [JsonProperty] lets Json.NET use the private setter during deserialization. That setter
        /// overwrites _comments directly, whereas AppendComment concatenates.
        /// </summary>
        [JsonProperty]
        public string Comments {
            get => _comments; 
            private set => _comments = value;
        }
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
        public MultiPolygon P10Polygon { get; set; }
        public MultiPolygon P90Polygon { get; set; }

        /// <summary>
        /// No constructor assigns Case1, Case2, Case3 or NumberOfCases, so on every instance of
        /// this class they stay null and 0.
        /// </summary>
        public Case Case1 { get; }
        public Case Case2 { get; }
        public Case Case3 { get; }
        public int NumberOfCases { get; }

        /// <summary>
        /// A single-case prospect has no case list (Case1-Case3 are fixed at construction);
        /// cases are added to an NpdProspectCases.
        /// </summary>
        public void AddCase(Case prospectCase, int caseNumber)
        {
            throw new NotSupportedException("NpdProspect holds a single case; use NpdProspectCases to add cases.");
        }

        /// <summary>
        /// A single-case prospect has no case list; cases are removed from an NpdProspectCases.
        /// </summary>
        public void RemoveCase(int caseNumber)
        {
            throw new NotSupportedException("NpdProspect holds a single case; use NpdProspectCases to remove cases.");
        }

        /// <summary>
        /// Uses Guid.Empty as the content id and a MultiPolygon with no polygons as the outline.
        /// </summary>
        public NpdProspect(string prospectName, int objectId, ProspectType type,
            HydrocarbonCase hcCase) : this(prospectName, objectId, Guid.Empty, type, hcCase, new MultiPolygon(new List<Polygon>())){}
        public NpdProspect(string prospectName, int objectId, Guid contentId, ProspectType prospectType, HydrocarbonCase hcCase) : this(prospectName, objectId, contentId, prospectType, hcCase, new MultiPolygon(new List<Polygon>())){}

        /// <summary>
        /// Every field this constructor does not take starts as a sentinel: empty strings for text,
        /// 0 for AssessmentYear and CaseNumber, NaN for doubles, -999 for GeoxId and NotSet for
        /// SeismicDatabase. LicenceRef, NearestRelevantInfrastructure and the P10/P90 outlines
        /// start as null, and resources, reservoir, probability and parameters get fresh objects.
        /// Settable properties present in the JSON but absent from this parameter list are filled
        /// afterwards through their setters.
        /// </summary>
        [JsonConstructor]
        public NpdProspect(string name, int objectId, Guid contentId, ProspectType prospectType, [JsonProperty("Case")] HydrocarbonCase hcCase,
            MultiPolygon polygon) : this(name, objectId, contentId,"", prospectType, hcCase, "", "", 0, 0, "", "", DefaultNullDoubleValue, SeismicDatabase.NotSet, new Resources(), new Resources(), new ReservoirInfo(), new Probability(), new ProspectParameters(), DefaultNullDoubleValue, DefaultNullDoubleValue, "", "", "", "", "", "", "", "", "", "", null, null, DefaultNullDoubleValue, DefaultNullIntValue, "", null, null, polygon) {}

        /// <summary>
        /// Assigns each argument as given, with no null checks. CountryCode is not a parameter, so
        /// it keeps its default unless it is set later.
        /// </summary>
        public NpdProspect(string name, int objectId, Guid contentId, string block, ProspectType prospectType, HydrocarbonCase hcCase, string reportedByCompany, string referenceDocument, int assessmentYear, int caseNumber, string structuralElement, string typeOfTrap, double waterDepthMeterMsl, SeismicDatabase seismicDatabase, Resources inPlaceResources, Resources recoverableResources, ReservoirInfo reservoir, Probability probability, ProspectParameters parameters, double temperatureTopRes, double pressureTopRes, string cutoffCriteria1, string cutoffCriteria2, string cutoffCriteria3, string comments, string source, string evaluation, string result, string mainRisk, string play, string belongsToLicence, ContentIdentifier licRef, ContentIdentifier nearestRelevantInfrastructure, double nearestRelevantInfraKm, int geoxId, string repId, MultiPolygon p10Poly, MultiPolygon p90Poly, MultiPolygon polygonData) : base(polygonData)
        {
            ContentId = contentId;
            ObjectId = objectId;
            Name = name;
            Block = block;
            ProspectType = prospectType;
            Case = hcCase;
            ReportedByCompany = reportedByCompany;
            ReferenceDocument = referenceDocument;
            AssessmentYear = assessmentYear;
            CaseNumber = caseNumber;
            StructuralElement = structuralElement;
            TypeOfTrap = typeOfTrap;
            WaterDepthMeterMsl = waterDepthMeterMsl;
            SeismicDatabase = seismicDatabase;
            InPlaceResources = inPlaceResources;
            RecoverableResources = recoverableResources;
            Reservoir = reservoir;
            Probability = probability;
            Parameters = parameters;
            TemperatureTopRes = temperatureTopRes;
            PressureTopRes = pressureTopRes;
            CutoffCriteria1 = cutoffCriteria1;
            CutoffCriteria2 = cutoffCriteria2;
            CutoffCriteria3 = cutoffCriteria3;
            // _comments is still null at this point, so the null guard makes this store exactly
            // the given text, or an empty string for a null argument.
            AppendComment(comments);
            Source = source;
            Evaluation = evaluation;
            Result = result;
            MainRisk = mainRisk;
            Play = play;
            BelongsToLicence = belongsToLicence;
            LicenceRef = licRef;
            NearestRelevantInfrastructure = nearestRelevantInfrastructure;
            NearestRelevantInfraKm = nearestRelevantInfraKm;
            GeoxId = geoxId;
            RepId = repId;
            P10Polygon = p10Poly;
            P90Polygon = p90Poly;
        }

        /// <summary>
        /// After the first call, _comments is never null. Comments are concatenated with no
        /// separator, so "a" then "b" gives "ab".
        /// </summary>
        public void AppendComment(string comment)
        {
            if(_comments == null)
                _comments = "";
            _comments += comment;
        }

        // Default null values
        public static double DefaultNullDoubleValue = double.NaN;
        /// <summary>
        /// -999 marks an unset integer; the JSON constructor gives it to GeoxId. The NaN double
        /// sentinel above can't be detected with ==, because NaN is unequal to itself, so checks
        /// need double.IsNaN. Phase and Probability read that public static field each time they
        /// are built, so reassigning it changes later defaults.
        /// </summary>
        public static int DefaultNullIntValue = -999;
        /// <summary>
        /// String sentinel for text. The constructors shown fill unset text with empty strings
        /// rather than this value.
        /// </summary>
        public static string DefaultNullStringValue = "Not set";
    }
}
