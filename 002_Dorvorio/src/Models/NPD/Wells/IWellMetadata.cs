/*
 * A content reference to a source, its value object and a type string.
 */
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Models.NPD.Wells
{
    public interface IWellMetadata : IContentReference
    {
        string Source { get; }
        object Values { get; }
        string Type { get; }
    }

}
