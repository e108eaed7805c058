/*
 * Represents a prospect that can hold one to three assessment cases. Prospect-wide fields are
 * stored on the object, and case-specific ones are stored in Case objects. Properties such as
 * Case, InPlaceResources, Parameters, TemperatureTopRes, the cutoff criteria, nearest
 * infrastructure and Comments read and write Case1 only, so every constructor creates Case1 before
 * they are touched. AddCase and RemoveCase fill or empty the Case2 and Case3 slots and relabel the
 * ProspectCaseNumber of each remaining case, and NumberOfCases is counted from the filled slots.
 * One constructor turns any INpdProspect, such as a single-case NpdProspect, into this form.
 */
using System;
using System.Collections.Generic;
using GeoJSON.Net.Geometry;
using Dorvorio.Shared.Models.GeoJson.Models;
using Dorvorio.Shared.Models.Generic.Countries;
using Dorvorio.Shared.Models.Internal.DataManagement;
using static Dorvorio.Shared.Models.NOD.Prospect.Case;

namespace Dorvorio.Shared.Models.NOD.Prospect
{
    public class NpdProspectCases : MultiPolygonObject, INpdProspect
    {
        public string ContentType => "Prospect";
        public Guid ContentId { get; }
        public int ObjectId { get; set; }
        public string Name { get; set; }
        public string Block { get; set; }
        public Country CountryCode { get; set; }
        public ProspectType ProspectType { get; set; }
        public string ReportedByCompany { get; set; }
        public string ReferenceDocument { get; set; }
        public int AssessmentYear { get; set; }
        public int CaseNumber { get; set; }
        public string StructuralElement { get; set; }
        public string TypeOfTrap { get; set; }
        public double WaterDepthMeterMsl { get; set; }
        public SeismicDatabase SeismicDatabase { get; set; }
        public ReservoirInfo Reservoir { get; set; }
        public Probability Probability { get; set; }

        // Case specific values        
        public HydrocarbonCase Case {
            // Forwards to Case1, so it throws NullReferenceException if Case1 is null. The other
            // case-specific properties below behave the same way.
            get => Case1.HcCase;
            set => Case1.HcCase = value;
        }

        public Resources InPlaceResources {
            get => Case1.InPlaceResources;
            set => Case1.InPlaceResources = value;
        }

        public Resources RecoverableResources {
            get => Case1.RecoverableResources;
            set => Case1.RecoverableResources = value;
        }

        public ProspectParameters Parameters {
            get => Case1.Parameters;
            set => Case1.Parameters = value;
        }

        public double TemperatureTopRes {
            get => Case1.TemperatureTopRes;
            set => Case1.TemperatureTopRes = value;
        }

        public double PressureTopRes {
            get => Case1.PressureTopRes;
            set => Case1.PressureTopRes = value;
        }

        public string CutoffCriteria1 {
            get => Case1.CutoffCriteria1;
            set => Case1.CutoffCriteria1 = value;
        }

        public string CutoffCriteria2 {
            get => Case1.CutoffCriteria2;
            set => Case1.CutoffCriteria2 = value;
        }

        public string CutoffCriteria3 {
            get => Case1.CutoffCriteria3;
            set => Case1.CutoffCriteria3 = value;
        }

        /// <summary>
        /// Read-only here. New text goes through AppendComment, which adds it to Case1's comments.
        /// </summary>
        public string Comments {
            get => Case1.Comments;
        }
       

        /// <summary>
        /// Case1 fills slot 1 from construction on. Case2 and Case3 stay null until AddCase fills
        /// them.
        /// </summary>
        public Case Case1 { get; private set; }
        public Case Case2 { get; private set; }
        public Case Case3 { get; private set; }
        /// <summary>
        /// Recomputed on every read from which slots are non-null.
        /// </summary>
        public int NumberOfCases { get => GetNumberOfCases(); }
        public string Source { get; set; }
        public string Evaluation { get; set; }
        public string Result { get; set; }
        public string MainRisk { get; set; }
        public string Play { get; set; }
        public string BelongsToLicence { get; set; }
        public ContentIdentifier LicenceRef { get; set; }
        public ContentIdentifier NearestRelevantInfrastructure {
            get => Case1.NearestRelevantInfrastructure;
            set => Case1.NearestRelevantInfrastructure = value;
        }
        public double NearestRelevantInfraKm {
            get => Case1.NearestRelevantInfraKm;
            set => Case1.NearestRelevantInfraKm = value;
        }
        public int GeoxId { get; set; }
        public string RepId { get; set; }
        public MultiPolygon P10Polygon { get; set; }
        public MultiPolygon P90Polygon { get; set; }

