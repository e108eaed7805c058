using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Dorvorio.Core.Filters;
using Dorvorio.Models.API.Filter;
using Dorvorio.Shared.Models.API.Content.SearchFilter;
using Dorvorio.Shared.Models.Internal;
using Dorvorio.Shared.Models.Internal.DataManagement;
using UnityEngine;

namespace Dorvorio.Pres.Content
{
	public static class LegacyFilterFactory
	{
		/// <summary>
		/// Turns a fixed key string into a stable id, so a filter keeps the same Guid on every run
		/// and every machine that uses the same text encoding. MD5 always yields 16 bytes, which is
		/// the length the Guid(byte[]) constructor requires. Changing a key string, or the encoding
		/// used here, changes the id of every filter built from it.
		/// </summary>
		private static System.Guid GetId(string s)
		{
			using MD5 md5 = MD5.Create();
			// Encoding.Default decides the bytes being hashed, so the id is tied to whatever that
			// encoding produces for the key.
			var asciiBytes = Encoding.Default.GetBytes(s);
			var hashBytes = md5.ComputeHash(asciiBytes);
			return new System.Guid(hashBytes);
		}

		/// <summary>
		/// General information about NOD filter group
		/// </summary>
		public static FilterGroup NodFilterGroup()
		{
			// Filters refer to this group by repeating the same Guid literal. If this value
			// changes, every "// NOD" literal below has to change with it, or those filters land
			// in no group.
			return new FilterGroup(System.Guid.Parse("c263870d-699f-494d-b8fb-c02b8650439b"), "NOD");
		}

		/// <summary>
		/// Return RWI filter group.
		/// </summary>
		public static FilterGroup RwiFilterGroup()
		{
			// The cuttings filters below use this Guid, so they are placed in the RWI group.
			return new FilterGroup(System.Guid.Parse("92c43882-ff27-463e-abf2-9896b1d82f99"), "RWI");
		}

		/// <summary>
		/// Advanced filter group.
		/// </summary>
		public static FilterGroup AdvancedGroup()
		{
			// The filters shown here never use this group id.
			return new FilterGroup(System.Guid.Parse("74871e85-4853-4cf2-a43d-c24ef905d789"), "Advanced");
		}

		/// <summary>
		/// JALLATOR filter group.
		/// </summary>
		public static FilterGroup JallatorGroup()
		{
			// Must stay equal to the "// JALLATOR" literals in the licence, field and discovery
			// filters.
			return new FilterGroup(System.Guid.Parse("57d691a7-3783-40cd-97e3-ad60ad96cd78"), "JALLATOR");
		}

		/// <summary>
		/// Diskos filter group.
		/// </summary>
		public static FilterGroup DiskosGroup()
		{
			// Must stay equal to the "// Diskos" literals in the composite log and por/perm
			// filters.
			return new FilterGroup(System.Guid.Parse("9a816dd6-4d87-46eb-a250-3fe9ae3148b3"), "Diskos");
		}

		/// <summary>
		/// BELNEZA filter group.
		/// </summary>
		public static FilterGroup BELNEZAGroup()
		{
			// Must stay equal to the "// BELNEZA" literal in WellboreBelnezaFilter.
			return new FilterGroup(System.Guid.Parse("265f3932-8067-4b6e-bec8-b323f850f816"), "BELNEZA");
		}
		
		/// <summary>
		/// Group for custom filters. None of the filters built here use it.
		/// </summary>
		public static FilterGroup CustomFilterGroup()
		{
			return new FilterGroup(System.Guid.Parse("b9d2d244-1386-446b-9280-b86e73980f24"), "Custom");
		}
		
		/// <summary>
		/// Its Guid is repeated as the "// general" literal in HasDocumentsFilter and
		/// WellsWithZoneAttributesFilter.
		/// </summary>
		public static FilterGroup GeneralFilterGroup()
		{
			return new FilterGroup(System.Guid.Parse("51e14c63-dc14-444e-9bb2-e715c9213714"), "General");
		}

