/*
 * Serializable form of a production profile, bundling reference metadata, unit and category
 * settings, and nested DTOs for production, cash flow and emission series. Building it from an
 * IProductionProfile turns each enum and the content id into strings and wraps each series in its
 * own DTO. ToNiceObject reverses this by parsing the strings back and calling ToNiceObject on each
 * nested DTO. Audit info is optional in the DTO and becomes AuditInfo.Empty when absent. ParentSet
 * holds what the domain side calls ProfileSet.
 */
using Dorvorio.Shared.Models.Generic.AuditInfo;
using Dorvorio.Shared.Models.Generic.Currency;
using Dorvorio.Shared.Models.Generic.Time;
using Dorvorio.Shared.Models.ProductionProfiles;
using Newtonsoft.Json;
using System;

namespace Dorvorio.Shared.Models.API.Content.Production
{
	public class ProductionProfileDto
	{
		#region Properties

		public string ReferenceContentType { get; }
		public Guid ReferenceContentId { get; }
		public string ReferenceDataType { get; }
		public string ReferenceContentName { get; }

		public string Source { get; }
		public string OriginalFileName { get; }
		public string SheetName { get; }

		public string Name { get; }
		public Guid ParentSet { get; }

		public string TimeUnit { get; }

		public string Currency { get; }
		public string CurrencyUnit { get; }
		public string ResourceClass { get; }
		public string ProjectCategory { get; }

		public ProductionValuesDto ProductionValues { get; }
		public CashFlowValuesDto CashFlowValues { get; }
		public EmissionValuesDto EmissionValues { get; }

		public AuditInfoDto AuditInfo { get; }

		/// <summary>
		/// This is the only settable property; it is stored as a string and parsed back to a Guid
		/// in ToNiceObject.
		/// </summary>
		public string ContentId { get; set; }

		#endregion Properties

		#region Constructors

		[JsonConstructor]
		public ProductionProfileDto(string referenceContentType, Guid referenceContentId, string referenceDataType, string referenceContentName, string source, string originalFileName, string sheetName, string name, Guid parentSet, string timeUnit, string currency, string currencyUnit, string resourceClass, string projectCategory, ProductionValuesDto productionValues, CashFlowValuesDto cashFlowValues, EmissionValuesDto emissionValues, AuditInfoDto auditInfo, string contentId)
		{
			ReferenceContentType = referenceContentType;
			ReferenceContentId = referenceContentId;
			ReferenceDataType = referenceDataType;
			ReferenceContentName = referenceContentName;
			Source = source;
			OriginalFileName = originalFileName;
			SheetName = sheetName;
			Name = name;
			ParentSet = parentSet;
			TimeUnit = timeUnit;
			Currency = currency;
			CurrencyUnit = currencyUnit;
			ResourceClass = resourceClass;
			ProjectCategory = projectCategory;
			ProductionValues = productionValues;
			CashFlowValues = cashFlowValues;
			EmissionValues = emissionValues;
			AuditInfo = auditInfo;
			ContentId = contentId;
		}

		/// <summary>
		/// Expects ProductionValues, CashFlowValues and EmissionValues on the profile to be set,
		/// since each nested DTO constructor reads members of what it is given.
		/// </summary>
		public ProductionProfileDto(IProductionProfile profile)
		{
			ReferenceContentType = profile.ReferenceContentType;
			ReferenceContentId = profile.ReferenceContentId;
			ReferenceDataType = profile.ReferenceDataType;
			ReferenceContentName = profile.ReferenceContentName;
			Source = profile.Source;
			OriginalFileName = profile.OriginalFileName;
			SheetName = profile.SheetName;
			Name = profile.Name;
			ParentSet = profile.ProfileSet;
			// Enum values are stored by name via ToString, and ToNiceObject later reads them back
			// with Enum.TryParse.
			TimeUnit = profile.TimeUnit.ToString();
			Currency = profile.Currency.ToString();
			CurrencyUnit = profile.CurrencyUnit.ToString();
			ResourceClass = profile.ResourceClass.ToString();
			ProjectCategory = profile.ProjectCategory.ToString();
			ProductionValues = new ProductionValuesDto(profile.ProductionValues);
			CashFlowValues = new CashFlowValuesDto(profile.CashFlowValues);
			EmissionValues = new EmissionValuesDto(profile.EmissionValues);
			// A null audit info leaves AuditInfo null here rather than substituting an empty one.
			if (profile.AuditInfo != null)
            {
				AuditInfo = new AuditInfoDto(profile.AuditInfo);
			}
			ContentId = profile.ContentId.ToString();
		}

		public ProductionProfile ToNiceObject()
		{
			// The TryParse results are ignored. A null or unrecognised name leaves the out
			// variable at its enum default, the value 0, so a bad string silently becomes that
			// default instead of failing.
			Enum.TryParse(TimeUnit, out TimeUnit timeUnit);
			Enum.TryParse(ResourceClass, out ResourceClass resourceClass);
			Enum.TryParse(ProjectCategory, out ProjectCategory projectCategory);
			Enum.TryParse(CurrencyUnit, out CurrencyUnit currencyUnit);
			Enum.TryParse(Currency, out CurrencyCode currency);
			var productionProfiles = ProductionValues.ToNiceObject();
			var cashFlowProfile = CashFlowValues.ToNiceObject();
			var emissionProfile = EmissionValues.ToNiceObject();
			var auditInfo = Dorvorio.Shared.Models.Generic.AuditInfo.AuditInfo.Empty;
			if (AuditInfo != null)
            {
				auditInfo = AuditInfo.ToNiceObject();
			}
			// Guid.Parse throws if ContentId is null or not a valid Guid string, so ContentId must
			// hold one before this conversion.
			return new ProductionProfile(ReferenceContentType, ReferenceContentId, ReferenceDataType, ReferenceContentName, Source, OriginalFileName, SheetName, Name, ParentSet, productionProfiles, cashFlowProfile, emissionProfile, timeUnit, currency, currencyUnit, resourceClass, projectCategory, auditInfo, Guid.Parse(ContentId));
		}

        #endregion Constructors
    }
}
