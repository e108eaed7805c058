/*
 * Read-only record of one planned well, built entirely through the constructor; every property has
 * a private setter. String fields start as "N/A", the block list starts empty and the numeric
 * fields start at 0. The constructor then overwrites each of them, including with null, and
 * WellType is normalized from a short code. ToString gives a one-line summary of licence,
 * location, drill date and status.
 */
namespace Dorvorio.Shared.Models.JALLATOR
{
    public class JallatorPlannedWell : IJallatorPlannedWell
    {
        /// <summary>
        /// The initial value for most string fields. Because the constructor assigns every
        /// property, a field keeps this value only when its setter is skipped, which only WellType
        /// can do.
        /// </summary>
        private const string NA = "N/A";

        /// <summary>
        /// The id parameter becomes NPDid, and validToDate becomes ValidDate. The chance of success
        /// is stored as given, with no range check.
        /// </summary>
        public JallatorPlannedWell(int id, string wellname, string licence, string[] blockNumbers, string owners
            , string awardRound, string validToDate, string status, string drillDate, string nameOfLocation
            , string preDrillVolumes, double chanceOfSuccess, string rigUse, string wellType)
        {
            NPDid = id;
            Wellname = wellname;
            Licence = licence;
            BlockNumbers = blockNumbers;
            Owners = owners;
            AwardRound = awardRound;
            ValidDate = validToDate;
            Status = status;
            DrillDate = drillDate;
            NameOfLocation = nameOfLocation;
            PreDrillVolumes = preDrillVolumes;
            ChanceOfSuccess = chanceOfSuccess;
            RigUse = rigUse;
            WellType = wellType;
        }

        private int _npDid;
        public int NPDid
        {
            get
            {
                return _npDid;
            }
            private set
            {
                _npDid = value;
            }
        }

        private string _wellname = NA;
        public string Wellname
        {
            get
            {
                return _wellname;
            }
            private set
            {
                _wellname = value;
            }
        }

        private string _licence = NA;
        public string Licence
        {
            get
            {
                return _licence;
            }
            private set
            {
                _licence = value;
            }
        }

        /// <summary>
        /// The array is stored and returned as the same reference. A caller can therefore change
        /// its elements through BlockNumbers even though the setter is private.
        /// </summary>
        private string[] _blockNumbers = { };
        public string[] BlockNumbers
        {
            get
            {
                return _blockNumbers;
            }
            private set
            {
                _blockNumbers = value;
            }
        }

        private string _owners = NA;
        public string Owners
        {
            get
            {
                return _owners;
            }
            private set
            {
                _owners = value;
            }
        }

        private string _awardRound = NA;
        public string AwardRound
        {
            get
            {
                return _awardRound;
            }
            private set
            {
                _awardRound = value;
            }
        }

        private string _validDate = NA;
        public string ValidDate
        {
            get
            {
                return _validDate;
            }
            private set
            {
                _validDate = value;
            }
        }

        private string _status = NA;
        public string Status
        {
            get
            {
                return _status;
            }
            private set
            {
                _status = value;
            }
        }

        private string _drillDate = NA;
        public string DrillDate
        {
            get
            {
                return _drillDate;
            }
            private set
            {
                _drillDate = value;
            }
        }

        private string _nameOfLocation = NA;
        public string NameOfLocation
        {
            get
            {
                return _nameOfLocation;
            }
            private set
            {
                _nameOfLocation = value;
            }
        }

        private string _preDrillVolumes = NA;
        public string PreDrillVolumes
        {
            get
            {
                return _preDrillVolumes;
            }
            private set
            {
                _preDrillVolumes = value;
            }
        }

        private double _chanceOfSuccess;
        public double ChanceOfSuccess
        {
            get
            {
                return _chanceOfSuccess;
            }
            private set
            {
                _chanceOfSuccess = value;
            }
        }

        private string _rigUse = NA;
        public string RigUse
        {
            get
            {
                return _rigUse;
            }
            private set
            {
                _rigUse = value;
            }
        }

        private string _wellType = NA;
        public string WellType
        {
            get
            {
                return _wellType;
            }
            // Maps the code without regard to case: "w" or "W" becomes "Wildcat", "a" or "A"
            // becomes "Appraisal", and exactly "0" becomes "Unknown". Any other code, such as "x",
            // leaves the earlier "N/A". A null code throws a NullReferenceException from ToLower,
            // which the constructor call passes on.
            private set
            {
                if ("w".Equals(value.ToLower()))
                    _wellType = "Wildcat";
                if ("a".Equals(value.ToLower()))
                    _wellType = "Appraisal";
                if ("0".Equals(value))
                    _wellType = "Unknown";
            }
        }

        /// <summary>
        /// For example, licence "L1", location "Alpha", drill date "Q3" and status "Planned"
        /// produce "Licence: L1, Location: Alpha, DrillDate: Q3, Status:Planned". There is no space
        /// after "Status:".
        /// </summary>
        public override string ToString()
        {
            return "Licence: " + Licence + ", Location: " + NameOfLocation + ", DrillDate: " + DrillDate + ", Status:" + Status;
        }
    }
}