		/// <summary>
		/// Filter that by default shows if any of the given documents are present in the given content type.
		/// Only works when filtering one data type, i.e. NpdWellbore.
		/// 
		/// Tooling will filter other data type with special attributes, i.e. no settings is given to the filter.
		/// </summary>
		public static LegacyFilter HasDocumentsFilter(string contentType, DataType dataType)
		{
			var query = new QueryParameterDto[]
			{
				new QueryParameterDto("and", SearchFilterConstants.QueryField.CONTENT_TYPE, "=", ContentTypeConstants.DocRef),
				new QueryParameterDto("and", SearchFilterConstants.QueryField.REFERENCE_CONTENT_TYPE, "=", contentType),
			};
			// The id key contains only the lower-cased data type, so each data type gets exactly
			// one "has documents" id.
			var filter = new LegacyFilter(
				GetId(dataType.ToString().ToLower() + "_has_documents"),
				"Has Documents",
				dataType,
				System.Guid.Parse("51e14c63-dc14-444e-9bb2-e715c9213714"), // general
				query, FilterType.Boolean
			);

			filter.AddSetting(FilterSettingKeys.TRUE_LABEL, "has");
			filter.AddSetting(FilterSettingKeys.FALSE_LABEL, "has not");

			return filter;
		}

		/// <summary>
		/// Filter by wellbores with production profile documents from Norwegian Offshore Directorate . 
		/// </summary>
		public static LegacyFilter HasNodProductionProfilesFilter(string contentType, DataType dataType)
		{
			// The source is compared as an exact string, so any change in spelling or spacing
			// finds no match.
			var query = new QueryParameterDto[]
			{
				new QueryParameterDto("and", SearchFilterConstants.QueryField.CONTENT_TYPE, "=", ContentTypeConstants.ProductionProfile),
				new QueryParameterDto("and", SearchFilterConstants.QueryField.SOURCE, "=", "Norwegian Offshore Directorate"),
				new QueryParameterDto("and", SearchFilterConstants.QueryField.REFERENCE_CONTENT_TYPE, "=", contentType)
			};
			// The key includes the data type, so each data type gets its own production profile
			// id.
			var filter = new LegacyFilter(
				GetId(dataType.ToString().ToLower() + "_has_production_profile"),
				"Has production profiles",
				dataType,
				System.Guid.Parse("c263870d-699f-494d-b8fb-c02b8650439b"), // NOD
				query,
				FilterType.Boolean
			);

			filter.AddSetting(FilterSettingKeys.TRUE_LABEL, "has");
			filter.AddSetting(FilterSettingKeys.FALSE_LABEL, "has not");

			return filter;
		}

		/// <summary>
		/// Filter that by default shows if any of the given documents are present in the given content type.
		/// Only works when filtering one data type, i.e. NpdWellbore.
		///
		/// Tooling will filter other data type with special attributes, i.e. no settings is given to the filter.
		/// </summary>
		public static LegacyFilter HasDocumentsWithExtensionAndTagFilter(string contentType, DataType dataType, string extension, string tag)
		{
			var query = new QueryParameterDto[]
			{
				new QueryParameterDto("and", SearchFilterConstants.QueryField.CONTENT_TYPE, "=", ContentTypeConstants.DocRef),
				new QueryParameterDto("and", SearchFilterConstants.QueryField.REFERENCE_CONTENT_TYPE, "=", contentType),
				new QueryParameterDto("and", SearchFilterConstants.QueryField.EXTENSION, "=", extension),
				new QueryParameterDto("and", SearchFilterConstants.QueryField.TAG, "=", tag),
			};
			// The id key includes the extension and tag, so it differs from the key used in
			// HasDocumentsFilter and from filters with another extension or tag.
			// Guid.Empty places this filter in no group.
			var filter = new LegacyFilter(
				GetId(dataType.ToString().ToLower() + "_has_documents_" + extension + "_" + tag),
				"Has Documents",
				dataType,
				System.Guid.Empty,
				query,
				FilterType.Boolean
			);

			filter.AddSetting(FilterSettingKeys.TRUE_LABEL, "has");
			filter.AddSetting(FilterSettingKeys.FALSE_LABEL, "has not");

			return filter;
		}
		
