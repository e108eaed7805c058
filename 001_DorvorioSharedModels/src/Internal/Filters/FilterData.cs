/*
 * Immutable filter record that pairs a dictionary of filter values with the content it belongs to,
 * plus a tag and a source string.
 */
using Dorvorio.Shared.Models.Internal.DataManagement;
using System;
using System.Collections.Generic;

namespace Dorvorio.Shared.Models.Internal.Filters
{
    /// <summary>
    /// Custom Type for backend model with filtervalues
    /// </summary>
    public class FilterData : IFilterData
    {
        public string ReferenceContentType { get; }
        public Guid ReferenceContentId { get; }
        public string ReferenceContentName { get; }
        public DataType ReferenceDataType { get; }
        public string Tag { get; }
        public string Source { get; }
        public Dictionary<string, object> FilterValues { get; }

        public FilterData(DataType referenceDataType, string referenceContentType, Guid referenceContentId, string referenceContentName, Dictionary<string, object> filterValues, string tag, string source)
        {
            ReferenceDataType = referenceDataType;
            ReferenceContentType = referenceContentType;
            ReferenceContentId = referenceContentId;
            ReferenceContentName = referenceContentName;
            // The dictionary reference is stored as passed, so later changes the caller makes to
            // that dictionary show through FilterValues even though the property has no setter.
            FilterValues = filterValues;
            Tag = tag;
            Source = source;
        }
    }
}
