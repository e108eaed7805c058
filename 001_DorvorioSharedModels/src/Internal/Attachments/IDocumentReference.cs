/*
 * Contract for a reference to an attached document, giving its name, URL, extension, tag and
 * source, and linking it to other content through the inherited IContentReference members.
 */
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Shared.Models.Internal.Attachments;

public interface IDocumentReference : IContentReference
{
    public string Name { get; }
    public string Url { get; }
    public string Extension { get; }
    public string Tag { get; }

    /// <summary>
    ///     Description of the content source.
    /// </summary>
    public string Source { get; }
}
