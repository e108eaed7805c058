using System.Collections.Generic;

namespace Dorvorio.Shared.Models.API.Content.SearchFilter
{
    /// <summary>
    /// A document-store search: the properties to return and the query terms; the same shape as
    /// <see cref="SearchFilterCosmosDto"/>, under the name the search callers use.
    /// </summary>
    public class SearchFilterDto : SearchFilterCosmosDto
    {
        [Newtonsoft.Json.JsonConstructor]
        public SearchFilterDto(List<string> returnProperties, List<QueryParameterDto> queryParametersDto)
            : base(returnProperties, queryParametersDto)
        {
        }

        public SearchFilterDto(List<string> returnProperties, QueryParameterDto[] queryParametersDto)
            : base(returnProperties, queryParametersDto)
        {
        }

        public SearchFilterDto(params QueryParameterDto[] queryParametersDto)
            : base(queryParametersDto)
        {
        }
    }
}
