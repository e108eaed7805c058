/*
 * Pairs a list of property names to return with a list of QueryParameterDto filters. The array
 * overloads convert their input to lists.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dorvorio.Shared.Models.API.Content.SearchFilter
{
	public class SearchFilterCosmosDto
	{
		public List<string> ReturnProperties;
		public List<QueryParameterDto> QueryParametersDto;

		[Newtonsoft.Json.JsonConstructor]
		public SearchFilterCosmosDto(List<string> returnProperties, List<QueryParameterDto> queryParametersDto)
		{
			ReturnProperties = returnProperties;
			QueryParametersDto = queryParametersDto;
		}

		public SearchFilterCosmosDto(List<string> returnProperties, QueryParameterDto[] queryParametersDto)
			: this(returnProperties, queryParametersDto.ToList())
		{
		}

		/// <summary>
		/// ReturnProperties becomes an empty list, and ToList throws ArgumentNullException if the
		/// array is null.
		/// </summary>
		public SearchFilterCosmosDto(QueryParameterDto[] queryParametersDto)
			: this(new List<string>(), queryParametersDto.ToList())
		{
		}
	}
}
