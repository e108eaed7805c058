/*
 * Mutable record of production readings over a date range, tied to a referenced content item and a
 * tenant. Its settable properties let a serializer or caller fill it field by field.
 */
using System;

namespace Dorvorio.Shared.Models.API.Content.Production
{
	public class DailyProductionDto
	{
		public String ReferenceDataType { get; set; }
		public String ReferenceContentType { get; set; }
		public String ReferenceContentId { get; set; }
		public String ReferenceContentName { get; set; }
		public DateTime FromDate { get; set; }
		public DateTime ToDate { get; set; }
		public DateTime SourceFromTime { get; set; }
		public DateTime SourceToTime { get; set; }
		public ProductionValue[] ProductionValues { get; set; }

		public string ContentId { get; set; }
		public string ContentType { get; set; }
		public int TenantId { get; set; }

		public string FileName { get; set; }

		/// <summary>
		/// One reading: a named, typed quantity of a product with its unit, held as a
		/// single-precision float.
		/// </summary>
		public class ProductionValue
		{
			public string Name { get; set; }
			public string Type { get; set; }

			public string Product { get; set; }
			public float Value { get; set; }
			public string Unit { get; set; }
		}
	}
}
