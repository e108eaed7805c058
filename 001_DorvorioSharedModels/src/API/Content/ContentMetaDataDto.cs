/*
 * Wire form of ContentMetaData. The reference data type and both ids are held as strings, and
 * Values passes through as an untyped object. The model constructor turns them into strings and
 * ToNiceObject parses them back, so a DTO built from JSON needs a valid DataType name and two
 * valid GUID strings before it can be converted.
 */
using System;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Newtonsoft.Json;

namespace Dorvorio.Shared.Models.API.Content
{
    public class ContentMetaDataDto 
    {
        /// <summary>
        /// Newtonsoft binds JSON keys to these parameters by name, so the parameter names must
        /// match the JSON.
        /// </summary>
        [JsonConstructor]
        public ContentMetaDataDto(string referenceDataType, string referenceContentType, string referenceContentId, string referenceContentName, string type, string source,
            object values, string contentId, string contentType)
        {
            ReferenceDataType = referenceDataType;
            ReferenceContentType = referenceContentType;
            ReferenceContentId = referenceContentId;
            ReferenceContentName = referenceContentName;
            Type = type;
            Source = source;
            Values = values;
            ContentId = contentId;
            ContentType = contentType;
        }
        
        public ContentMetaDataDto(Models.Internal.DataManagement.ContentMetaData data)
        {
            // Enum ToString gives the member name, which Enum.Parse in ToNiceObject reads back.
            ReferenceDataType = data.ReferenceDataType.ToString();
            ReferenceContentType = data.ReferenceContentType;
            ReferenceContentId = data.ReferenceContentId.ToString();
            ReferenceContentName = data.ReferenceContentName;
            Type = data.Type;
            Source = data.Source;
            // The same Values object is shared with the model; no copy is made.
            Values = data.Values;
            ContentId = data.ContentId.ToString();
            ContentType = data.ContentType;
        }
        
        public Internal.DataManagement.ContentMetaData ToNiceObject()
        {
            // Enum.Parse here is case-sensitive and throws on a null or unknown name, with no
            // fallback to None as ContentIdentifierDto has. A numeric string such as "2" is also
            // accepted.
            var dataTypeType = (DataType)Enum.Parse(typeof(DataType), this.ReferenceDataType);
            // Named arguments keep each value matched to its parameter, since the model's
            // parameter order differs from the DTO's.
            return new Internal.DataManagement.ContentMetaData(
                contentId: Guid.Parse(ContentId), 
                contentType: ContentType, 
                referenceDataType: dataTypeType, 
                referenceContentType: ReferenceContentType, 
                referenceContentId: Guid.Parse(ReferenceContentId), 
                referenceContentName: ReferenceContentName, 
                source: Source, 
                type: Type, 
                values: Values);
        }
        
        public string ReferenceDataType { get; set; }
        public string ReferenceContentType { get; set; }
        public string ReferenceContentId { get; set; }
        public string ReferenceContentName { get; set; }
        public string Type { get; set; }
        public string Source { get; set; }
        public object Values { get; set; }
        public string ContentId { get; set; }
        public string ContentType { get; set; }
    }
}
