/*
 * Describes a custom filter as a list of FilterQuery rows and turns the active rows into the query
 * array for the filter. When built in code, the main constructor seeds the list with an "INITIAL"
 * row that limits results to filter-data content of this data type, and optionally of one
 * reference content type. When built from JSON, the stored rows are taken as they are. Equality
 * and hashing use ContentId only.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using Dorvorio.Core.AuditInfo;
using Dorvorio.Pres.Content;
using Dorvorio.Core.Utils;
using Dorvorio.Shared.Models.Generic.AuditInfo;
using Dorvorio.Shared.Models.Internal;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.API.Content.SearchFilter;
using UnityEngine;

namespace Dorvorio.Core.Filters
{
    public class FilterSpecs : IFilterBase , IContentModel, IEquatable<FilterSpecs>
    {
        public Action OnAnyChange;

        public FilterVersion Version => FilterVersion.NewCustom;

        public FilterType Type => FilterType.Custom;

        public Guid ContentId { get; set; }
        /// <summary>
        /// Explicit interface member: callers going through IFilterBase see a read-only ContentId,
        /// while the class itself exposes a setter.
        /// </summary>
        Guid IFilterBase.ContentId { get => ContentId; }
        public string Name { get; set; }
        public string Description { get; set; } 
        public DataType DataType { get; set; }
        public string ContentType { get; set; }
        
        public Guid FilterGroupId { get; }
        public List<string> ContentTypes { get; }

        public Dorvorio.Shared.Models.Generic.AuditInfo.AuditInfo AuditInfo { get; set; }

        /// <summary>
        /// Shortcut for code-created specs, with no name, description or content-type list, and
        /// audit info from AuditInfoUtils.GetCurrent(). It chains to the main constructor, so the
        /// INITIAL row is added.
        /// </summary>
        public FilterSpecs(Guid contentId, DataType dataType, string contentType = null)
        : this(contentType, contentId, null, null, dataType, null, AuditInfoUtils.GetCurrent())
        {
            Debug.Log("instantiated with content id and datatype");
        }

        /// <summary>
        /// Field initialisers run before any constructor body, so this list already exists when the
        /// constructors add to it, even though it is declared below the first one.
        /// </summary>
        public List<FilterQuery> FilterQueries = new List<FilterQuery>();

        public FilterSpecs(string contentType, Guid contentId, string name, string description, DataType dataType, List<string> contentTypes, Dorvorio.Shared.Models.Generic.AuditInfo.AuditInfo auditInfo)
        { 
            ContentType = contentType;
            ContentId = contentId;
            Name = name;
            Description = description;
            DataType = dataType;
            // Both constructors assign the same fixed group id, so every FilterSpecs names the
            // same filter group.
            FilterGroupId = Guid.Parse("b9d2d244-1386-446b-9280-b86e73980f24");
            ContentTypes = contentTypes;
            AuditInfo = auditInfo;
            // Runs last, so DataType is already set when the INITIAL row reads it; the ContentType
            // passed here may be null.
            DefaultQuerySegment(ContentType);
            Debug.Log("instantiated with default constructor");
        }

        /// <summary>
        /// Deserialisation path: rows come from the stored data and DefaultQuerySegment is not
        /// called, so no INITIAL row is added here. filterQueries must be non-null, since AddRange
        /// throws on null.
        /// </summary>
        [JsonConstructor]
        public FilterSpecs(string contentType, Guid contentId, string name, string description, DataType dataType, List<string> contentTypes, Dorvorio.Shared.Models.Generic.AuditInfo.AuditInfo auditInfo, List<FilterQuery> filterQueries)
        { 
            FilterQueries.AddRange(filterQueries);
            ContentType = contentType;
            ContentId = contentId;
            Name = name;
            Description = description;
            DataType = dataType;
            FilterGroupId = Guid.Parse("b9d2d244-1386-446b-9280-b86e73980f24");
            ContentTypes = contentTypes;
            AuditInfo = auditInfo;
        }

        /// <summary>
        /// Returns the DTO of each active row, or of every row when includeDisabledRows is true, in
        /// list order.
        /// </summary>
        public QueryParameterDto[] GetFilterQuery(bool includeDisabledRows)
        {
            return FilterQueries
                .Where(r => includeDisabledRows || r.IsActive)
                .Select(x => x.Query)
                .ToArray();
        }

        /// <summary>
        /// Adds the INITIAL row only if no row already uses that logical operator, compared
        /// ignoring case. With a content type, the row holds three AND conditions: ContentType
        /// equals FilterData, ReferenceDataType equals the DataType name, and ReferenceContentType
        /// equals contentType; without one, the last condition is left out. The constructor calls
        /// this on an empty list, so the row is always added there.
        /// </summary>
        private void DefaultQuerySegment(string contentType = null)
        {
            if (!FilterQueries.Any(x => x.Query.LogicalOperator.Equals("INITIAL", StringComparison.CurrentCultureIgnoreCase)))
            {
                
                QueryParameterDto queryContentType, queryDataType , queryReferenceContentType;
                QueryParameterDto[] subquery;
                if (contentType != null)
                {
                    queryContentType = new QueryParameterDto("AND", nameof(ContentType), "=", ContentTypeConstants.FilterData);
                    queryDataType = new QueryParameterDto("AND", "ReferenceDataType", "=", DataType.ToString());
                    queryReferenceContentType = new QueryParameterDto("AND", "ReferenceContentType", "=", contentType);
                    subquery = new[] { queryContentType, queryDataType, queryReferenceContentType };
                    FilterQueries.Add(new FilterQuery("INITIAL", "=", subquery));
                    return;
                }

                queryContentType = new QueryParameterDto("AND", nameof(ContentType), "=", ContentTypeConstants.FilterData);
                queryDataType = new QueryParameterDto("AND", "ReferenceDataType", "=", DataType.ToString());
                subquery = new[] { queryContentType, queryDataType };
                FilterQueries.Add(new FilterQuery("INITIAL", "=", subquery));
            }
        }

        /// <summary>
        /// Identity is the ContentId alone, matching GetHashCode, so two specs with different
        /// queries but the same id are equal.
        /// </summary>
        public bool Equals(FilterSpecs other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return ContentId.Equals(other.ContentId);
        }

        public override bool Equals(object obj)
        {
            if(obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((FilterSpecs)obj);
        }

        public override int GetHashCode()
        {
            return ContentId.GetHashCode();
        }
    }
}
