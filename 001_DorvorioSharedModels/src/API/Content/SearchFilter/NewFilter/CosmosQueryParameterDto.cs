/*
 * Same filter-tree node shape as the SearchFilter version, in a separate namespace. It has no
 * custom JsonConverter, so Newtonsoft.Json binds it through the JsonConstructor. Only the
 * parameterless and full constructors exist. The Initial, Primitive and Join subclasses fix
 * QueryType and forward the rest.
 */
using System.Linq;
using Newtonsoft.Json;

namespace Dorvorio.Shared.Models.API.Content.SearchFilter.NewFilter
{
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
			SubQuery = new CosmosQueryParameterDto[]{};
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
		/// Root node with And and Equal fixed; the caller's SubQuery holds the actual conditions.
		/// </summary>
		public InitialQueryParameterDto(CosmosQueryParameterDto[] subQuery) :
			base(QueryType.Initial, LogicalOperator.And, null, ComparisonOperator.Equal, null, subQuery)
		{
		}
	}

	public class PrimitiveQueryParameterDto : CosmosQueryParameterDto
	{
		/// <summary>
		/// SubQuery is passed as null, so primitive nodes have no children array.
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
