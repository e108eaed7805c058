/*
 * Newtonsoft.Json converter that reads CosmosQueryParameterDto from JSON in two shapes. If
 * QueryType is present, the DTO is filled by the serializer's normal rules. Otherwise, query type
 * and logical operator are inferred from the LogicalOperator field, and comparison symbols are
 * mapped to enum values. Writing is switched off, so serialization uses default behavior.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class CosmosQueryParameterDtoConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(Dorvorio.Shared.Models.API.Content.SearchFilter.CosmosQueryParameterDto);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        JObject item = JObject.Load(reader);
        var result = new Dorvorio.Shared.Models.API.Content.SearchFilter.CosmosQueryParameterDto();

        // QueryType marks the current shape, so Populate handles the whole object and every legacy
        // mapping below is skipped.
        if (item["QueryType"] != null)
        {
            serializer.Populate(item.CreateReader(), result);
            return result;
        }

        // A missing field yields null, so both parses below fail and QueryType and LogicalOperator
        // keep the DTO's defaults.
        string logicalValue = item["LogicalOperator"]?.ToString()?.ToUpper();

        // A value naming a QueryType member sets the query type, with And forced as the logical
        // operator. Only if that fails is it read as a LogicalOperator, with Primitive as the
        // query type.
        if (Enum.TryParse(logicalValue, true, out Dorvorio.Shared.Models.API.Content.SearchFilter.QueryType qType))
        {
            result.QueryType = qType;
            result.LogicalOperator = Dorvorio.Shared.Models.API.Content.SearchFilter.LogicalOperator.And; 
        }
        else if (Enum.TryParse(logicalValue, true, out Dorvorio.Shared.Models.API.Content.SearchFilter.LogicalOperator logOp))
        {
            result.LogicalOperator = logOp;
            result.QueryType = Dorvorio.Shared.Models.API.Content.SearchFilter.QueryType.Primitive;
        }

        var compToken = item["ComparisonOperator"];
        if (compToken != null) 
        {
            string compString = compToken.ToString();
            result.ComparisonOperator = ParseLegacyComparison(compString);
        }

        result.PropertyName = (string)item["PropertyName"];
        result.Value = item["Value"]?.ToObject<object>();

        // A missing SubQuery becomes an empty array, so SubQuery is never null on this path.
        if (item["SubQuery"] != null)
        {
            result.SubQuery = item["SubQuery"].ToObject<Dorvorio.Shared.Models.API.Content.SearchFilter.CosmosQueryParameterDto[]>(serializer);
        }
        else
        {
            result.SubQuery = new Dorvorio.Shared.Models.API.Content.SearchFilter.CosmosQueryParameterDto[0];
        }

        return result;
    }

    /// <summary>
    /// Enum names are tried first, case-insensitively, so "GreaterThan" and "&gt;" both give
    /// GreaterThan; numeric strings also parse as enum values. An empty string gives NotInUse, and
    /// any other unknown symbol gives Equal.
    /// </summary>
    private Dorvorio.Shared.Models.API.Content.SearchFilter.ComparisonOperator ParseLegacyComparison(string symbol)
    {
        if (Enum.TryParse(symbol, true, out Dorvorio.Shared.Models.API.Content.SearchFilter.ComparisonOperator result))
        {
            return result;
        }

        return symbol switch 
        {
            "=" => Dorvorio.Shared.Models.API.Content.SearchFilter.ComparisonOperator.Equal,
            "!=" => Dorvorio.Shared.Models.API.Content.SearchFilter.ComparisonOperator.NotEqual,
            ">" => Dorvorio.Shared.Models.API.Content.SearchFilter.ComparisonOperator.GreaterThan,
            "<" => Dorvorio.Shared.Models.API.Content.SearchFilter.ComparisonOperator.LessThan,
            ">=" => Dorvorio.Shared.Models.API.Content.SearchFilter.ComparisonOperator.GreaterThanOrEqual,
            "<=" => Dorvorio.Shared.Models.API.Content.SearchFilter.ComparisonOperator.LessThanOrEqual,
            "" => Dorvorio.Shared.Models.API.Content.SearchFilter.ComparisonOperator.NotInUse,
            "IN" => Dorvorio.Shared.Models.API.Content.SearchFilter.ComparisonOperator.In,
            _ => Dorvorio.Shared.Models.API.Content.SearchFilter.ComparisonOperator.Equal
        };
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        throw new NotImplementedException("WriteJson is not needed if you only decorate the class or use default serialization settings.");
    }

    /// <summary>
    /// With CanWrite false, Newtonsoft never calls WriteJson.
    /// </summary>
    public override bool CanWrite => false;
}
