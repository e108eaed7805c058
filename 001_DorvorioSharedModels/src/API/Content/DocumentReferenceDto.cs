/*
 * Wire form of a DocumentReference, with ids and data type held as strings that ToNiceObject
 * converts back into the model. ContentType is computed from ContentTypeConstants.DocRef rather
 * than stored, so every instance reports the same type.
 */
using System;
using Dorvorio.Shared.Models.Internal;
using Dorvorio.Shared.Models.Internal.Attachments;
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Shared.Models.API.Content
{
    public class DocumentReferenceDto
    {
        /// <summary>
        /// As the only constructor, every instance, including one built from JSON, is created
        /// through it.
        /// </summary>
        public DocumentReferenceDto(string referenceContentType, string referenceContentId, string referenceDataType, string referenceContentName, string name, string extension, string url, string tag, string source, string contentId)
        {
            ReferenceContentType = referenceContentType;
            ReferenceContentId = referenceContentId;
            ReferenceDataType = referenceDataType;
            ReferenceContentName = referenceContentName;
            Name = name;
            Extension = extension;
            Url = url;
            Tag = tag;
            Source = source;
            ContentId = contentId;
        }

        /// <summary>
        /// Needs ReferenceDataType to name a DataType member and ReferenceContentId to be GUID
        /// text; if either is not, an exception is thrown. ContentId is not passed to the model.
        /// </summary>
        public DocumentReference ToNiceObject()
        {
            var dataTypeType = (DataType)Enum.Parse(typeof(DataType), this.ReferenceDataType);
            return new DocumentReference(
                referenceContentType: this.ReferenceContentType, 
                referenceContentId: Guid.Parse(ReferenceContentId), 
                referenceDataType: dataTypeType, 
                referenceContentName: ReferenceContentName,
                name: Name, 
                extension: Extension, 
                url: Url, 
                tag: Tag, 
                source: Source);
        }
        public string ReferenceContentType { get; set; }
        public string ReferenceContentId { get; set; }
        public string ReferenceDataType { get; set; }
        public string ReferenceContentName { get; set; }
        public string Name { get; set; }
        public string Extension { get; set; }
        public string Url { get; set; }
        public string Tag { get; set; }
        public string Source { get; set; }
        public string ContentId { get; set; }
        /// <summary>
        /// Computed on each read; there is no setter and nothing is stored.
        /// </summary>
        public string ContentType => ContentTypeConstants.DocRef;
    }
}
