/*
 * Plain data holders for an application area exchanged with Excel. The area object carries its
 * text fields, the block list, a participant list and a work program. Each participant is
 * immutable, with every value fixed by its constructor.
 */
using System.Collections.Generic;
using Dorvorio.Shared.Models.NOD.Applications;
using Dorvorio.Shared.Models.NOD.Prospect;
using Newtonsoft.Json.Linq;

namespace Dorvorio.IO.NOD.Applications
{
    public class ApplicationAreaExcelDto
    {
        public string[] Blocks { get; set; }
        public string Region { get; set; }
        public string LicenseReferenceForAdditionalAcreage { get; set; }
        public string StratigraphicDelineation { get; set; }
        public string ApplicationDeliveredBy { get; set; }
        public string FeePaidBy { get; set; }
        public List<ApplicationParticipantInfoDto> Participants { get; set; }
        public ApplicationWorkProgramDto WorkProgramDto { get; set; }
    }
    
    public class ApplicationParticipantInfoDto
    {
        public string CompanyName { get; }
        public string OperatorPartner { get;  }
        public double SharePreferred { get;  }
        public double ShareLower { get;  }
        public double ShareUpper { get;  }
        /// <summary>
        /// On a participant these two are flags, while the area object holds ApplicationDeliveredBy
        /// and FeePaidBy as text.
        /// </summary>
        public bool ApplicationDeliveredBy { get;  }
        public bool FeePaidBy { get; }

        /// <summary>
        /// Arguments are stored exactly as given, and nothing here checks that ShareLower ≤
        /// SharePreferred ≤ ShareUpper.
        /// </summary>
        public ApplicationParticipantInfoDto(string companyName, string operatorPartner, double sharePreferred, 
            double shareLower, double shareUpper, bool applicationDeliveredBy, bool feePaidBy)
        {
            CompanyName = companyName;
            OperatorPartner = operatorPartner;
            SharePreferred = sharePreferred;
            ShareLower = shareLower;
            ShareUpper = shareUpper;
            ApplicationDeliveredBy = applicationDeliveredBy;
            FeePaidBy = feePaidBy;
        }
    }
}
