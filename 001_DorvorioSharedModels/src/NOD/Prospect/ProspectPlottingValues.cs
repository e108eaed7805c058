/*
 * Groups the plottable attribute values of one content item with the type, id and name strings
 * that identify where they came from.
 */
using System.Collections.Generic;

namespace Dorvorio.Shared.Models.NOD.Prospect
{
    public class ProspectPlottingValues
    {        
        public string ReferenceDataType { get; set; }
        public string ReferenceContentType { get; set; }

        public string ReferenceContentId { get; set; }
        
        public string ReferenceContentName { get; set; }

        /// <summary>
        /// Stores the list passed in rather than a copy, so later changes to that list show up
        /// here.
        /// </summary>
        public List<PlottableProspectAttributeValue> Values { get; }

        public ProspectPlottingValues(string referenceDataType, string referenceContentType, 
                                      string referenceContentId, string referenceContentName, 
                                      List<PlottableProspectAttributeValue> values)
        {
            ReferenceDataType = referenceDataType;
            ReferenceContentType = referenceContentType;
            ReferenceContentId = referenceContentId;
            ReferenceContentName = referenceContentName;
            Values = values;
        }
    }
}
