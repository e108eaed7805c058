/*
 * Contract for filter values keyed by name, with a tag and a source, attached to other content
 * through IContentReference.
 */
using Dorvorio.Shared.Models.Internal.DataManagement;
using System.Collections.Generic;

namespace Dorvorio.Shared.Models.Internal.Filters;

public interface IFilterData : IContentReference
{
    public string Tag { get; }
    public string Source { get; }

    public Dictionary<string, object> FilterValues { get; }
}
