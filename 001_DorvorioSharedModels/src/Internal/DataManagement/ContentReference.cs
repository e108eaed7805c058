/*
 * Immutable pointer to another piece of content, made of its type, id, data type and display name.
 * DocumentReference, FilterData and DataChangelog expose the same four reference properties.
 */
using System;

namespace Dorvorio.Shared.Models.Internal.DataManagement
{
    public class ContentReference : IContentReference
    {
        public string ReferenceContentType { get; }
        public Guid ReferenceContentId { get; }
        public DataType ReferenceDataType { get; }
        public string ReferenceContentName { get; }

        public ContentReference(string referenceContentType, Guid referenceContentId, DataType referenceDataType,
            string referenceContentName)
        {
            ReferenceContentType = referenceContentType;
            ReferenceContentId = referenceContentId;
            ReferenceDataType = referenceDataType;
            ReferenceContentName = referenceContentName;
        }
    }
}
