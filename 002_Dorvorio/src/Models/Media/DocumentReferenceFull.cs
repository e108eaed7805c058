using System;
using Dorvorio.Core.PermissionHandling;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Models.Media
{
    /// <summary>
    /// A document reference as the API returns it, with its own content id (which
    /// DocumentReferenceDto.ToNiceObject drops) and the loader of the user's permissions on it.
    /// </summary>
    public class DocumentReferenceFull : IDocumentReference, IPermissionObject
    {
        private PermissionLoader _permissionLoader;

        /// <summary>The id of the document reference content itself.</summary>
        public Guid ContentId { get; }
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
        /// The permissions of the current user on this reference, created on first use.
        /// </summary>
        public PermissionLoader PermissionLoader => _permissionLoader ?? (_permissionLoader = new PermissionLoader(ContentId, Name));

        /// <summary>
        /// Takes over every field of the wire form; ids that do not parse become Guid.Empty and an
        /// unknown data type the default one.
        /// </summary>
        public DocumentReferenceFull(DocumentReferenceDto dto)
        {
            Guid contentId;
            Guid.TryParse(dto.ContentId, out contentId);
            ContentId = contentId;
            Guid referenceContentId;
            Guid.TryParse(dto.ReferenceContentId, out referenceContentId);
            ReferenceContentId = referenceContentId;
            DataType dataType;
            Enum.TryParse(dto.ReferenceDataType, out dataType);
            ReferenceDataType = dataType;
            ReferenceContentType = dto.ReferenceContentType;
            ReferenceContentName = dto.ReferenceContentName;
            Name = dto.Name;
            Extension = dto.Extension;
            Url = dto.Url;
            Tag = dto.Tag;
            Source = dto.Source;
        }
    }
}
