using System;
using Dorvorio.IO.Serialization;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Models.MapObjects
{
    /// <summary>
    /// A map object identifier in stored form: name, content id, content type and data type name.
    /// </summary>
    public class MapObjectIdentifierDto : ISerializable<MapObjectIdentifier>
    {
        public string Name;
        public Guid ContentId;
        public string ContentType;
        public string DataType;

        public MapObjectIdentifierDto() { }

        public MapObjectIdentifierDto(IMapObjectIdentifier source)
        {
            Name = source.NameRef;
            ContentId = source.ContentId;
            ContentType = source.ContentType;
            DataType = source.DataType.ToString();
        }

        /// <summary>
        /// An identifier that looks its map object up once the scene is initialised; an unknown
        /// data type name becomes the enum default.
        /// </summary>
        public MapObjectIdentifier ToNiceObject()
        {
            Enum.TryParse(DataType, out DataType dataType);
            return new MapObjectIdentifier(Name, ContentId, ContentType, dataType);
        }
    }
}
