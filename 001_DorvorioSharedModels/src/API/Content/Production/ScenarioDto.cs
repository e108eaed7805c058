/*
 * Serializable scenario with its portfolio view settings, laid out as a tree of plain DTOs.
 * ScenarioDto holds a PortfolioViewSettingsDto, which holds the selected assets, a
 * HierarchySettingsDto and an OwnershipSettingsDto. Hierarchy items nest recursively through
 * ChildrenSettings. The settings types expose public fields rather than properties.
 */
using Dorvorio.Shared.Models.Generic.AuditInfo;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Dorvorio.Shared.Models.API.Content.Production
{
	public partial class ScenarioDto
	{
		#region Properties

		public string Name { get; }
		public string Description { get; }
		public Guid ContentId { get; }
		public AuditInfoDto AuditInfo { get; }
		public PortfolioViewSettingsDto Settings { get; }

		#endregion Properties

		#region Constructors

		[JsonConstructor]
		public ScenarioDto(string name, string description, Guid contentId, AuditInfoDto auditInfo, PortfolioViewSettingsDto settings)
		{
			Name = name;
			Description = description;
			ContentId = contentId;
			AuditInfo = auditInfo;
			Settings = settings;
		}

		#endregion Constructors
	}

	/// <summary>
	/// View options for a portfolio. The year range and discount rate are nullable, so an unset
	/// value can be told apart from 0.
	/// </summary>
	public class PortfolioViewSettingsDto
	{
		public ContentIdentifierDto[] Assets;

		public HierarchySettingsDto Hierarchy;

		public OwnershipSettingsDto OwnershipSettings;

		public string Tab;

		public string StackingType;

		public string StackGroups;

		public string HcUnit;

		public string[] LegendSelection;

		public int? CustomYearFrom;
		public int? CustomYearTo;
		public float? NpvDiscountRate;
		public bool NpvAllYears;

		[JsonConstructor]
		public PortfolioViewSettingsDto(ContentIdentifierDto[] assets, HierarchySettingsDto hierarchy,
			OwnershipSettingsDto ownershipSettings, string tab,
			string stackingType, string stackGroups, string hcUnit,
			string[] legendSelection, int? customYearFrom, int? customYearTo, float? npvDiscountRate, bool npvAllYears)
		{
			Assets = assets;
			Hierarchy = hierarchy;
			OwnershipSettings = ownershipSettings;
			Tab = tab;
			StackingType = stackingType;
			StackGroups = stackGroups;
			HcUnit = hcUnit;
			LegendSelection = legendSelection;
			CustomYearFrom = customYearFrom;
			CustomYearTo = customYearTo;
			NpvDiscountRate = npvDiscountRate;
			NpvAllYears = npvAllYears;
		}
	}

	public class HierarchySettingsDto
	{
		/// <summary>
		/// Maps a string key to the top-level hierarchy items under it; each item carries its own
		/// children.
		/// </summary>
		public Dictionary<string, HierarchyItemSettingsDto[]> Hierarchy;

		[JsonConstructor]
		public HierarchySettingsDto(Dictionary<string, HierarchyItemSettingsDto[]> hierarchy)
		{
			Hierarchy = hierarchy;
		}
	}

	/// <summary>
	/// One node of the hierarchy tree. IsAsset, IsProfileSet and IsProfile are independent
	/// booleans, and nothing here enforces that exactly one is set or decides which of AssetId and
	/// ProfileOrSetId is filled.
	/// </summary>
	public class HierarchyItemSettingsDto
	{
		public bool IsActive;
		public bool IsExpanded;
		public float? RiskingPercentage;
		public bool IsAsset;
		public bool IsProfileSet;
		public bool IsProfile;

		public ContentIdentifierDto AssetId;
		public Guid ProfileOrSetId;

		/// <summary>
		/// Child nodes, which may be null or empty for a leaf, so recursive walks must handle both.
		/// </summary>
		public HierarchyItemSettingsDto[] ChildrenSettings;

		[JsonConstructor]
		public HierarchyItemSettingsDto(bool isActive, bool isExpanded, float? riskingPercentage, bool isAsset, bool isProfileSet,
			bool isProfile, ContentIdentifierDto assetId, Guid profileOrSetId, HierarchyItemSettingsDto[] childrenSettings)
		{
			IsActive = isActive;
			IsExpanded = isExpanded;
			RiskingPercentage = riskingPercentage;
			IsAsset = isAsset;
			IsProfileSet = isProfileSet;
			IsProfile = isProfile;
			AssetId = assetId;
			ProfileOrSetId = profileOrSetId;
			ChildrenSettings = childrenSettings;
		}
	}

	/// <summary>
	/// Has no JsonConstructor attribute, and its constructor does not set SelectedSource, which
	/// stays null unless assigned after construction.
	/// </summary>
	public class OwnershipSettingsDto
	{
		public string SelectedSource;
		public OwnershipSetSettingsDto[] PrioritizedSets;
		public string[] SelectedCompanies;

		public OwnershipSettingsDto(OwnershipSetSettingsDto[] prioritizedSets, string[] selectedCompanies)
		{
			PrioritizedSets = prioritizedSets;
			SelectedCompanies = selectedCompanies;
		}
	}

	public class OwnershipSetSettingsDto
	{
		public Guid SetId;
		public bool IsActive;

		public OwnershipSetSettingsDto(Guid setId, bool isActive)
		{
			SetId = setId;
			IsActive = isActive;
		}
	}
}
