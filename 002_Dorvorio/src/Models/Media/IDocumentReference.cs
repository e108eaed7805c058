/*
 * A content reference to a document, described by its name, URL, extension, tag and source.
 */
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Models.Media
{
    public interface IDocumentReference : IContentReference
    {
        string Name { get; }
        string Url { get; }
        string Extension { get; }
        string Tag { get; }
        string Source { get; }
    }
}
