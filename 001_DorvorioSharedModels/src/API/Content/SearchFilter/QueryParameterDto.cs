/*
 * String-typed filter node whose operators and property names are free text. SubQuery nests
 * further nodes for and/or and between conditions.
 */
namespace Dorvorio.Shared.Models.API.Content.SearchFilter
{
	public class QueryParameterDto
	{
		public string LogicalOperator { get; set; }
		public string PropertyName { get; set; }

		public string ComparisonOperator { get; set; }

		public object Value { get; set; }

		public QueryParameterDto[] SubQuery { get; set; }

		/// <summary>
		/// The parameterless form sets the strings to empty rather than null and SubQuery to an
		/// empty array.
		/// </summary>
		public QueryParameterDto()
		{
			LogicalOperator = string.Empty;
			PropertyName = string.Empty;
			ComparisonOperator = string.Empty;
			Value = null;
			SubQuery = new QueryParameterDto[] { };
		}

		/// <summary>
		/// Constructor for primitive queries.
		/// </summary>
		public QueryParameterDto(string logicalOperator, string propertyName, string comparisonOperator, object value)
		{
			// Leaves SubQuery null, so a primitive node has no children array, unlike one made by
			// the parameterless constructor.
			LogicalOperator = logicalOperator;
			PropertyName = propertyName;
			ComparisonOperator = comparisonOperator;
			Value = value;
		}

		/// <summary>
		/// Constructor for between queries.
		/// </summary>
		public QueryParameterDto(string logicalOperator, string comparisonOperator, QueryParameterDto[] subQuery)
		{
			// PropertyName and Value stay null; only the two operators and SubQuery are set.
			LogicalOperator = logicalOperator;
			ComparisonOperator = comparisonOperator;
			SubQuery = subQuery;
		}

		/// <summary>
		/// Constructor for and/or queries.
		/// </summary>
		public QueryParameterDto(string logicalOperator, QueryParameterDto[] subQuery)
		{
			// ComparisonOperator, PropertyName and Value all stay null here.
			LogicalOperator = logicalOperator;
			SubQuery = subQuery;
		}

		/// <summary>
		/// Constructor that can be serialized to json.
		/// </summary>
		[Newtonsoft.Json.JsonConstructor]
		public QueryParameterDto(string logicalOperator, string propertyName, string comparisonOperator, object value, QueryParameterDto[] subQuery)
		{
			LogicalOperator = logicalOperator;
			PropertyName = propertyName;
			ComparisonOperator = comparisonOperator;
			Value = value;
			SubQuery = subQuery;
		}
	}
}
