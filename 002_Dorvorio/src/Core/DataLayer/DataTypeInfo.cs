using Dorvorio.Shared.Models.Internal.DataManagement;
namespace Dorvorio.Core.DataLayer
{
    /// <summary>
    /// Holds a sublayer's data type, kind and content type string.
    /// </summary>
    public class DataTypeInfo
    {
        public DataType Type;
        public DataKind Kind;
        public string ContentType;

        public DataTypeInfo(DataType type, DataKind kind, string contentType)
        {
            Type = type;
            Kind = kind;
            ContentType = contentType;
        }

        /// <summary>
        /// For layers made in the client (e.g. custom polygons): the type's kind and its name as
        /// content type.
        /// </summary>
        public DataTypeInfo(DataType type) : this(type, DataKind.Visualizable, type.ToString())
        {
        }
    }
}