		/// <summary>
		/// Filter is applied. NPD Wellbores will only be found with a match in prospect. 
		/// Spatial query for wellbores within a single prospect sent in as value.
		/// </summary>
		public static LegacyFilter IsWithinProspectFilter()
		{
			// The "$VALUE$" token is left in place of the prospect geometry. The spatial condition
			// has no fixed area until a value is supplied for it.
			QueryParameterDto[] query = {
				new ("and", SearchFilterConstants.QueryField.CONTENT_TYPE, "=", NpdWellboreDto.CONTENT_TYPE),
				new SpatialWithinQueryParameterDto("and", "$VALUE$"),
			};
			// The side query lists prospects, which are the choices offered for this filter. The
			// main query then filters wellbores against the chosen prospect.
			QueryParameterDto[] querySide = {
				new ("and", SearchFilterConstants.QueryField.CONTENT_TYPE, "=", ProspectDto.CONTENT_TYPE),
			};

			var filter = new LegacyFilter(
				GetId("isWithinProspect"),
				"Is within Prospect",
				DataType.Spatial,
				System.Guid.Parse("c263870d-699f-494d-b8fb-c02b8650439b"), // NOD
				querySide,
				query,
				FilterType.Spatial
			);

			// These settings use literal keys rather than FilterSettingKeys. The FilterKey has to
			// match a property path in the prospect items that querySide returns.
			filter.AddSetting("FilterKey", "properties.Name");
			// Choosing this label stands for no single prospect.
			filter.AddSetting("ResetKeyword", "All Prospects");
			
			return filter;
		}

		/// <summary>
		/// Composite log filter.
		/// </summary>
		public static LegacyFilter WellboreCompositeLogFilter()
		{
			// The content type here is the literal "DocumentReference", not
			// ContentTypeConstants.DocRef. The two queries only agree if those strings are equal.
			var query = new QueryParameterDto[]
			{
				new QueryParameterDto("and", SearchFilterConstants.QueryField.CONTENT_TYPE, "=", "DocumentReference"),
				new QueryParameterDto("and", SearchFilterConstants.QueryField.REFERENCE_CONTENT_TYPE, "=", NpdWellboreDto.CONTENT_TYPE),
				new QueryParameterDto("and", SearchFilterConstants.QueryField.TAG, "=", "CompositeLog"),
			};
			var filter = new LegacyFilter(
				GetId("CompositeLogs"),
				"Composite log",
				DataType.Spatial,
				System.Guid.Parse("9a816dd6-4d87-46eb-a250-3fe9ae3148b3"), // Diskos
				query, FilterType.Boolean
			);

			filter.AddSetting(FilterSettingKeys.TRUE_LABEL, "has");
			filter.AddSetting(FilterSettingKeys.FALSE_LABEL, "has not");

			return filter;
		}
		
		public static LegacyFilter WellsWithZoneAttributesFilter()
		{
			// This is the only condition, so the match does not depend on any reference content
			// type.
			var query = new QueryParameterDto[]
			{
				new QueryParameterDto("and", SearchFilterConstants.QueryField.CONTENT_TYPE, "=", ContentTypeConstants.ZoneAttributes),
			};
			var filter = new LegacyFilter(
				GetId("ZoneAttributes"),
				"Has Zone attributes",
				DataType.Spatial,
				System.Guid.Parse("51e14c63-dc14-444e-9bb2-e715c9213714"), // general
				query,
				FilterType.Boolean
			);
			filter.AddSetting(FilterSettingKeys.TRUE_LABEL, "has");
			filter.AddSetting(FilterSettingKeys.FALSE_LABEL, "has not");
			return filter;
		}
		
		/// <summary>
		/// Cuttings report filter.
		/// </summary>
		public static LegacyFilter WellboreCuttingsReportFilter()
		{
			// The flag is read from FilterValues on FilterData records. "$VALUE$" carries the
			// chosen boolean, not a fixed true.
			QueryParameterDto[] query = {
				new QueryParameterDto("and", SearchFilterConstants.QueryField.CONTENT_TYPE, "=", "FilterData"),
				new QueryParameterDto("and", SearchFilterConstants.QueryField.REFERENCE_CONTENT_TYPE, "=", NpdWellboreDto.CONTENT_TYPE),
				new QueryParameterDto("and", "FilterValues.HasXrfAnalysisReport", "=", "$VALUE$"),
			};
			
			var filter = new LegacyFilter(
				GetId("cuttings_analysis"),
				"Report",
				DataType.Spatial,
				System.Guid.Parse("92c43882-ff27-463e-abf2-9896b1d82f99"),
				query, FilterType.Boolean
			);
			
			filter.AddSetting(FilterSettingKeys.TRUE_LABEL, "has");
			filter.AddSetting(FilterSettingKeys.FALSE_LABEL, "has not");

			return filter;
		}

