/*
 * Metadata record that ties an arbitrary payload in Values to the content it describes, identified
 * through the Reference* properties. Its own ContentId and ContentType are fixed at construction,
 * while every other property can still be set afterwards.
 */
using Dorvorio.Shared.Models.Internal.DataManagement;
using System;

namespace Dorvorio.Shared.Models.Internal.DataManagement
{
    public class ContentMetaData : IContentReferencedMetadata
    {
        public string ReferenceContentType { get; set; }
        public Guid ReferenceContentId { get; set; }
        public DataType ReferenceDataType { get; set; }
        public string ReferenceContentName { get; set; }
        public string Source { get; set; }
        public string Type { get; set; }
        public object Values { get; set; }

        /// <summary>
        /// Takes the metadata's own id and type first, then the reference fields. Values keeps the
        /// object passed in, with no type check.
        /// </summary>
        public ContentMetaData(Guid contentId, string contentType, DataType referenceDataType, string referenceContentType, Guid referenceContentId, string referenceContentName, string source, string type, object values)
        {
            ContentId = contentId;
            ContentType = contentType;
            ReferenceDataType = referenceDataType;
            ReferenceContentType = referenceContentType;
            ReferenceContentId = referenceContentId;
            ReferenceContentName = referenceContentName;
            Values = values;
            Source = source;
            Type = type;
        }

        public string ContentType { get; }
        public Guid ContentId { get; }
    }
}
