using System.Collections.Generic;

namespace Dorvorio.Core.Search
{
    /// <summary>
    /// Search terms with how often each was searched.
    /// </summary>
    public interface ISearchHistory
    {
        Dictionary<string, int> SearchHistory { get; }
    }

    /// <summary>
    /// Plain search history; a null dictionary becomes an empty one.
    /// </summary>
    public class SearchHistoryObject : ISearchHistory
    {
        public Dictionary<string, int> SearchHistory { get; }

        public SearchHistoryObject(Dictionary<string, int> searchHistory)
        {
            SearchHistory = searchHistory ?? new Dictionary<string, int>();
        }
    }
}
