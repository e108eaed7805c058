/*
 * Maps a scenario's portfolio view settings to the DTOs sent over the wire, and back. ToDto walks
 * the settings, nested hierarchy items included, and writes enums as names and assets as content
 * identifiers. Deserialize rebuilds the Scenario through FromDto, which resolves each asset id
 * with ContentManager.Instance.FindMapObject, so the result depends on which map objects that call
 * can find at the time. Unknown names and ids that do not parse are dropped or defaulted; they
 * never fail the conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.Hierarchy;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.API.Content.Production;

namespace Dorvorio.Core.Portfolio
{
    /// <summary>
    /// Converts a scenario's view settings to and from their wire form (ScenarioDto). Enums travel
    /// by name; assets by their content identifiers and are looked up among the loaded map objects
    /// when read back (assets not loaded are left out).
    /// </summary>
    public static class ScenarioConversion
    {
        public static PortfolioViewSettingsDto ToDto(PortfolioViewSettings s)
        {
            // A null settings object maps to null, and FromDto mirrors this.
            if (s == null) return null;
            // Null assets are skipped. Each hierarchy key goes as its enum name, with its item
            // array converted recursively. Ownership and hierarchy stay null when absent. The
            // double discount rate is narrowed to float for the wire.
            return new PortfolioViewSettingsDto(
                s.Assets.Where(a => a != null).Select(a => Identifier(a.NameRef, a.ContentType, a.DataType.ToString(), a.ContentId)).ToArray(),
                s.Hierarchy == null ? null : new HierarchySettingsDto(s.Hierarchy.Hierarchy.ToDictionary(kv => kv.Key.ToString(), kv => ToDto(kv.Value))),
                s.Ownership == null ? null : new OwnershipSettingsDto(
                    s.Ownership.PrioritizedSets?.Select(o => new OwnershipSetSettingsDto(o.SetId, o.IsActive)).ToArray(),
                    s.Ownership.SelectedCompanies) { SelectedSource = s.Ownership.SelectedSource },
                s.Tab.ToString(), s.StackingType.ToString(), s.StackGroups.ToString(), s.HcUnit.ToString(),
                s.LegendSelection, s.CustomYearFrom, s.CustomYearTo, (float)s.NpvDiscountRate, s.NpvAllYears);
        }

        public static Scenario Deserialize(this ScenarioDto dto)
        {
            // The audit info stays null when the DTO has none; the settings go through FromDto.
            return new Scenario(dto.Name, dto.Description, dto.ContentId, dto.AuditInfo?.ToNiceObject(), FromDto(dto.Settings));
        }

        private static PortfolioViewSettings FromDto(PortfolioViewSettingsDto s)
        {
            if (s == null) return null;
            // Ids that fail to parse, or that match no map object, are dropped, so the asset list
            // can come back shorter; the order of the rest is kept.
            var assets = (s.Assets ?? new ContentIdentifierDto[0])
                .Select(a => Guid.TryParse(a.ContentId, out var id) ? ContentManager.Instance.FindMapObject(id) : null)
                .Where(m => m != null).ToArray();
            HierarchySettings hierarchy = null;
            if (s.Hierarchy?.Hierarchy != null)
            {
                var dict = new Dictionary<HierarchyType, HierarchyItemSettings[]>();
                foreach (var kv in s.Hierarchy.Hierarchy)
                {
                    // Keys that name no HierarchyType are skipped; if two keys parse to the same
                    // type, the later one wins.
                    if (Enum.TryParse(kv.Key, out HierarchyType type)) dict[type] = FromDto(kv.Value);
                }
                hierarchy = new HierarchySettings(dict);
            }
            OwnershipSettings ownership = null;
            if (s.OwnershipSettings != null)
            {
                ownership = new OwnershipSettings(
                    s.OwnershipSettings.PrioritizedSets?.Select(o => new OwnershipSetSettings(o.SetId, o.IsActive)).ToArray(),
                    s.OwnershipSettings.SelectedCompanies) { SelectedSource = s.OwnershipSettings.SelectedSource };
            }
            // Going through decimal keeps the float's seven significant digits, so 0.1f becomes
            // 0.1 instead of 0.100000001490116. A missing rate becomes 0.
            return new PortfolioViewSettings(assets, hierarchy, ownership,
                Parse<TabType>(s.Tab), Parse<DataStackingType>(s.StackingType), Parse<StackGroups>(s.StackGroups),
                Parse<HcUnit>(s.HcUnit), s.LegendSelection, s.CustomYearFrom, s.CustomYearTo,
                (double)(decimal)(s.NpvDiscountRate ?? 0), s.NpvAllYears);
        }

        private static HierarchyItemSettingsDto[] ToDto(HierarchyItemSettings[] items)
        {
            // Recurses into ChildrenSettings; a null array returns null, which ends the recursion
            // at the leaves.
            return items?.Select(i => new HierarchyItemSettingsDto(i.IsActive, i.IsExpanded, i.RiskingPercentage, i.IsAsset,
                i.IsProfileSet, i.IsProfile,
                i.AssetId == null ? null : Identifier(i.AssetId.NameRef, i.AssetId.ContentType, i.AssetId.DataType.ToString(), i.AssetId.ContentId),
                i.ProfileOrSetId, ToDto(i.ChildrenSettings))).ToArray();
        }

        private static HierarchyItemSettings[] FromDto(HierarchyItemSettingsDto[] items)
        {
            // An item whose asset id is absent or does not parse gets a null AssetId instead of
            // failing the whole tree; the children are rebuilt recursively.
            return items?.Select(i => new HierarchyItemSettings
            {
                IsActive = i.IsActive,
                IsExpanded = i.IsExpanded,
                RiskingPercentage = i.RiskingPercentage,
                IsAsset = i.IsAsset,
                IsProfileSet = i.IsProfileSet,
                IsProfile = i.IsProfile,
                AssetId = i.AssetId == null || !Guid.TryParse(i.AssetId.ContentId, out var id) ? null
                    : new MapObjectIdentifier(i.AssetId.Name, id, i.AssetId.ContentType, i.AssetId.DataType.GetDataType()),
                ProfileOrSetId = i.ProfileOrSetId,
                ChildrenSettings = FromDto(i.ChildrenSettings)
            }).ToArray();
        }

        private static ContentIdentifierDto Identifier(string name, string contentType, string dataType, Guid contentId)
        {
            // The same name is passed as both of the first two arguments, and the id goes as its
            // hyphenated string.
            return new ContentIdentifierDto(name, name, contentType, dataType, contentId.ToString());
        }

        /// <summary>The enum value of the name, or the enum's first value for a missing or unknown name.</summary>
        private static T Parse<T>(string value) where T : struct
        {
            // Enum.TryParse is case-sensitive here and also accepts numeric text, so "3" yields
            // the value 3 even when no member has that value.
            return Enum.TryParse(value, out T result) ? result : default;
        }
    }
}
