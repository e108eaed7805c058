using System;

namespace Dorvorio.Shared.Models.Internal.DataManagement;

/// <summary>
/// Describes a content update where the timestamp is recorded as part of 
/// an instance barred to change
/// </summary>
internal interface IDataUpdateLogEntry
{
    /// <summary>
    /// The guid of the data item that has been updated
    /// </summary>
    Guid ContentId { get; }

    /// <summary>
    /// The content type of the data item that has been updated
    /// </summary>
    string ContentType { get; }

    /// <summary>
    /// The name of the attribute or parameter used to input data
    /// </summary>
    string NameOfAttribute { get; } // Name of change attribute

    /// <summary>
    /// The attribute value before editing
    /// </summary>
    string ChangeFrom { get; }

    /// <summary>
    /// The attribute value after editing
    /// </summary>
    string ChangeTo { get; }

    /// <summary>
    /// Date of change
    /// </summary>
    DateTime DateOfChange { get; }

    /// <summary>
    /// Name of the changed record's author
    /// </summary>
    string Author { get; }
}
