/*
 * Wire form of a ContentIdentifier. The data type and the content id travel as strings: the model
 * constructor fills them with ToString, and ToNiceObject parses them back.
 */
using System;
using Newtonsoft.Json;

namespace Dorvorio.Shared.Models.API.Content
{
    public class ContentIdentifierDto
    {
        public string Label { get; }
        public string Name { get; }
        public string ContentType { get; }
        public string DataType { get; }
        public string ContentId { get; }

        [JsonConstructor]
        public ContentIdentifierDto(string label, string name, string contentType, string dataType, string contentId)
        {
            Label = label;
            Name = name;
            ContentType = contentType;
            DataType = dataType;
            ContentId = contentId;
        }

        public ContentIdentifierDto(Internal.DataManagement.ContentIdentifier contentIdentifier)
        {
            Label = contentIdentifier.Label;
            Name = contentIdentifier.Name;
            ContentType = contentIdentifier.ContentType;
            // The enum is sent by member name, so DataType.None becomes "None".
            DataType = contentIdentifier.DataType.ToString();
            ContentId = contentIdentifier.ContentId.ToString();
        }

        public Internal.DataManagement.ContentIdentifier ToNiceObject()
        {
            // An unknown or null DataType name falls back to DataType.None and does not throw.
            // ContentId still goes through Guid.Parse, which throws on null or text that is not a
            // GUID.
            var dataTypeType = Enum.TryParse(DataType, out Internal.DataManagement.DataType type) ? type : Internal.DataManagement.DataType.None;
            return new Internal.DataManagement.ContentIdentifier(Label, Name, ContentType, dataTypeType, Guid.Parse(ContentId));
        }
    }
}
