/*
 * Contract giving a content item a type name and a Guid identifier.
 */
using System;

namespace Dorvorio.Shared.Models.Internal.DataManagement;

public interface IContentModel
{
    string ContentType { get; }
    Guid ContentId { get; }
}
