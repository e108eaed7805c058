/*
 * A content reference that carries a tag, a source and filter values keyed by name.
 */
using System.Collections.Generic;
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Models.Filters
{
    public interface IFilterData : IContentReference
    {
        string Tag { get; }

        string Source { get; }

        Dictionary<string, object> FilterValues { get; }
    }
}