		/// <summary>
		/// Cuttings XRF
		/// </summary>
		public static LegacyFilter WellboreCuttingsXrfFilter()
		{
			// Same FilterData shape as the report filter. Only the FilterValues flag name differs.
			QueryParameterDto[] query = {
				new QueryParameterDto("and", SearchFilterConstants.QueryField.CONTENT_TYPE, "=", "FilterData"),
				new QueryParameterDto("and", SearchFilterConstants.QueryField.REFERENCE_CONTENT_TYPE, "=", NpdWellboreDto.CONTENT_TYPE),
				new QueryParameterDto("and", "FilterValues.HasXrfLog", "=", "$VALUE$"),
			};
			
			var filter = new LegacyFilter(
				GetId("cuttings_xrf"),
				"XRF",
				DataType.Spatial,
				System.Guid.Parse("92c43882-ff27-463e-abf2-9896b1d82f99"),
				query, FilterType.Boolean
			);
			
			filter.AddSetting(FilterSettingKeys.TRUE_LABEL, "has");
			filter.AddSetting(FilterSettingKeys.FALSE_LABEL, "has not");

			return filter;
		}
		
		/// <summary>
		/// Cuttings Speccam
		/// </summary>
		public static LegacyFilter WellboreCuttingsSpeccamFilter()
		{
			QueryParameterDto[] query = {
				new QueryParameterDto("and", SearchFilterConstants.QueryField.CONTENT_TYPE, "=", "FilterData"),
				new QueryParameterDto("and", SearchFilterConstants.QueryField.REFERENCE_CONTENT_TYPE, "=", NpdWellboreDto.CONTENT_TYPE),
				new QueryParameterDto("and", "FilterValues.HasSpeccam", "=", "$VALUE$"),
			};
			
			var filter = new LegacyFilter(
				GetId("cuttings_speccam"),
				"Speccam",
				DataType.Spatial,
				System.Guid.Parse("92c43882-ff27-463e-abf2-9896b1d82f99"),
				query, FilterType.Boolean
			);
			
			filter.AddSetting(FilterSettingKeys.TRUE_LABEL, "has");
			filter.AddSetting(FilterSettingKeys.FALSE_LABEL, "has not");

			return filter;
		}
		
		/// <summary>
		/// Cuttings Qemscan
		/// </summary>
		public static LegacyFilter WellboreCuttingsQemscanFilter()
		{
			QueryParameterDto[] query = {
				new QueryParameterDto("and", SearchFilterConstants.QueryField.CONTENT_TYPE, "=", "FilterData"),
				new QueryParameterDto("and", SearchFilterConstants.QueryField.REFERENCE_CONTENT_TYPE, "=", NpdWellboreDto.CONTENT_TYPE),
				new QueryParameterDto("and", "FilterValues.HasQemscan", "=", "$VALUE$"),
			};
			
			var filter = new LegacyFilter(
				GetId("cuttings_qemscan"),
				"Qemscan",
				DataType.Spatial,
				System.Guid.Parse("92c43882-ff27-463e-abf2-9896b1d82f99"),
				query, FilterType.Boolean
			);
			
			filter.AddSetting(FilterSettingKeys.TRUE_LABEL, "has");
			filter.AddSetting(FilterSettingKeys.FALSE_LABEL, "has not");

			return filter;
		}
		
