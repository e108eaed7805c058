/*
 * Wire form of FilterData together with the id of the content it is stored under. The model
 * constructor takes that id as a separate argument, and ToNiceObject does not pass it on.
 * FilterValues, a string-keyed dictionary of dynamic values, is handed over by reference in both
 * directions.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Shared.Models.Internal;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Newtonsoft.Json;

namespace Dorvorio.Shared.Models.API.Content
{
    public class FilterDataDto
    {
        /// <summary>
        /// Newtonsoft binds JSON keys to these parameters by name.
        /// </summary>
        [JsonConstructor]
        public FilterDataDto(string referenceDataType, string referenceContentType, string referenceContentId, string referenceContentName,
            string tag, string source, Dictionary<string, dynamic> filterValues, string contentId)
        {
            ReferenceDataType = referenceDataType;
            ReferenceContentType = referenceContentType;
            ReferenceContentId = referenceContentId;
            ReferenceContentName = referenceContentName;
            Tag = tag;
            Source = source;
            FilterValues = filterValues;
            ContentId = contentId;
        }
        
        public FilterDataDto(Internal.Filters.FilterData data, Guid contentId)
        {
            ReferenceDataType = data.ReferenceDataType.ToString();
            ReferenceContentType = data.ReferenceContentType;
            ReferenceContentId = data.ReferenceContentId.ToString();
            ReferenceContentName = data.ReferenceContentName;
            // The same dictionary instance is now shared by the DTO and the model.
            FilterValues = data.FilterValues;
            Tag = data.Tag;
            Source = data.Source;
            ContentId = contentId.ToString();
        }
        
        /// <summary>
        /// Throws if ReferenceDataType is not a DataType name or number, or if ReferenceContentId
        /// is not GUID text; there is no fallback.
        /// </summary>
        public Internal.Filters.FilterData ToNiceObject()
        {
            return new Internal.Filters.FilterData(
                referenceDataType: (DataType)Enum.Parse(typeof(DataType), ReferenceDataType),
                referenceContentType: ReferenceContentType,
                referenceContentId: Guid.Parse(ReferenceContentId),
                referenceContentName: ReferenceContentName,
                filterValues: FilterValues,
                tag: Tag,
                source: Source
            );
        }
        
        public string ReferenceDataType { get; set; }
        public string ReferenceContentType { get; set; }
        public string ReferenceContentId { get; set; }
        public string ReferenceContentName { get; set; }
        public string Tag { get; set; }
        public string Source { get; set; }
        public Dictionary<string, dynamic> FilterValues { get; set; }
        public string ContentId { get; set; }
        /// <summary>
        /// Always the FilterData constant; there is no setter and nothing is stored.
        /// </summary>
        public string ContentType => ContentTypeConstants.FilterData;
    }
}
