using Dorvorio.Shared.Models.Internal.DataManagement;
using System;

namespace Dorvorio.Shared.Models.Internal.DataManagement
{

    /// <summary>
    /// Datenstruktur für das Identifizieren von Inhalten
    /// </summary>
    public class ContentIdentifier
    {
        /// <summary>
        /// Tatsächlicher Name
        /// </summary>
        public string Label { get; }
        /// <summary>
        /// Name der im Code verwendet wird
        /// </summary>
        public string Name { get; }
        public string ContentType { get; }
        public DataType DataType { get; }
        public Guid ContentId { get; }

        /// <summary>
        /// All values are set once here and have no setters, so an identifier never changes after
        /// construction.
        /// </summary>
        public ContentIdentifier(string label, string name, string contentType, DataType dataType, Guid contentId)
        {
            Label = label;
            Name = name;
            ContentType = contentType;
            DataType = dataType;
            ContentId = contentId;
        }
    }
}