		/// <summary>
		/// Cuttings XRD
		/// </summary>
		public static LegacyFilter WellboreCuttingsXrdFilter()
		{
			QueryParameterDto[] query = {
				new QueryParameterDto("and", SearchFilterConstants.QueryField.CONTENT_TYPE, "=", "FilterData"),
				new QueryParameterDto("and", SearchFilterConstants.QueryField.REFERENCE_CONTENT_TYPE, "=", NpdWellboreDto.CONTENT_TYPE),
				new QueryParameterDto("and", "FilterValues.HasXrd", "=", "$VALUE$"),
			};
			
			var filter = new LegacyFilter(
				GetId("cuttings_xrd"),
				"XRD",
				DataType.Spatial,
				System.Guid.Parse("92c43882-ff27-463e-abf2-9896b1d82f99"),
				query, FilterType.Boolean
			);
			
			filter.AddSetting(FilterSettingKeys.TRUE_LABEL, "has");
			filter.AddSetting(FilterSettingKeys.FALSE_LABEL, "has not");

			return filter;
		}
		
		/// <summary>
		/// Cuttings TOC
		/// </summary>
		public static LegacyFilter WellboreCuttingsTocFilter()
		{
			QueryParameterDto[] query = {
				new QueryParameterDto("and", SearchFilterConstants.QueryField.CONTENT_TYPE, "=", "FilterData"),
				new QueryParameterDto("and", SearchFilterConstants.QueryField.REFERENCE_CONTENT_TYPE, "=", NpdWellboreDto.CONTENT_TYPE),
				new QueryParameterDto("and", "FilterValues.HasToc", "=", "$VALUE$"),
			};
			
			var filter = new LegacyFilter(
				GetId("cuttings_toc"),
				"TOC",
				DataType.Spatial,
				System.Guid.Parse("92c43882-ff27-463e-abf2-9896b1d82f99"),
				query, FilterType.Boolean
			);
			
			filter.AddSetting(FilterSettingKeys.TRUE_LABEL, "has");
			filter.AddSetting(FilterSettingKeys.FALSE_LABEL, "has not");

			return filter;
		}
		
		/// <summary>
		/// Cuttings Image
		/// </summary>
		public static LegacyFilter WellboreCuttingsImageFilter()
		{
			// Unlike the other cuttings filters, this one matches document references by
			// extension. Only files stored with the exact ".png" extension count.
			QueryParameterDto[] query = {
				new QueryParameterDto("and", SearchFilterConstants.QueryField.CONTENT_TYPE, "=", ContentTypeConstants.DocRef),
				new QueryParameterDto("and", SearchFilterConstants.QueryField.REFERENCE_CONTENT_TYPE, "=", NpdWellboreDto.CONTENT_TYPE),
				new QueryParameterDto("and", SearchFilterConstants.QueryField.EXTENSION, "=", ".png"),
			};
			
			var filter = new LegacyFilter(
				GetId("cuttings_image"),
				"Image",
				DataType.Spatial,
				System.Guid.Parse("92c43882-ff27-463e-abf2-9896b1d82f99"),
				query, FilterType.Boolean
			);
			
			filter.AddSetting(FilterSettingKeys.TRUE_LABEL, "has");
			filter.AddSetting(FilterSettingKeys.FALSE_LABEL, "has not");

			return filter;
		}
		
		/// <summary>
		/// Cuttings element values (Sc, Al,...)
		/// </summary>
		public static LegacyFilter WellboreCuttingsElementValueFilter(string elementCode)
		{
			// The range is expressed as two conditions nested under one "and" on the same field,
			// one with "<" and one with ">". Both use "$VALUE$", so the bound each one gets is
			// supplied later.
			var query = new QueryParameterDto[]
			{
				new QueryParameterDto("and", SearchFilterConstants.QueryField.CONTENT_TYPE, "=", "FilterData"),
				new QueryParameterDto("and", SearchFilterConstants.QueryField.REFERENCE_CONTENT_TYPE, "=", NpdWellboreDto.CONTENT_TYPE),
				new QueryParameterDto(
					"and",
					new QueryParameterDto[]
					{
						new QueryParameterDto("and",
							"FilterValues." + elementCode, "<", "$VALUE$"),
						new QueryParameterDto("and",
							"FilterValues." + elementCode, ">", "$VALUE$")
					}
				),
			};

			// The side query omits the element condition, so it covers all FilterData of
			// wellbores, for example to find the span of values.
			var querySide = new QueryParameterDto[]
			{
				new QueryParameterDto("and", SearchFilterConstants.QueryField.CONTENT_TYPE, "=", "FilterData"),
				new QueryParameterDto("and", SearchFilterConstants.QueryField.REFERENCE_CONTENT_TYPE, "=", NpdWellboreDto.CONTENT_TYPE),
			};

			// The element code is part of the id key. "Sc" and "Al", for instance, give different
			// ids, and the same code always gives the same id.
			var name = "cuttingsElement" + elementCode;
			var filter = new LegacyFilter(
				GetId(name),
				"Cuttings Element (" + elementCode + ")",
				DataType.Spatial,
				System.Guid.Parse("92c43882-ff27-463e-abf2-9896b1d82f99"),
				querySide, query,
				FilterType.Range
			);

			// Must name the same field path as the range conditions above.
			filter.AddSetting("FilterKey", "FilterValues." + elementCode);

			return filter;
		}
		