        // Prospect Layer constructors
        public static MultiPolygon EmptyPolygon => new MultiPolygon(new List<Polygon>(){ new Polygon(Array.Empty<LineString>()) });

        /// <summary>
        /// Geometry comes from EmptyPolygon, which builds a new MultiPolygon holding one polygon
        /// with no rings on every access. Only the name, content id, type and a default Case1 are
        /// set.
        /// </summary>
        public NpdProspectCases(string prospectName, Guid contentId, ProspectType prospectType) : base(EmptyPolygon)
        {
            Name = prospectName;
            ContentId = contentId;
            ProspectType = prospectType;

            Case1 = new Case(ProspectCaseNumber.OneOfOne);
        }

        /// <summary>
        /// Fills the fields not given with sentinels: empty strings, NaN doubles, -999 for
        /// CaseNumber and GeoxId, NotSet for the hydrocarbon case, seismic database and country,
        /// null for references and P10/P90 outlines, and fresh sub-objects.
        /// </summary>
        public NpdProspectCases(string name, int objectId, Guid contentId, ProspectType prospectType, MultiPolygon polygon) : this(name, objectId, contentId,"", prospectType, HydrocarbonCase.NotSet, "", "", 0, DefaultNullIntValue, "", "", DefaultNullDoubleValue, SeismicDatabase.NotSet, new Resources(), new Resources(), new ReservoirInfo(), new Probability(), new ProspectParameters(), DefaultNullDoubleValue, DefaultNullDoubleValue, "", "", "", "", "", "", "", "", "", "", null, null, DefaultNullDoubleValue, DefaultNullIntValue, "", Country.NotSet, null, null, polygon) {}

        public NpdProspectCases(string name, int objectId, Guid contentId, string block, ProspectType prospectType, HydrocarbonCase hcCase, string reportedByCompany, string referenceDocument, int assessmentYear, int caseNumber, string structuralElement, string typeOfTrap, double waterDepthMeterMsl, SeismicDatabase seismicDatabase, Resources inPlaceResources, Resources recoverableResources, ReservoirInfo reservoir, Probability probability, ProspectParameters parameters, double temperatureTopRes, double pressureTopRes, string cutoffCriteria1, string cutoffCriteria2, string cutoffCriteria3, string comments, string source, string evaluation, string result, string mainRisk, string play, string belongsToLicence, ContentIdentifier licRef, ContentIdentifier nearestRelevantInfrastructure, double nearestRelevantInfraKm, int geoxId, string repId, Country countryCode, MultiPolygon p10Poly, MultiPolygon p90Poly, MultiPolygon polygonData) : base(polygonData)
        {
            ContentId = contentId;
            ObjectId = objectId;
            Name = name;
            Block = block;
            ProspectType = prospectType;
            ReportedByCompany = reportedByCompany;
            ReferenceDocument = referenceDocument;
            AssessmentYear = assessmentYear;

            // Must come before the case-specific assignments below, which all write through Case1.
            // Moving any of them above this line would throw NullReferenceException.
            Case1 = new Case(ProspectCaseNumber.OneOfOne);
            Case = hcCase;
            CaseNumber = caseNumber;
            
            StructuralElement = structuralElement;
            TypeOfTrap = typeOfTrap;
            WaterDepthMeterMsl = waterDepthMeterMsl;
            SeismicDatabase = seismicDatabase;
            // Replaces the Resources created by Case's constructor with the argument as passed.
            // Unlike Case's JSON constructor, a null here is stored as null.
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
            // Appends to Case1's comments, which start null, so this stores the given text, or an
            // empty string when it is null.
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
            CountryCode = countryCode;
            P10Polygon = p10Poly;
            P90Polygon = p90Poly;
        }

