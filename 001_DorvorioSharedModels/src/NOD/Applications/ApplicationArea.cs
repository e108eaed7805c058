/*
 * Models a licence application as a GenericLicence fixed to LicenceType.Application, adding
 * application details, a list of participating companies and a phased work program. The
 * constructor sets the immutable ContentId and creates the empty Participants list and
 * WorkProgram, so loaders fill them in place through AddParticipant, AddPhase or a direct Add.
 * Comments accumulate, because the setter appends instead of replacing. Participants can be passed
 * on as GenericLicensee objects that carry only the company name and preferred share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GeoJSON.Net.Geometry;
using Dorvorio.Shared.Models.Generic.Assets;
using Dorvorio.Shared.Models.Generic.Assets.Ownership;
using Dorvorio.Shared.Models.Generic.Countries;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Newtonsoft.Json;

namespace Dorvorio.Shared.Models.NOD.Applications
{
    public class ApplicationArea : GenericLicence, IApplicationArea
    {
        /// <summary>
        /// Computed on each read and the same for every instance.
        /// </summary>
        public string ContentType => "ApplicationArea";
        /// <summary>
        /// Fixed by the constructor; the loaders pass either a parsed id or a new random one.
        /// </summary>
        public Guid ContentId { get; }
        public string[] Blocks { get; set; }
        public string Region { get; set; }
        public int ApplicationYear { get; set; }
        public string Stratigraphic { get; set; }
        public string StratigraphicDelimitation { get; set; }
        public string ApplicationId { get; set; }
        public int ApplicationNo { get; set; }
        public string LicenseReferenceForAdditionalAcreage { get; set; }
        public string ApplicationDeliveredBy { get; set; }
        public string FeePaidBy { get; set; }
        public DateTime ExpectedDateGranted { get; set; }
        public DateTime ExpectedDateValidTo { get; set; }

        private string _comments;
        /// <summary>
        /// Assigning appends to the current text with no separator, so setting "a" and then "b"
        /// reads back "ab". Appending null to an unset value turns it into an empty string.
        /// </summary>
        public string Comments
        {
            get => _comments;
            set => AppendComment(value);
        }

        /// <summary>
        /// The property is get-only, but the list itself can be changed; the JSON loader adds
        /// deserialized participants to it directly.
        /// </summary>
        public List<Participant> Participants { get; }
        public WorkProgram WorkProgram { get; }
        
        /// <summary>
        /// Newtonsoft.Json uses this constructor when deserializing and matches parameters to JSON
        /// keys by name; WorkProgram and Participants always start empty here.
        /// </summary>
        [JsonConstructor]
        public ApplicationArea(string name, int objectId, string operatorName,
            Country countryCode, Guid contentId, MultiPolygon geo) :
            base(name, objectId, operatorName, countryCode, LicenceType.Application, geo)
        {
            ContentId = contentId;
            WorkProgram = new WorkProgram();
            Participants = new List<Participant>();
        }

        public void AppendComment(string comment)
        {
            _comments += comment;
        }

        public void AddParticipant(string companyName, string operatorPartner, double sharePreferred, 
                                   double shareLower, double shareUpper)
        {
            Participants.Add(new Participant(companyName, operatorPartner, sharePreferred, shareLower, shareUpper));
        }

        /// <summary>
        /// Each participant becomes one licensee with its SharePreferred, and ShareLower,
        /// ShareUpper and OperatorPartner are dropped. Returns a new list, which is empty when
        /// there are no participants.
        /// </summary>
        public List<GenericLicensee> GetParticipantsAsLicensees()
        {
            return Participants.Select(x => new GenericLicensee(x.CompanyName, x.SharePreferred)).ToList();
        }
    }

    /// <summary>
    /// Immutable company entry in an application, with preferred, lower and upper share values set
    /// once through the constructor.
    /// </summary>
    public class Participant
    {
        public string CompanyName { get; }
        public string OperatorPartner { get; }
        public double SharePreferred { get; }
        public double ShareLower { get; }
        public double ShareUpper { get; }

        public Participant(string companyName, string operatorPartner, double sharePreferred, double shareLower,
            double shareUpper)
        {
            CompanyName = companyName;
            OperatorPartner = operatorPartner;
            SharePreferred = sharePreferred;
            ShareLower = shareLower;
            ShareUpper = shareUpper;
        }
    }

    public class WorkProgram
    {
        public List<WorkProgramInfo> Phases { get; set; }
        public int ExtensionPeriod { get; set; }
        public bool UseWorkProgramFromAnotherLicense { get; set; }

        public WorkProgram()
        {
            Phases = new List<WorkProgramInfo>();
            ExtensionPeriod = 0;
            UseWorkProgramFromAnotherLicense = false;
        }
        
        /// <summary>
        /// Newtonsoft.Json uses this constructor, so Phases is whatever the JSON holds and can be
        /// null when the key is absent, unlike the parameterless constructor, which starts with an
        /// empty list.
        /// </summary>
        [JsonConstructor]
        public WorkProgram(List<WorkProgramInfo> phases, int extensionPeriod, bool useWorkProgramFromAnotherLicense)
        {
            Phases = phases;
            ExtensionPeriod = extensionPeriod;
            UseWorkProgramFromAnotherLicense = useWorkProgramFromAnotherLicense;
        }
        
        public void AddPhase(WorkProgramInfo phase)
        {
            Phases.Add(phase);
        }

        public void AddPhase(int phase, int durationYear, string workProgram, string decision)
        {
            Phases.Add(new WorkProgramInfo(phase, durationYear, workProgram, decision));
        }

        public void SetExtensionPeriod(int period)
        {
            ExtensionPeriod = period;
        }
    }

    /// <summary>
    /// Immutable description of one phase: its number, duration, work text and decision.
    /// </summary>
    public class WorkProgramInfo
    {
        public int Phase { get; }
        public int DurationYear { get; }
        public string WorkProgram { get; }
        public string Decision { get; }

        public WorkProgramInfo(int phase, int durationYear, string workProgram, string decision)
        {
            Phase = phase;
            DurationYear = durationYear;
            WorkProgram = workProgram;
            Decision = decision;
        }
    }
}
