namespace Dorvorio.Shared.Models.Internal.DataManagement;

/// <summary>
/// A metadata entry about the referenced content. Values is untyped, and Type tells whether it
/// holds an array or a single value.
/// </summary>
public interface IContentReferencedMetadata : IContentReference
{
    /// <summary>
    /// Description of the content source.
    /// </summary>
    string Source { get; }

    /// <summary>
    /// Property associated with this object (e.g. lastModifiedBy or created).
    /// </summary>
    object Values { get; }

    /// <summary>
    /// Property type (e.g. array, single).
    /// </summary>
    string Type { get; }
}
