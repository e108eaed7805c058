/*
 * Supplies searchable tags of one SearchableTag subtype.
 */
using System.Collections.Generic;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Search.Search
{
    public interface ITagProvider<TTag> where TTag : SearchableTag
    {
        IEnumerable<TTag> GetTags();
    }
}
