/*
 * Defines the custom filter kind. FilterModelCustom is an on/off filter model, and FilterNew
 * describes a custom filter's query as a list of parameter rows. FilterNew is built from a
 * FilterDtoNew, turning each stored parameter into a SelectedFilterParameters that pairs a
 * QueryParameter with an enabled flag; GetFilterQuery then flattens the enabled rows into the
 * query array. QueryParameter and its subclasses hold one condition (logical operator, property,
 * comparison, value), with variants for nested groups and array-contains tests. FilterQuery holds
 * the DTO form of one row plus its active flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Pres.Content;
using Dorvorio.Core.AuditInfo;
using Dorvorio.IO.Filters;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Shared.Models.API.Content.SearchFilter;
using Dorvorio.Shared.Models.Generic.AuditInfo;
using Dorvorio.Shared.Models.Internal;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Core.PermissionHandling;
using UnityEngine;

namespace Dorvorio.Core.Filters
{
    public class FilterModelCustom : PermissionFilterModel<bool, bool>
    {
        public override FilterType        Type => FilterType.Custom;
        protected override DataTypeContent Content { get; set; }

        /// <summary>
        /// Each model gets its own CloudFilterHandler, built from the same FilterSpecs it wraps.
        /// </summary>
        public FilterModelCustom(FilterSpecs filter, DataTypeContent content)
            : base(false, false, filter, new CloudFilterHandler<bool>(filter), content)
        {
        }

        /// <summary>
        /// False is the off value, so setting the filter to false resets it instead of querying.
        /// </summary>
        protected override bool IsDefaultOrOffValue(bool value)
        {
            return !value;
        }

        /// <summary>
        /// Every result is matched against true, so OnCloudFilterFinished applies it only while
        /// CurrentValue is still true. For example, switching to false before the reply arrives
        /// compares false with true, and the result is dropped.
        /// </summary>
        protected override  bool FixAppliedValueFromCloud(bool value, System.Guid[] result, bool success)
        {
            return true;
        }
    }

    public class FilterNew : IFilterBase, IContentModel, IPermissionObject, IEquatable<FilterNew>
    {
        public Action OnAnyChange;
        public FilterVersion Version => FilterVersion.NewCustom;

        public FilterType Type => FilterType.Custom;

        public string ContentType => ContentTypeConstants.Filter;

        public Guid ContentId { get; }

        public string Name { get; }

        public string Description { get; }

        public DataType DataType { get; }
        public List<string> ContentTypes { get;}

        public Guid FilterGroupId { get; }

        public List<SelectedFilterParameters> FilterParameters { get; set; }

        public PermissionLoader PermissionLoader { get; }

        public Dorvorio.Shared.Models.Generic.AuditInfo.AuditInfo AuditInfo { get; }

        /// <summary>
        /// A null parameter list becomes an empty one and null audit info becomes AuditInfo.Empty,
        /// so both are non-null when construction ends.
        /// </summary>
        public FilterNew(FilterDtoNew dto)
        {
            ContentId = dto.ContentId;
            Name = dto.Name;
            Description = dto.Description;
            DataType = dto.DataType.GetDataType();
            ContentTypes = dto.ContentTypes;
            FilterGroupId = dto.FilterGroupId;

            if (dto.FilterParameters != null)
            {
                FilterParameters = dto.FilterParameters.Select(x => new SelectedFilterParameters(x)).ToList();
            } else
            {
                FilterParameters = new List<SelectedFilterParameters>();
            }

            if (dto.AuditInfo != null)
            {
                AuditInfo = dto.AuditInfo.ToNiceObject();
            }
            else
            {
                AuditInfo = Dorvorio.Shared.Models.Generic.AuditInfo.AuditInfo.Empty;
            }
            
        }

        /// <summary>
        /// With includeDisabledRows false, only enabled rows are returned, in their original order.
        /// For example, rows [A enabled, B disabled] give [A], or [A, B] when disabled rows are
        /// included.
        /// </summary>
        public QueryParameter[] GetFilterQuery(bool includeDisabledRows)
        {
            return FilterParameters
                .Where(r => includeDisabledRows || r.Enabled)
                .Select(x => x.Query)
                .ToArray();
        }

        /// <summary>
        /// Identity is the ContentId alone; name, parameters and audit info are ignored, and
        /// GetHashCode uses the same id.
        /// </summary>
        public bool Equals(FilterNew other)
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
            return Equals((FilterNew)obj);
        }

        public override int GetHashCode()
        {
            return ContentId.GetHashCode();
        }

        private void OnModified()
        {
            OnAnyChange?.Invoke();
        }
    }

    /// <summary>
    /// One row of the filter's query: a condition plus whether it takes part in GetFilterQuery.
    /// </summary>
    public class SelectedFilterParameters
    {
        public QueryParameter Query { get; set; }
        public bool Enabled { get; set; }

        public SelectedFilterParameters(string logicalOperator, string propertyName, string comparisonOperator, object value, bool enabled)
        {
            Query = new QueryParameter(logicalOperator, propertyName, comparisonOperator, value);
            Enabled = enabled;
        }

        public SelectedFilterParameters(QueryParameter query, bool enabled)
        {
            Query = query;
            Enabled = enabled;
        }

        public SelectedFilterParameters(SelectedFilterParametersDto dto) : this(new QueryParameter(dto.Query), dto.Enabled) { }
    }

    /// <summary>
    /// A single condition; Value is untyped, so any object can be compared.
    /// </summary>
    public class QueryParameter
    {
        public string LogicalOperator { get; set; }
        public string PropertyName { get; set; }
        public string ComparisonOperator { get; set; }
        public object Value { get; set; }

        public QueryParameter(string logicalOperator, string propertyName, string comparisonOperator, object value)
        {
            LogicalOperator = logicalOperator;
            PropertyName = propertyName;
            ComparisonOperator = comparisonOperator;
            Value = value;
        }

        public QueryParameter(QueryParameterDto dto) : this(dto.LogicalOperator, dto.PropertyName, dto.ComparisonOperator, dto.Value) { }
    }

    /// <summary>
    /// A grouping row: property, comparison and value are empty strings, and the nested conditions
    /// live in SubQuery under the given logical operator.
    /// </summary>
    public class SubQueryParameter : QueryParameter
    {
        public QueryParameter[] SubQuery { get; set; }
        public SubQueryParameter(string logicalOperator, QueryParameter[] subQuery) : base(logicalOperator, "", "", "")
        {
            SubQuery = subQuery;
        }
    }

    /// <summary>
    /// Fixes the comparison operator to "ARRAY_CONTAINS".
    /// </summary>
    public class ArrayContainsQueryParameter : QueryParameter
    {
        public ArrayContainsQueryParameter(string logicalOperator, string propertyName, object value)
            : base(logicalOperator, propertyName, "ARRAY_CONTAINS", value)
        {
        }
    }
    
    /// <summary>
    /// DTO-based row used by FilterSpecs: the query plus an IsActive flag that GetFilterQuery
    /// checks.
    /// </summary>
    public class FilterQuery
    {
        public bool IsActive { get; set; }
        public QueryParameterDto Query { get; set; }
        public string Source { get; set; }

        public FilterQuery(string logicalOperator, string propertyName, string comparisonOperator, object value, bool isActive = true)
        {
            IsActive = isActive;
            Query = new QueryParameterDto(logicalOperator, propertyName, comparisonOperator, value);
        }

        /// <summary>
        /// Builds a grouping row whose nested conditions are carried in the DTO's sub-query.
        /// </summary>
        public FilterQuery(string logicalOperator, string comparisonOperator, QueryParameterDto[] subQuery, bool isActive = true)
        {
            IsActive = isActive;
            Query = new QueryParameterDto(logicalOperator, comparisonOperator, subQuery);
        }

        /// <summary>
        /// Used by Newtonsoft.Json on deserialisation. It rebuilds a new QueryParameterDto from the
        /// incoming one's fields, including SubQuery; query must be non-null, since its fields are
        /// read directly.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        public FilterQuery(bool isActive, QueryParameterDto query)
        {
            IsActive = isActive;
            Query = new QueryParameterDto(query.LogicalOperator, query.PropertyName, query.ComparisonOperator, query.Value, query.SubQuery);
        }
    }
}
