/*
 * Filters tags from the registered providers by a case-insensitive prefix match on their Token,
 * and keeps one filter state for each provider. SearchTags is deferred: each source refilters only
 * while the returned sequence is enumerated, and results come in provider registration order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Search.Search
{
    public class TagSearch<TTag> where TTag : SearchableTag
    {
        private readonly List<TagSource> _tagSources = new List<TagSource>();

        public void AddProvider(ITagProvider<TTag> provider)
        {
            _tagSources.Add(new TagSource(provider));
        }

        public IEnumerable<TTag> SearchTags(string search)
        {
            return _tagSources.SelectMany(x =>
            {
                x.FilterTags(search);
                return x.FilteredTags;
            });
        }

        private class TagSource
        {
            private LazyList<TTag> _filteredTags;
            private readonly ITagProvider<TTag> _tagProvider;
            private string _currentFilter;

            public IEnumerable<TTag> FilteredTags => _filteredTags;

            public TagSource(ITagProvider<TTag> tagProvider)
            {
                _tagProvider = tagProvider;
            }

            public void FilterTags(string filter)
            {
                // When the text has not changed, the previous filtered list is returned as it is.
                if (filter != _currentFilter)
                {
                    // Typing "ab" after "a" narrows the existing "a" results. Going back to "a",
                    // or typing "b" after "ab", rebuilds the list from the provider. On the first
                    // call _filteredTags is null, so the list is always built from the provider.
                    if (_filteredTags == null || !filter.StartsWith(_currentFilter))
                    {
                        ResetFilter();
                    }

                    _filteredTags = new LazyList<TTag>(_filteredTags.Where(x => FilterTag(x.Token, filter)));
                    _currentFilter = filter;
                }
            }

            public void ResetFilter()
            {
                // An empty filter matches every token, because every string starts with "".
                _currentFilter = string.Empty;
                _filteredTags = new LazyList<TTag>(_tagProvider.GetTags());
            }

            private static bool FilterTag(string tag, string filter)
            {
                return tag.StartsWith(filter, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
