/*
 * Serializable form of a data type description, storing type and kind as their enum names and the
 * content type as given. ToObject turns the names back into enums through DataTypeExtensions.Parse
 * and ParseKind. A round trip therefore depends on those parsers accepting the ToString output.
 */
using Dorvorio.Core.DataLayer;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Newtonsoft.Json;

namespace Dorvorio.Models.DataSourceLayer
{
    public class DataTypeInfoDto
    {
        public string Type;
        public string Kind;
        public string ContentType;

        /// <summary>
        /// Newtonsoft calls this overload, taking the names as plain strings without checking them.
        /// </summary>
        [JsonConstructor]
        public DataTypeInfoDto(string type, string kind, string contentType)
        {
            Type = type;
            Kind = kind;
            ContentType = contentType;
        }

        public DataTypeInfoDto(DataType type, DataKind kind, string contentType)
        {
            Type = type.ToString();
            Kind = kind.ToString();
            ContentType = contentType;
        }

        public DataTypeInfoDto(DataTypeInfo info)
        {
            Type = info.Type.ToString();
            Kind = info.Kind.ToString();
            ContentType = info.ContentType;
        }

        public DataTypeInfo ToObject()
        {
            return new DataTypeInfo(DataTypeExtensions.Parse(Type), DataTypeExtensions.ParseKind(Kind), ContentType);
        }
    }
}