		/// <summary>
		/// Filter wellbores that have porosity/permeability wellbore data.
		/// </summary>
		public static LegacyFilter WellborePorPermFilter()
		{
			// The match is on the record type WellboreDataDto.PorosityPermeability within wellbore
			// data, not on a tag.
			var query = new QueryParameterDto[]
			{
				new QueryParameterDto("and", SearchFilterConstants.QueryField.CONTENT_TYPE, "=", WellboreDataDto.CONTENT_TYPE),
				new QueryParameterDto("and", SearchFilterConstants.QueryField.REFERENCE_CONTENT_TYPE, "=", NpdWellboreDto.CONTENT_TYPE),
				new QueryParameterDto("and", SearchFilterConstants.QueryField.TYPE, "=", WellboreDataDto.PorosityPermeability),
			};
			var filter = new LegacyFilter(
				GetId("PorosityPermeability"),
				"Diskos: Por Perm",
				DataType.Spatial,
				System.Guid.Parse("9a816dd6-4d87-46eb-a250-3fe9ae3148b3"), // Diskos
				query, FilterType.Boolean
			);

			filter.AddSetting(FilterSettingKeys.TRUE_LABEL, "has");
			filter.AddSetting(FilterSettingKeys.FALSE_LABEL, "has not");

			return filter;
		}
		
		public static LegacyFilter WellboreBelnezaFilter()
		{
			var query = new QueryParameterDto[]
			{
				new QueryParameterDto("and", SearchFilterConstants.QueryField.CONTENT_TYPE, "=", WellboreDataDto.CONTENT_TYPE),
				new QueryParameterDto("and", SearchFilterConstants.QueryField.REFERENCE_CONTENT_TYPE, "=", NpdWellboreDto.CONTENT_TYPE),
				new QueryParameterDto("and", SearchFilterConstants.QueryField.SOURCE, "=", "BELNEZA"),
			};
			// Keyed only by "belneza". The label shown to users does not affect the id.
			var filter = new LegacyFilter(
				GetId("belneza"),
				"Facies Map Browser",
				DataType.Spatial,
				System.Guid.Parse("265f3932-8067-4b6e-bec8-b323f850f816"), // BELNEZA
				query, FilterType.Boolean
			);

			filter.AddSetting(FilterSettingKeys.TRUE_LABEL, "has");
			filter.AddSetting(FilterSettingKeys.FALSE_LABEL, "has not");

			return filter;
		}
		
		/// <summary>
		/// Filter that by default shows if any of the given documents are present in the given content type.
		/// Only works when filtering one data type, i.e. NpdWellbore.
		/// 
		/// Tooling will filter other data type with special attributes, i.e. no settings is given to the filter.
		/// </summary>
		public static LegacyFilter HasRelinquishmentReportFilter()
		{
			// The data type is fixed here rather than passed in, so the id key is always
			// "licence_has_relinquishment_report".
			DataType dataType = DataType.Licence;
			
			var query = new QueryParameterDto[]
			{
				new QueryParameterDto("and", SearchFilterConstants.QueryField.CONTENT_TYPE, "=", ContentTypeConstants.DocRef),
				new QueryParameterDto("and", SearchFilterConstants.QueryField.REFERENCE_CONTENT_TYPE, "=", NpdLicenceDto.CONTENT_TYPE),
				new QueryParameterDto("and", SearchFilterConstants.QueryField.TAG, "=", "LICENCE STATUS REPORT"),
			};
			// This constructor overload also takes the list of content types the filter applies
			// to, here only NPD licences.
			var filter = new LegacyFilter(
				GetId(dataType.ToString().ToLower() + "_has_relinquishment_report"),
				"Has Relinquishment Report",
				dataType,
				new List<string>() { NpdLicenceDto.CONTENT_TYPE },
				System.Guid.Parse("c263870d-699f-494d-b8fb-c02b8650439b"), // NOD
				query,
				FilterType.Boolean
			);
			filter.AddSetting(FilterSettingKeys.TRUE_LABEL, "has");
			filter.AddSetting(FilterSettingKeys.FALSE_LABEL, "has not");

			return filter;
		}


