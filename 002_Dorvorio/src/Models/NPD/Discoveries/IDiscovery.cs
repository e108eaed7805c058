/*
 * Describes an NPD discovery and the outlines attached to it. DiscoveryId is the only get-only
 * scalar; every other descriptive property can be set. Outlines are added one at a time with an HC
 * type and read back as a list, with NumDiscoveryOutlineSets and HcTypesOfDiscoveryOutlines
 * reporting on what has been added.
 */
using System.Collections.Generic;

namespace Dorvorio.Models.NPD.Discoveries
{
    public interface IDiscovery
    {
        int DiscoveryId { get; }
        string DiscoveryName { get; set; }
        string CompanyName { get; set; }
        string CurrentActivityStatus { get; set; }
        string HydrocarbonType { get; set; }
        string WellboreName { get; set; }
        string MainArea { get; set; }
        string FieldName { get; set; }
        string DateFromIncludedInField { get; set; }
        int Year { get; set; }
        string ResourcesIncludedInDiscoveryName { get; set; }
        string OwnerKind { get; set; }
        string OwnerName { get; set; }

        /// <summary>
        /// Each outline is passed together with its HC type string.
        /// </summary>
        void AddDiscoveryOutline(string discoveryHcType,IDiscoveryArea outline);
        IList<IDiscoveryArea> GetDiscoveryAres();

        int NumDiscoveryOutlineSets { get; }

	    string[] HcTypesOfDiscoveryOutlines { get; }
    }

}
