/*
 * Minimal immutable content identity holding only a content type string and an id, for content
 * that refers to no other content.
 */
using System;

namespace Dorvorio.Shared.Models.Internal.DataManagement
{

    /// <summary>
    /// Datenstruktur für Inhalte ohne referenzierende eigenschaften
    /// </summary>
    public class ContentModel : IContentModel
    {
        public string ContentType { get; }
        public Guid ContentId { get; }

        public ContentModel(string contentType, Guid id)
        {
            ContentType = contentType;
            ContentId = id;
        }
    }
}
