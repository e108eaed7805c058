/*
 * Saves and restores the search history under the storage key "SearchHistory". ToJson wraps an
 * ISearchHistory in SearchHistoryJson, whose string-to-int dictionary is the stored form, and
 * ToNiceObject builds a SearchHistoryObject from it.
 */
using System.Collections.Generic;
using Dorvorio.Core.Search;
using Dorvorio.IO.Serialization;
using Dorvorio.IO.ValueStorage;

namespace Dorvorio.Core.Managers
{
    public class StoredSearchHistorySettings : StoredObjectReference<ISearchHistory, StoredSearchHistorySettings.SearchHistoryJson>
    {
        public class SearchHistoryJson : ISerializable<ISearchHistory>
        {
            public Dictionary<string, int> SearchHistory;

            /// <summary>
            /// Leaves SearchHistory null until it is assigned, and ToNiceObject then passes that
            /// null on.
            /// </summary>
            public SearchHistoryJson() { }
            
            public SearchHistoryJson(ISearchHistory source)
            {
                SearchHistory = source.SearchHistory;
            }

            public ISearchHistory ToNiceObject()
            {
                return new SearchHistoryObject (SearchHistory);
            }
        }

        public StoredSearchHistorySettings(IValueStorage values) : base(values, "SearchHistory") { }

        protected override SearchHistoryJson ToJson(ISearchHistory value)
        {
            return new SearchHistoryJson(value);
        }
    }
}
