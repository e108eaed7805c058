using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.MapObjects;
using GeoJSON.Net.Feature;

namespace Dorvorio.Core.Search
{
    /// <summary>How a search text has to match a name.</summary>
    public enum SearchOptions
    {
        CONTAINS
    }

    /// <summary>
    /// Searches the loaded map objects by name.
    /// </summary>
    public interface ISearchManager
    {
        FeatureCollection Search(string text, SearchOptions options);
        /// <summary>Takes objects out of the search, e.g. when they are deleted.</summary>
        void RemoveKeys(List<MapObject> mapObjects);
    }

    /// <summary>
    /// Finds loaded map objects whose name matches a text (ignoring case) and returns, per object,
    /// a feature with its geometry and the properties the search list reads: "Name",
    /// "SearchParameter" (the text searched for) and "Source" (the object's data type). Objects
    /// removed with RemoveKeys are left out.
    /// </summary>
    public class SearchManager : ISearchManager
    {
        private static SearchManager _manager;
        private readonly HashSet<Guid> _removed = new HashSet<Guid>();

        public static ISearchManager GetManager() => _manager ??= new SearchManager();

        public FeatureCollection Search(string text, SearchOptions options)
        {
            if (string.IsNullOrWhiteSpace(text))
                return new FeatureCollection();

            var query = text.Trim();
            var features = Singleton<ContentManager>.Instance.ContentFactory.GetAllObjects()
                .Where(m => m != null && m.Feature != null && !_removed.Contains(m.ContentId))
                .Where(m => Matches(m.NameRef, query, options))
                .GroupBy(m => m.ContentId)
                .Select(g => g.First())
                .Select(m => new Feature(m.Feature.Geometry, new Dictionary<string, object>
                {
                    ["Name"] = m.NameRef,
                    ["SearchParameter"] = query,
                    ["Source"] = m.DataType.ToString()
                }, m.ContentId.ToString()))
                .ToList();
            return new FeatureCollection(features);
        }

        private static bool Matches(string name, string query, SearchOptions options)
        {
            if (string.IsNullOrEmpty(name)) return false;
            switch (options)
            {
                default:
                    return name.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }

        public void RemoveKeys(List<MapObject> mapObjects)
        {
            foreach (var mapObject in mapObjects.Where(m => m != null))
                _removed.Add(mapObject.ContentId);
        }
    }
}
