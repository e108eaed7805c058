/*
 * Immutable record of a document attached to another piece of content: the Reference* properties
 * identify the owning content, and the rest describe the document itself.
 */
using Dorvorio.Shared.Models.Internal.DataManagement;
using System;

namespace Dorvorio.Shared.Models.Internal.Attachments
{
    public class DocumentReference : IDocumentReference
    {
        public string ReferenceContentType { get; }
        public Guid ReferenceContentId { get; }
        public DataType ReferenceDataType { get; }
        public string ReferenceContentName { get; }
        public string Name { get; }
        public string Extension { get; }
        public string Url { get; }
        public string Tag { get; }
        public string Source { get; }

        /// <summary>
        /// The parameter order puts url before extension, so positional callers must pass url sixth
        /// and extension seventh. All values are stored unchanged, with no null or format checks.
        /// </summary>
        public DocumentReference(string referenceContentType, Guid referenceContentId, DataType referenceDataType,
            string referenceContentName, string name, string url, string extension, string tag, string source)
        {
            ReferenceContentType = referenceContentType;
            ReferenceContentId = referenceContentId;
            ReferenceDataType = referenceDataType;
            ReferenceContentName = referenceContentName;
            Name = name;
            Url = url;
            Extension = extension;
            Tag = tag;
            Source = source;
        }
    }
}
