using System;
using System.Collections.Generic;
using Dorvorio.Shared.Models.API.Content.SearchFilter;
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Core.Filters
{
    /// <summary>
    /// A built-in filter: a fixed query for one data type, with settings such as its labels.
    /// </summary>
    public class LegacyFilter : IFilterBase
    {
        public FilterVersion Version => FilterVersion.Legacy;
        public FilterType Type { get; }
        public Guid ContentId { get; }
        public string Name { get; }
        public string Description { get; }
        public DataType DataType { get; }
        public List<string> ContentTypes { get; } = new List<string>();
        public Guid FilterGroupId { get; }
        public QueryParameterDto[] FilterQuery { get; }
        /// <summary>Query for the items the filter's values are chosen from; empty when there are none.</summary>
        public QueryParameterDto[] QuerySide { get; } = Array.Empty<QueryParameterDto>();
        public Dictionary<string, object> Settings { get; } = new Dictionary<string, object>();

        public LegacyFilter(Guid contentId, string name, DataType dataType, Guid filterGroupId, QueryParameterDto[] filterQuery, FilterType type, string description = "")
        {
            ContentId = contentId;
            Name = name;
            DataType = dataType;
            FilterGroupId = filterGroupId;
            FilterQuery = filterQuery ?? Array.Empty<QueryParameterDto>();
            Type = type;
            Description = description;
        }

        /// <summary>
        /// A filter whose values are picked from the items that <paramref name="querySide"/> returns.
        /// </summary>
        public LegacyFilter(Guid contentId, string name, DataType dataType, Guid filterGroupId, QueryParameterDto[] querySide, QueryParameterDto[] filterQuery, FilterType type, string description = "")
            : this(contentId, name, dataType, filterGroupId, filterQuery, type, description)
        {
            QuerySide = querySide ?? Array.Empty<QueryParameterDto>();
        }

        /// <summary>
        /// A filter that applies only to the given content types.
        /// </summary>
        public LegacyFilter(Guid contentId, string name, DataType dataType, List<string> contentTypes, Guid filterGroupId, QueryParameterDto[] filterQuery, FilterType type, string description = "")
            : this(contentId, name, dataType, filterGroupId, filterQuery, type, description)
        {
            ContentTypes = contentTypes ?? new List<string>();
        }

        /// <summary>Sets a setting, replacing an earlier value of the key.</summary>
        public void AddSetting(string key, object value)
        {
            Settings[key] = value;
        }

        public override bool Equals(object obj) => obj is LegacyFilter other && ContentId.Equals(other.ContentId);

        public override int GetHashCode() => ContentId.GetHashCode();

        public override string ToString() => Name;
    }
}