		/// <summary>
		/// Filter licences that are from JALLATOR: BD-BOOK (States & Conditions).
		/// </summary>
		public static LegacyFilter HasJallatorBdBookData()
		{
			DataType dataType = DataType.Licence;

			var query = new QueryParameterDto[]
			{
				new QueryParameterDto("and", SearchFilterConstants.QueryField.CONTENT_TYPE, "=", LicenceDataDto.CONTENT_TYPE),
				new QueryParameterDto("and", SearchFilterConstants.QueryField.SOURCE, "=", JallatorDataDto.SOURCE),
				new QueryParameterDto("and", SearchFilterConstants.QueryField.REFERENCE_CONTENT_TYPE, "=", NpdLicenceDto.CONTENT_TYPE),
			};
			var filter = new LegacyFilter(
				GetId(dataType.ToString().ToLower() + "_has_jallator_data"),
				"Has JALLATOR BD Book data",
				dataType,
				System.Guid.Parse("57d691a7-3783-40cd-97e3-ad60ad96cd78"), // JALLATOR
				query,
				FilterType.Boolean
			);
			filter.AddSetting(FilterSettingKeys.TRUE_LABEL, "has");
			filter.AddSetting(FilterSettingKeys.FALSE_LABEL, "has not");

			return filter;
		}


		/// <summary>
		/// Filter fields that have production profiles from JALLATOR.
		/// </summary>
		public static LegacyFilter FieldHasJallatorProdProfileData()
		{
			DataType dataType = DataType.Field;

			// There is no reference content type condition, so any JALLATOR production profile
			// matches, and the data type alone tells fields apart from discoveries.
			var query = new QueryParameterDto[]
			{
				new QueryParameterDto("and", SearchFilterConstants.QueryField.CONTENT_TYPE, "=", ContentTypeConstants.ProductionProfile),
				new QueryParameterDto("and", SearchFilterConstants.QueryField.SOURCE, "=", JallatorDataDto.SOURCE),
			};
			var filter = new LegacyFilter(
				GetId(dataType.ToString().ToLower() + "_has_jallator_data"),
				"Has production profiles",
				dataType,
				System.Guid.Parse("57d691a7-3783-40cd-97e3-ad60ad96cd78"), // JALLATOR
				query,
				FilterType.Boolean
			);
			filter.AddSetting(FilterSettingKeys.TRUE_LABEL, "has");
			filter.AddSetting(FilterSettingKeys.FALSE_LABEL, "has not");

			return filter;
		}


		/// <summary>
		/// Filter discoveries that have production profiles from JALLATOR.
		/// </summary>
		public static LegacyFilter DiscoveryHasJallatorProdProfileData()
		{
			DataType dataType = DataType.Discovery;

			var query = new QueryParameterDto[]
			{
				new QueryParameterDto("and", SearchFilterConstants.QueryField.CONTENT_TYPE, "=", ContentTypeConstants.ProductionProfile),
				new QueryParameterDto("and", SearchFilterConstants.QueryField.SOURCE, "=", JallatorDataDto.SOURCE),
			};
			var filter = new LegacyFilter(
				GetId(dataType.ToString().ToLower() + "_has_jallator_data"),
				"Has production profiles",
				dataType,
				System.Guid.Parse("57d691a7-3783-40cd-97e3-ad60ad96cd78"), // JALLATOR
				query,
				FilterType.Boolean
			);
			filter.AddSetting(FilterSettingKeys.TRUE_LABEL, "has");
			filter.AddSetting(FilterSettingKeys.FALSE_LABEL, "has not");

			return filter;
		}
	}
}