        /// <summary>
        /// Copies the source's geometry, its identity and header fields, and its hydrocarbon case
        /// into a fresh Case1. Other case data, reservoir, probability and the remaining fields are
        /// not taken from the source and keep their defaults.
        /// </summary>
        public NpdProspectCases(INpdProspect prospect) : base(prospect.GetMultiPolygon())
        {
            ContentId = prospect.ContentId;
            ObjectId = prospect.ObjectId;
            Name = prospect.Name;
            Block = prospect.Block;
            ProspectType = prospect.ProspectType;
            ReportedByCompany = prospect.ReportedByCompany;
            ReferenceDocument = prospect.ReferenceDocument;
            AssessmentYear = prospect.AssessmentYear;

            Case1 = new Case(ProspectCaseNumber.OneOfOne) {HcCase = prospect.Case};
            // NumberOfCases is therefore 1, whatever the source reports.
            Case2 = null;
            Case3 = null;
        }

        /// <summary>
        /// caseNumber 1 replaces Case1, 2 fills Case2 and 3 fills Case3, and each present case is
        /// relabelled with its position out of the new total. Any other number changes nothing.
        /// Example: with only Case1, AddCase(c, 2) labels Case1 OneOfTwo and c TwoOfTwo, and
        /// NumberOfCases becomes 2.
        /// </summary>
        public void AddCase(Case prospectCase, int caseNumber)
        {
            if(caseNumber == 1)
            {
                Case1 = prospectCase;
                Case1.CaseNumber = ProspectCaseNumber.OneOfOne;
            }
            if(caseNumber == 2)
            {
                Case2 = prospectCase;
                Case1.CaseNumber = ProspectCaseNumber.OneOfTwo;
                Case2.CaseNumber = ProspectCaseNumber.TwoOfTwo;
            }
            // Assumes Case2 is already set. Case3 is assigned first, and then Case2.CaseNumber
            // throws NullReferenceException if slot 2 is empty.
            if(caseNumber == 3)
            {
                Case3 = prospectCase;
                Case1.CaseNumber = ProspectCaseNumber.OneOfThree;
                Case2.CaseNumber = ProspectCaseNumber.TwoOfThree;
                Case3.CaseNumber = ProspectCaseNumber.ThreeOfThree;
            }
        }

        /// <summary>
        /// Only slots 2 and 3 can be emptied. caseNumber 1 or any other value changes nothing, so
        /// the prospect keeps its Case1.
        /// </summary>
        public void RemoveCase(int caseNumber)
        {
            // Removing case 2 shifts case 3 down so no gap remains. Example: with three cases,
            // RemoveCase(2) moves the old Case3 into Case2, labelled TwoOfTwo, and relabels Case1
            // OneOfTwo, so NumberOfCases is 2.
            if(caseNumber == 2)
            {
                Case2 = null;
                if(Case3 != null)
                {
                    Case2 = Case3;
                    Case3 = null;
                    Case1.CaseNumber = ProspectCaseNumber.OneOfTwo;
                    Case2.CaseNumber = ProspectCaseNumber.TwoOfTwo;
                } else
                {
                    Case1.CaseNumber= ProspectCaseNumber.OneOfOne;
                }
            }

            // Nothing shifts here. The remaining cases are relabelled according to whether Case2
            // is still present.
            if(caseNumber == 3)
            {
                Case3 = null;
                if(Case2 != null)
                {
                    Case1.CaseNumber = ProspectCaseNumber.OneOfTwo;
                    Case2.CaseNumber = ProspectCaseNumber.TwoOfTwo;
                } else
                {
                    Case1.CaseNumber = ProspectCaseNumber.OneOfOne;
                }
            }
        }

        /// <summary>
        /// Starts at 1 for Case1 and adds one for each filled later slot. Example: Case2 set and
        /// Case3 null gives 2.
        /// </summary>
        private int GetNumberOfCases()
        {
            int numberOfCases = 1;
            if (Case2 != null)
                numberOfCases++;
            if (Case3 != null)
                numberOfCases++;
            return numberOfCases;
        }

        /// <summary>
        /// Only Case1's comments are reached. Case2 and Case3 keep their own comments, which this
        /// class does not expose.
        /// </summary>
        public void AppendComment(string comment)
        {
            Case1.AppendComment(comment);
        }

        // Default null values
        public static double DefaultNullDoubleValue = double.NaN;
        /// <summary>
        /// These sentinels are separate static fields from NpdProspect's copies, with the same
        /// values. Phase and Probability read NpdProspect's copies.
        /// </summary>
        public static int DefaultNullIntValue = -999;
        public static string DefaultNullStringValue = "Not set";
    }
}
