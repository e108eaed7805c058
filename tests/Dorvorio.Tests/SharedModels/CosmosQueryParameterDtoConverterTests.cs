/*
 * Checks that a query parameter in the older flat JSON shape, with operators as text and no
 * QueryType or SubQuery, reads into the current typed form and survives a second serialize and
 * parse with its operators and value intact.
 */
using Dorvorio.Shared.Models.API.Content.SearchFilter;
using Newtonsoft.Json;
using Xunit;

namespace Dorvorio.Tests.SharedModels
{
    public class CosmosQueryParameterDtoConverterTests
    {
        [Fact]
        public void LegacyQueryIsReadIntoTheCurrentFormAndBack()
        {
            // The operators are spelled as text ("or", ">="), and the assertions below expect them
            // mapped to the enum members Or and GreaterThanOrEqual.
            const string legacy = "{\"LogicalOperator\":\"or\",\"PropertyName\":\"Depth\",\"ComparisonOperator\":\">=\",\"Value\":2500}";

            var query = JsonConvert.DeserializeObject<CosmosQueryParameterDto>(legacy);

            // A record without QueryType is expected to come back as Primitive, with an empty
            // rather than null SubQuery.
            Assert.Equal(QueryType.Primitive, query.QueryType);
            Assert.Equal(LogicalOperator.Or, query.LogicalOperator);
            Assert.Equal(ComparisonOperator.GreaterThanOrEqual, query.ComparisonOperator);
            Assert.Equal("Depth", query.PropertyName);
            Assert.Empty(query.SubQuery);

            var again = JsonConvert.DeserializeObject<CosmosQueryParameterDto>(JsonConvert.SerializeObject(query));

            Assert.Equal(query.QueryType, again.QueryType);
            Assert.Equal(query.LogicalOperator, again.LogicalOperator);
            Assert.Equal(query.ComparisonOperator, again.ComparisonOperator);
            // The value is compared as 2500L, so the round trip must yield a long; an int 2500
            // would not be equal.
            Assert.Equal(2500L, again.Value);
        }
    }
}
