using Dorvorio.Core.Portfolio;

namespace Dorvorio.Shared.Models.API.Content.Production
{
	public partial class ScenarioDto
	{
		/// <summary>
		/// The wire form of a scenario; the settings are converted by ScenarioConversion.
		/// </summary>
		public ScenarioDto(Scenario scenario)
			: this(scenario.Name, scenario.Description, scenario.ContentId, new AuditInfoDto(scenario.AuditInfo),
				ScenarioConversion.ToDto(scenario.Settings))
		{
		}
	}
}
