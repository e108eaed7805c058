/*
 * Describes a query filter as a tree of nodes. Each node is an initial root, a primitive
 * comparison of one property against a value, or a join whose SubQuery children are combined with
 * its LogicalOperator. Serialization goes through CosmosQueryParameterDtoConverter instead of
 * default handling. The subclasses are shorthands that fix QueryType and pass the remaining fields
 * to the JSON constructor. For example, a JoinQueryParameterDto with LogicalOperator.Or over two
 * PrimitiveQueryParameterDto comparisons describes an either-or condition.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dorvorio.Shared.Models.API.Content.SearchFilter
{
	[JsonConverter(typeof(CosmosQueryParameterDtoConverter))]
	public class CosmosQueryParameterDto
	{
		public QueryType QueryType { get; set; }

		public LogicalOperator LogicalOperator { get; set; }

		public string PropertyName { get; set; }

		public ComparisonOperator ComparisonOperator { get; set; }

		public object Value { get; set; }

		public CosmosQueryParameterDto[] SubQuery { get; set; }

		public CosmosQueryParameterDto()
		{
			QueryType = QueryType.Initial;
			LogicalOperator = LogicalOperator.And;
			PropertyName = string.Empty;
			ComparisonOperator = ComparisonOperator.Equal;
			Value = null;
			SubQuery = new CosmosQueryParameterDto[] { };
		}

		/// <summary>
		/// Constructor for primitive queries.
		/// </summary>
		public CosmosQueryParameterDto(LogicalOperator logicalOperator, string propertyName, ComparisonOperator comparisonOperator, object value)
		{
			QueryType = QueryType.Primitive;
			LogicalOperator = logicalOperator;
			PropertyName = propertyName;
			ComparisonOperator = comparisonOperator;
			Value = value;
			SubQuery = Array.Empty<CosmosQueryParameterDto>();
		}

		/// <summary>
		/// Constructor for and/or queries.
		/// </summary>
		public CosmosQueryParameterDto(LogicalOperator logicalOperator, CosmosQueryParameterDto[] subQuery)
		{
			QueryType = QueryType.Join;
			LogicalOperator = logicalOperator;
			ComparisonOperator = ComparisonOperator.NotInUse;
			PropertyName = null;
			Value = null;
			SubQuery = subQuery;
		}

		/// <summary>
		/// Constructor for between queries.
		/// </summary>
		public CosmosQueryParameterDto(LogicalOperator logicalOperator, ComparisonOperator comparisonOperator, CosmosQueryParameterDto[] subQuery)
		{
			// Produces the same QueryType.Join as the and/or constructor, except that the given
			// comparison operator is kept instead of NotInUse.
			QueryType = QueryType.Join;
			LogicalOperator = logicalOperator;
			ComparisonOperator = comparisonOperator;
			PropertyName = null;
			Value = null;
			SubQuery = subQuery;
		}

		/// <summary>
		/// Constructor that can be serialized to json.
		/// </summary>
		[JsonConstructor]
		public CosmosQueryParameterDto(QueryType queryType, LogicalOperator logicalOperator, string propertyName, ComparisonOperator comparisonOperator, object value, CosmosQueryParameterDto[] subQuery)
		{
			QueryType = queryType;
			LogicalOperator = logicalOperator;
			PropertyName = propertyName;
			ComparisonOperator = comparisonOperator;
			Value = value;
			SubQuery = subQuery;
		}
	}

	public class InitialQueryParameterDto : CosmosQueryParameterDto
	{
		/// <summary>
		/// Sets PropertyName to null, unlike the parameterless constructor, which uses an empty
		/// string.
		/// </summary>
		public InitialQueryParameterDto(CosmosQueryParameterDto[] subQuery) :
			base(QueryType.Initial, LogicalOperator.And, null, ComparisonOperator.Equal, null, subQuery)
		{
		}
	}

	public class PrimitiveQueryParameterDto : CosmosQueryParameterDto
	{
		/// <summary>
		/// Passes a null SubQuery, unlike the base class's primitive constructor, which sets an
		/// empty array, so code walking children must handle both.
		/// </summary>
		public PrimitiveQueryParameterDto(LogicalOperator logicalOperator, string propertyName, ComparisonOperator comparisonOperator, object value) :
			base(QueryType.Primitive, logicalOperator, propertyName, comparisonOperator, value, null)
		{
		}
	}

	public class JoinQueryParameterDto : CosmosQueryParameterDto
	{
		public JoinQueryParameterDto(LogicalOperator logicalOperator, CosmosQueryParameterDto[] subQuery) :
			base(QueryType.Join, logicalOperator, null, ComparisonOperator.NotInUse, null, subQuery)
		{
		}
	}
}
