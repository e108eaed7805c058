/*
 * Moves production volume series between the domain IProductionValues and JSON: oil and gas at
 * low, base and high cases, plus base condensate, NGL, water and summary. Each series lines up
 * with TimeValues by index, but the DTO only copies and forwards lists and does not check lengths.
 * ToNiceObject builds a ProductionValues with the lists in constructor-parameter order.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Dorvorio.Shared.Models.ProductionProfiles;

namespace Dorvorio.Shared.Models.API.Content.Production
{
	public class ProductionValuesDto
	{
		public List<int> TimeValues { get; }
		public List<double> OilValuesLow { get; }
		public List<double> OilValuesBase { get; }
		public List<double> OilValuesHigh { get; }
		public List<double> GasValuesLow { get; }
		public List<double> GasValuesBase { get; }
		public List<double> GasValuesHigh { get; }
		public List<double> CondensateValuesBase { get; }
		public List<double> NglValuesBase { get; }
		public List<double> WaterValuesBase { get; }
		public List<double> SummaryValuesBase { get; }

		/// <summary>
		/// On deserialization a missing or null series becomes an empty list, so readers can
		/// iterate without null checks. TimeValues is the exception and can stay null.
		/// </summary>
		[JsonConstructor]
		public ProductionValuesDto(List<int> timeValues,
			List<double> oilValuesLow,
			List<double> oilValuesBase,
			List<double> oilValuesHigh,
			List<double> gasValuesLow,
			List<double> gasValuesBase,
			List<double> gasValuesHigh,
			List<double> condensateValuesBase,
			List<double> nglValuesBase,
			List<double> waterValuesBase,
			List<double> summaryValuesBase)
		{
			TimeValues = timeValues;
			OilValuesLow = oilValuesLow ?? new List<double>();
			OilValuesBase = oilValuesBase ?? new List<double>();
			OilValuesHigh = oilValuesHigh ?? new List<double>();
			GasValuesLow = gasValuesLow ?? new List<double>();
			GasValuesBase = gasValuesBase ?? new List<double>();
			GasValuesHigh = gasValuesHigh ?? new List<double>();
			CondensateValuesBase = condensateValuesBase ?? new List<double>();
			NglValuesBase = nglValuesBase ?? new List<double>();
			WaterValuesBase = waterValuesBase ?? new List<double>();
			SummaryValuesBase = summaryValuesBase ?? new List<double>();
		}

		/// <summary>
		/// Takes the source lists by reference without the null-to-empty substitution the JSON
		/// constructor applies, so a null series on the source stays null here.
		/// </summary>
		public ProductionValuesDto(IProductionValues values)
		{
			TimeValues = values.TimeValues;
			OilValuesLow = values.OilValuesLow;
			OilValuesBase = values.OilValuesBase;
			OilValuesHigh = values.OilValuesHigh;
			GasValuesLow = values.GasValuesLow;
			GasValuesBase = values.GasValuesBase;
			GasValuesHigh = values.GasValuesHigh;
			CondensateValuesBase = values.CondensateValuesBase;
			NglValuesBase = values.NglValuesBase;
			WaterValuesBase = values.WaterValuesBase;
			SummaryValuesBase = values.SummaryValuesBase;
		}

		public ProductionValues ToNiceObject()
		{
			return new ProductionValues(TimeValues, OilValuesLow, OilValuesBase, OilValuesHigh, GasValuesLow, GasValuesBase, GasValuesHigh, CondensateValuesBase, NglValuesBase, WaterValuesBase, SummaryValuesBase);
		}
	}
}
