/*
 * Carries a filter between the domain model and JSON. The JSON constructor rebuilds it from
 * serialized fields, and the second constructor flattens a FilterNew, turning its data type into a
 * string and each selected parameter into a SelectedFilterParametersDto. Equality and hashing use
 * only ContentId, so the DTO acts as an identity key in sets and dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Filters;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.API.Content.SearchFilter;
using Dorvorio.Shared.Models.Generic.AuditInfo;
using Newtonsoft.Json;

namespace Dorvorio.IO.Filters
{
    /// <summary>
    /// Dto for FilterDtoNew
    /// This object is used for CRUD operations.
    /// </summary>
    public class FilterDtoNew : IEquatable<FilterDtoNew>
    {
        public Guid ContentId;

        // Metadata
        public string Name;
        public string Description;
        public string DataType;
        public List<string> ContentTypes;

        public Guid FilterGroupId;

        public SelectedFilterParametersDto[] FilterParameters;
        public AuditInfoDto AuditInfo;

        [JsonConstructor]
        public FilterDtoNew(Guid contentId, string name, string description, string dataType,
            List<string> contentTypes, Guid filterGroupId,
            SelectedFilterParametersDto[] filterParameters, AuditInfo auditInfo)
        {
            ContentId = contentId;
            Name = name;
            Description = description;
            DataType = dataType;
            ContentTypes = contentTypes;
            FilterGroupId = filterGroupId;
            FilterParameters = filterParameters;
            // The audit info arrives as the domain AuditInfo type and is wrapped here, so callers
            // pass an AuditInfo rather than an AuditInfoDto.
            AuditInfo = new AuditInfoDto(auditInfo);
        }

        /// <summary>
        /// Delegates to the JSON constructor so both paths fill fields the same way. DataType is
        /// stored as its ToString text, and the parameters become a new array of DTOs.
        /// </summary>
        public FilterDtoNew(FilterNew filter) : this(filter.ContentId, filter.Name, filter.Description,
            filter.DataType.ToString(), filter.ContentTypes, filter.FilterGroupId,
            filter.FilterParameters.Select(x => new SelectedFilterParametersDto(x)).ToArray(),
            filter.AuditInfo)
        {
        }

        public bool Equals(FilterDtoNew other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Only ContentId is compared, so two DTOs with the same id but different names or
            // parameters count as equal.
            return ContentId.Equals(other.ContentId);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires the exact same runtime type, so a subclass instance never equals a
            // FilterDtoNew here.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((FilterDtoNew)obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same single field that Equals compares, so equal objects always share a
            // hash code.
            return ContentId.GetHashCode();
        }
    }

    public class SelectedFilterParametersDto
    {
        /// <summary>
        /// The query parameters of the filter
        /// </summary>
        public QueryParameterDto Query { get; set; }

        /// <summary>
        /// True if the filter is enabled, false otherwise
        /// </summary>
        public bool Enabled { get; set; }

        [JsonConstructor]
        public SelectedFilterParametersDto(QueryParameterDto query, bool enabled)
        {
            Query = query;
            Enabled = enabled;
        }

        /// <summary>
        /// Copies the four query fields into a new QueryParameterDto instead of keeping the source
        /// query, so sfp.Query must not be null.
        /// </summary>
        public SelectedFilterParametersDto(SelectedFilterParameters sfp)
        {
            Query = new QueryParameterDto(sfp.Query.LogicalOperator, sfp.Query.PropertyName,
                sfp.Query.ComparisonOperator, sfp.Query.Value);
            Enabled = sfp.Enabled;
        }
    }
}
