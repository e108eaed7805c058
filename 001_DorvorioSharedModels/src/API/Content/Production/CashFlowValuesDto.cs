/*
 * Carries per-period cash flow series between the domain interface ICashFlowValues and JSON. One
 * constructor rebuilds it from JSON. Another copies the nine list references from an
 * ICashFlowValues. ToNiceObject hands the same nine lists to a new CashFlowValues. Each series
 * sits alongside TimeValues, and nothing here checks that their lengths match.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Dorvorio.Shared.Models.ProductionProfiles;

namespace Dorvorio.Shared.Models.API.Content.Production
{
	public class CashFlowValuesDto
	{
		public List<int> TimeValues { get; }
		public List<double> OpexValuesBase { get; }
		public List<double> CapexValuesBase { get; }
		public List<double> AbexValuesBase { get; }
		public List<double> ExpexValuesBase { get; }
		public List<double> TaxPayableValuesBase { get; }
		public List<double> PostTaxCashFlowValuesBase { get; }
		public List<double> RevenueValuesBase { get; }
		public List<double> SummaryValuesBase { get; }

		/// <summary>
		/// Newtonsoft.Json uses this constructor on deserialization, binding each parameter by name
		/// to the property of the same name. A missing series stays null here, unlike in
		/// ProductionValuesDto, which swaps null for an empty list.
		/// </summary>
		[JsonConstructor]
		public CashFlowValuesDto(List<int> timeValues, List<double> opexValuesBase, List<double> capexValuesBase,
			List<double> abexValuesBase, List<double> expexValuesBase, List<double> taxPayableValuesBase,
			List<double> postTaxCashFlowValuesBase, List<double> revenueValuesBase, List<double> summaryValuesBase)
		{
			TimeValues = timeValues;
			OpexValuesBase = opexValuesBase;
			CapexValuesBase = capexValuesBase;
			AbexValuesBase = abexValuesBase;
			ExpexValuesBase = expexValuesBase;
			TaxPayableValuesBase = taxPayableValuesBase;
			PostTaxCashFlowValuesBase = postTaxCashFlowValuesBase;
			RevenueValuesBase = revenueValuesBase;
			SummaryValuesBase = summaryValuesBase;
		}

		/// <summary>
		/// Stores the source's list instances by reference, so later changes to those lists show
		/// through this DTO.
		/// </summary>
		public CashFlowValuesDto(ICashFlowValues values)
		{
			TimeValues = values.TimeValues;
			OpexValuesBase = values.OpexValuesBase;
			CapexValuesBase = values.CapexValuesBase;
			AbexValuesBase = values.AbexValuesBase;
			ExpexValuesBase = values.ExpexValuesBase;
			TaxPayableValuesBase = values.TaxPayableValuesBase;
			PostTaxCashFlowValuesBase = values.PostTaxCashFlowValuesBase;
			RevenueValuesBase = values.RevenueValuesBase;
			SummaryValuesBase = values.SummaryValuesBase;
		}

		/// <summary>
		/// Passes the lists in the same order as the JSON constructor's parameters.
		/// </summary>
		public CashFlowValues ToNiceObject()
		{
			return new CashFlowValues(TimeValues, OpexValuesBase, CapexValuesBase, AbexValuesBase, ExpexValuesBase, TaxPayableValuesBase, PostTaxCashFlowValuesBase, RevenueValuesBase, SummaryValuesBase);
		}
	}
}
