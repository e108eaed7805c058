/*
 * Holds the values that belong to one assessment case of a prospect: hydrocarbon case, in-place
 * and recoverable resources, parameters, reservoir top temperature and pressure, cutoff criteria
 * and nearest infrastructure. NpdProspectCases keeps up to three of these and forwards its
 * case-specific properties to the first one. The nested ProspectCaseNumber records both a case's
 * position and how many cases exist.
 */
using Dorvorio.Shared.Models.Internal.DataManagement;
using Newtonsoft.Json;

namespace Dorvorio.Shared.Models.NOD.Prospect
{
    public class Case
    {
        private string _comments;

        public ProspectCaseNumber CaseNumber { get; set; }
        public HydrocarbonCase HcCase { get; set; }
        public Resources InPlaceResources { get; set; }
        public Resources RecoverableResources { get; set; }
        public ProspectParameters Parameters { get; set; }
        public double TemperatureTopRes { get; set; }
        public double PressureTopRes { get; set; }
        public string CutoffCriteria1 { get; set; }
        public string CutoffCriteria2 { get; set; }
        public string CutoffCriteria3 { get; set; }
        public ContentIdentifier NearestRelevantInfrastructure { get; set; }
        public double NearestRelevantInfraKm { get; set; }

        /// <summary>
        /// Assigning Comments appends to the existing text instead of replacing it, because the
        /// private setter goes through AppendComment.
        /// </summary>
        public string Comments {
            get => _comments;
            private set => AppendComment(value);
        }

        /// <summary>
        /// Used for new cases: sub-objects start with their NaN defaults, HcCase is NotSet, and
        /// _comments stays null until something is appended.
        /// </summary>
        public Case(ProspectCaseNumber caseNumber)
        {
            CaseNumber = caseNumber;
            HcCase = HydrocarbonCase.NotSet;
            InPlaceResources = new Resources();
            RecoverableResources = new Resources();
            Parameters = new ProspectParameters();
        }

        /// <summary>
        /// Json.NET binds these parameters to matching JSON properties. Missing sub-objects arrive
        /// as null and are replaced below with fresh defaults, so the three sub-objects are never
        /// null after this constructor runs.
        /// </summary>
        [JsonConstructor]
        public Case(ProspectCaseNumber caseNumber, HydrocarbonCase hcCase, Resources inPlaceResources, Resources recoverableResources, ProspectParameters parameters, double temperatureTopRes, double pressureTopRes, string cutoffCriteria1, string cutoffCriteria2, string cutoffCriteria3, ContentIdentifier nearestRelevantInfrastructure, double nearestRelevantInfraKm, string comments)
        {
            CaseNumber = caseNumber;
            HcCase = hcCase;
            InPlaceResources = inPlaceResources;
            RecoverableResources = recoverableResources;
            Parameters = parameters;
            TemperatureTopRes = temperatureTopRes;
            PressureTopRes = pressureTopRes;
            CutoffCriteria1 = cutoffCriteria1;
            CutoffCriteria2 = cutoffCriteria2;
            CutoffCriteria3 = cutoffCriteria3;
            NearestRelevantInfrastructure = nearestRelevantInfrastructure;
            NearestRelevantInfraKm = nearestRelevantInfraKm;
            // _comments starts null, so this stores just the given text. String concatenation
            // treats null as empty, so a null argument leaves an empty string rather than null.
            AppendComment(comments);

            if (InPlaceResources == null)
                InPlaceResources = new Resources();
            if (RecoverableResources == null)
                RecoverableResources = new Resources();
            if (Parameters == null)
                Parameters = new ProspectParameters();
        }

        public void AppendComment(string comment)
        {
            _comments += comment;
        }

        /// <summary>
        /// Each value names the case's position and the total count, so NpdProspectCases relabels
        /// existing cases whenever one is added or removed.
        /// </summary>
        public enum ProspectCaseNumber
        {
            OneOfOne, OneOfTwo, OneOfThree, TwoOfTwo, TwoOfThree, ThreeOfThree
        }
    }
}
