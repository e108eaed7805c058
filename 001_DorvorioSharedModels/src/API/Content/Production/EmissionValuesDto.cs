/*
 * Moves emission series, the CO2 and NOx discharge totals keyed by TimeValues, between the domain
 * IEmissionValues and JSON. It follows the same pattern as the cash flow DTO: a JSON constructor,
 * a copy of list references from the interface, and ToNiceObject to build an EmissionValues.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Dorvorio.Shared.Models.ProductionProfiles;

namespace Dorvorio.Shared.Models.API.Content.Production
{
	public class EmissionValuesDto
	{
		public List<int> TimeValues { get; }
		public List<double> Co2DischargeTotal { get; }
		public List<double> NoxDischargeTotal { get; }

		[JsonConstructor]
		public EmissionValuesDto(List<int> timeValues, List<double> co2DischargeTotal, List<double> noxDischargeTotal)
		{
			TimeValues = timeValues;
			Co2DischargeTotal = co2DischargeTotal;
			NoxDischargeTotal = noxDischargeTotal;
		}

		public EmissionValuesDto(IEmissionValues values)
		{
			TimeValues = values.TimeValues;
			Co2DischargeTotal = values.Co2DischargeTotal;
			NoxDischargeTotal = values.NoxDischargeTotal;
		}

		public EmissionValues ToNiceObject()
		{
			return new EmissionValues(TimeValues, Co2DischargeTotal, NoxDischargeTotal);
		}
	}
}
