using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Pres.MapObjects.Tags
{
    /// <summary>
    /// Conversions from content identifiers to map object references.
    /// </summary>
    public static class ContentIdentifierExtensions
    {
        /// <summary>
        /// A map object reference with the identifier's name, content id, content type and data
        /// type; null for null.
        /// </summary>
        public static MapObjectIdentifier ToMapObjectRef(this ContentIdentifier identifier)
        {
            if (identifier == null) return null;
            return new MapObjectIdentifier(identifier.Name, identifier.ContentId, identifier.ContentType, identifier.DataType);
        }
    }
}
