/*
 * Result of importing production profiles: the profiles that parsed and the import errors. Either
 * constructor leaves both lists non-null, since the initializers start them empty and a null
 * argument becomes an empty list.
 */
using System.Collections.Generic;
using Dorvorio.Shared.Models.Generic;
using Newtonsoft.Json;

namespace Dorvorio.Shared.Models.API.Content.Production
{
	public class ProductionProfileParseResultDto
	{
		#region Properties

		public List<ProductionProfileDto> Profiles { get; set; } = new List<ProductionProfileDto>();
		public List<ImportError> Errors { get; set; } = new List<ImportError>();

		#endregion Properties

		#region Constructors

		public ProductionProfileParseResultDto()
		{
			
		}

		public ProductionProfileParseResultDto(List<ProductionProfileDto> profiles, List<ImportError> errors)
		{
			Profiles = profiles ?? new List<ProductionProfileDto>();
			Errors = errors ?? new List<ImportError>();
		}

		#endregion Constructors
	}
}
