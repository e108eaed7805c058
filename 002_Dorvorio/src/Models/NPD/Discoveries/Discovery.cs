/*
 * Holds one discovery's registry attributes and collects its outline areas in groups keyed by
 * hydrocarbon type. AddDiscoveryOutline files each outline under its type and creates the group on
 * first use. GetDiscoveryAres flattens all groups into one list, while the two properties report
 * how many groups exist and which types they use. The constructor sets every attribute except the
 * outlines, which start empty.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dorvorio.Models.NPD.Discoveries
{
    /// <summary>
    /// A discovery from the NPD discovery table, with its outlines grouped by hydrocarbon type.
    /// </summary>
    public class Discovery : IDiscovery
    {
        /// <summary>
        /// Null types are stored under the empty-string key, and each list keeps its outlines in
        /// the order they were added.
        /// </summary>
        private readonly Dictionary<string, List<IDiscoveryArea>> _outlinesByHcType = new Dictionary<string, List<IDiscoveryArea>>();

        public int DiscoveryId { get; }
        public string DiscoveryName { get; set; }
        public string CompanyName { get; set; }
        public string CurrentActivityStatus { get; set; }
        public string HydrocarbonType { get; set; }
        public string WellboreName { get; set; }
        public string MainArea { get; set; }
        public string FieldName { get; set; }
        public string DateFromIncludedInField { get; set; }
        public int Year { get; set; }
        public string ResourcesIncludedInDiscoveryName { get; set; }
        public string OwnerKind { get; set; }
        public string OwnerName { get; set; }

        public Discovery(int discoveryId, string discoveryName, string companyName, string currentActivityStatus,
            string hydrocarbonType, string wellboreName, string mainArea, string fieldName,
            string dateFromIncludedInField, int year, string resourcesIncludedInDiscoveryName, string ownerKind,
            string ownerName)
        {
            DiscoveryId = discoveryId;
            DiscoveryName = discoveryName;
            CompanyName = companyName;
            CurrentActivityStatus = currentActivityStatus;
            HydrocarbonType = hydrocarbonType;
            WellboreName = wellboreName;
            MainArea = mainArea;
            FieldName = fieldName;
            DateFromIncludedInField = dateFromIncludedInField;
            Year = year;
            ResourcesIncludedInDiscoveryName = resourcesIncludedInDiscoveryName;
            OwnerKind = ownerKind;
            OwnerName = ownerName;
        }

        public void AddDiscoveryOutline(string discoveryHcType, IDiscoveryArea outline)
        {
            // Dictionary keys may not be null, so a null type maps to the empty string and shares
            // a group with outlines whose type is already empty.
            string key = discoveryHcType ?? string.Empty;
            if (!_outlinesByHcType.TryGetValue(key, out List<IDiscoveryArea> outlines))
            {
                outlines = new List<IDiscoveryArea>();
                _outlinesByHcType[key] = outlines;
            }
            outlines.Add(outline);
        }

        public IList<IDiscoveryArea> GetDiscoveryAres()
        {
            // Builds a new list on every call. Outlines within a group stay in insertion order,
            // but the groups come in the dictionary's enumeration order.
            return _outlinesByHcType.Values.SelectMany(o => o).ToList();
        }

        /// <summary>
        /// Counts groups, not outlines: two outlines under one type and one under another give 2.
        /// </summary>
        public int NumDiscoveryOutlineSets => _outlinesByHcType.Count;

        public string[] HcTypesOfDiscoveryOutlines => _outlinesByHcType.Keys.ToArray();
    }
}
