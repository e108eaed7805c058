using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Models.Colors;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.API.Content.SearchFilter;
using Dorvorio.Shared.Models.Internal.Colors;
using Dorvorio.Startup;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Dorvorio.Core.Managers.AppManagers
{
    /// <summary>
    /// The colours of attribute values. Library colours (ColorRGB, grouped in sections by their
    /// Type) are mapped to attribute values by colour mappings; several mappings can serve one
    /// section, each switched on or off in the user's settings. Attribute names are tied to
    /// sections by the cloud's attribute colour mapping (e.g. "Activity Status" to "Status").
    /// </summary>
    public class ColorManager : Singleton<ColorManager>
    {
        private const string AttributeColorMappingContentType = "AttributeColorMapping";
        private const string CompaniesSection = "Companies";
        private const string HydrocarbonSection = "Hydrocarbon type";
        private const string WelltopsSection = "Welltops";

        /// <summary>The colour of values with no colour.</summary>
        public static RGB FallbackGrayColor => new RGB(128, 128, 128);

        /// <summary>Which part of the colour editor is open.</summary>
        public ColorDataModalState ColorDataModalState { get; set; } = ColorDataModalState.AttributeMapping;

        public List<ColorMapping> PresetColorMappings { get; } = new List<ColorMapping>();
        public List<ColorRGB> PresetRGBColor { get; } = new List<ColorRGB>();

        /// <summary>The "Default" mapping of each section.</summary>
        public Dictionary<string, Guid> DefaultGuid { get; } = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<Guid, bool> DefaultGuidActiveState { get; } = new Dictionary<Guid, bool>();

        /// <summary>Per section, which mappings are switched on.</summary>
        public List<ColorMappingLocalSettings> ColorMappingLocalSetting { get; } = new List<ColorMappingLocalSettings>();

        /// <summary>Library colours changed in the editor and not saved yet.</summary>
        public Dictionary<Guid, Color> ModifiedUnsavedPresetRGBColor { get; } = new Dictionary<Guid, Color>();

        public event Action UnsavedModifiedPresetRGBColorChanged;
        public Action<ColorRGB> OnColorRgbDeleted;
        public Action<ColorRGB> OnColorRgbUpdated;
        public Action<string> OnMappingLayerUpdated;

        /// <summary>Section names that have colour mappings.</summary>
        public List<string> ColorSections => PresetColorMappings
            .Select(m => m.DataAttributeName)
            .Where(n => !string.IsNullOrEmpty(n))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        /// <summary>Section names of the library colours.</summary>
        public List<string> ColorRgbSections => PresetRGBColor
            .Select(c => c.Type)
            .Where(n => !string.IsNullOrEmpty(n))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        private readonly Dictionary<string, string> _attributeColorMappings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The start's two colour answers (the library with its mappings, the attribute-to-section mapping) in so far.</summary>
        private int _colorAnswers;
        private Action _onColorDataLoaded;

        #region Attribute to section

        /// <summary>
        /// Fetches which colour section each attribute uses, and the user's mapping choices; starts
        /// loading the colour library and the saved colour mappings.
        /// </summary>
        public void GetAttributeColorMapping()
        {
            // The colour library and the saved mappings load with it, at the start.
            var colorData = Singleton<Dorvorio.Core.Managers.ContentManagers.ColorDataModalServices>.Instance;
            colorData.GotColorDataFromCosmos += ColorAnswerArrived;
            LoadUserSettings();
            var filter = new SearchFilterDto(new[] { new QueryParameterDto("and", "ContentType", "=", AttributeColorMappingContentType) });
            SessionManager.Instance.WebClient.Search(filter, (req, res) =>
            {
                try
                {
                    if (res == null || !res.IsSuccess)
                    {
                        Debug.LogError("ColorManager: failed getting attribute colour mappings. " + res?.DataAsText);
                        return;
                    }

                    var result = JObject.Parse(res.DataAsText)["result"];
                    var mappings = result?.ToObject<AttributeColorMapping[]>() ?? Array.Empty<AttributeColorMapping>();
                    foreach (var mapping in mappings.Where(m => m?.Mappings != null))
                    foreach (var pair in mapping.Mappings)
                        _attributeColorMappings[pair.Key] = pair.Value;
                }
                catch (Exception e)
                {
                    Debug.LogError("ColorManager: could not read attribute colour mappings. " + e.Message);
                }
                finally
                {
                    ColorAnswerArrived();
                }
            });
        }

        /// <summary>
        /// Runs the action once the start's colour answers are in (the sections and which attribute
        /// uses which), at once if they are; what a layer can be coloured by is worked out then.
        /// </summary>
        public void CallOnColorDataLoaded(Action action)
        {
            if (_colorAnswers >= 2)
            {
                action?.Invoke();
                return;
            }

            _onColorDataLoaded += action;
        }

        private void ColorAnswerArrived()
        {
            if (++_colorAnswers < 2) return;
            var callbacks = _onColorDataLoaded;
            _onColorDataLoaded = null;
            callbacks?.Invoke();
        }

        /// <summary>Attribute name to colour section name.</summary>
        public Dictionary<string, string> GetAttributeColorMappings()
        {
            return new Dictionary<string, string>(_attributeColorMappings, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The colour section an attribute uses; an attribute with no mapping is its own section.
        /// </summary>
        public string ColorAttributeName(string attributeName)
        {
            if (attributeName == null)
                return null;
            return _attributeColorMappings.TryGetValue(attributeName, out var section) ? section : attributeName;
        }

        public bool TryGetColorSection(string sectionName)
        {
            return !string.IsNullOrEmpty(sectionName) && ColorSections.Contains(sectionName, StringComparer.OrdinalIgnoreCase);
        }

        #endregion

        #region Colours

        /// <summary>
        /// The colour of each value (lower case) of a section: the switched-on mappings in the
        /// user's order, the later one winning, as the colour editor's drawer shows them.
        /// </summary>
        public Dictionary<string, RGB> CombinedColor(string sectionName)
        {
            var colors = new Dictionary<string, RGB>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(sectionName))
                return colors;

            foreach (var mapping in ActiveMappings(sectionName))
            {
                foreach (var mapped in mapping.MappedValues)
                {
                    var key = mapped.Key.ToLower();
                    var rgb = mapped.Value.Color ?? FindRgb(mapped.Value.ContentId);
                    if (rgb.HasValue)
                        colors[key] = rgb.Value;
                }
            }

            return colors;
        }

        private IEnumerable<ColorMapping> ActiveMappings(string sectionName)
        {
            var mappings = PresetColorMappings
                .Where(m => string.Equals(m.DataAttributeName, sectionName, StringComparison.OrdinalIgnoreCase) && m.MappedValues != null)
                .ToList();
            // The "Default" mapping (made from the library with a new id at each start, so the
            // user's order may not hold it) comes first, under the others, as in the colour
            // editor's drawer.
            var setting = GetSectionLocalSetting(sectionName);
            if (setting?.ColorSectionLocalUserSetting == null || setting.ColorSectionLocalUserSetting.Count == 0)
                return mappings.OrderBy(m => m.Name != "Default");

            var order = setting.ColorSectionLocalUserSetting.Keys.ToList();
            return mappings
                .Where(m => !setting.ColorSectionLocalUserSetting.TryGetValue(m.ContentId, out var on) || on)
                .OrderBy(m => m.Name == "Default" ? -1 : order.Contains(m.ContentId) ? order.IndexOf(m.ContentId) : int.MaxValue);
        }

        private RGB? FindRgb(Guid contentId)
        {
            var color = PresetRGBColor.FirstOrDefault(c => c.ContentId.Equals(contentId));
            return color?.Color;
        }

        /// <summary>The colour of a value of a section, or the fallback grey.</summary>
        public RGB GetColor(string sectionName, string value)
        {
            if (value == null)
                return FallbackGrayColor;
            return CombinedColor(sectionName).TryGetValue(value.ToLower(), out var rgb) ? rgb : FallbackGrayColor;
        }

        public RGB[] GetSectionColors(string sectionName) => CombinedColor(sectionName).Values.ToArray();

        public Dictionary<string, RGB> GetSectionColorsDictionary(string sectionName) => CombinedColor(sectionName);

        /// <summary>
        /// A company's colour from the companies section; a company with none gets a colour made
        /// from its name, the same on every run.
        /// </summary>
        public RGB GetLicenceeColor(string company)
        {
            if (string.IsNullOrEmpty(company))
                return FallbackGrayColor;
            var colors = CombinedColor(CompaniesSection);
            if (colors.TryGetValue(company.ToLower(), out var rgb))
                return rgb;

            unchecked
            {
                var hash = 17;
                foreach (var c in company.ToLowerInvariant())
                    hash = hash * 31 + c;
                return new RGB(64 + (hash & 0x7F), 64 + ((hash >> 7) & 0x7F), 64 + ((hash >> 14) & 0x7F));
            }
        }

        public Color GetCompanyColor(string company) => ToUnityColor(GetLicenceeColor(company));

        public RGB GetHcTypeColor(string hcType) => GetColor(HydrocarbonSection, hcType);

        public RGB GetWelltopColor(string welltopName) => GetColor(WelltopsSection, welltopName);

        /// <summary>
        /// The library colour with the id; an unknown id gives an unnamed entry in the fallback grey.
        /// </summary>
        public ColorRGB GetSectionElementRGBFromId(Guid contentId) =>
            PresetRGBColor.FirstOrDefault(c => c.ContentId.Equals(contentId)) ?? new ColorRGB(contentId, null, null, FallbackGrayColor);

        public RGB GetSectionElementColorFromId(Guid contentId) => FindRgb(contentId) ?? FallbackGrayColor;

        /// <summary>Names of the library colours of a section.</summary>
        public string[] GetSectionElementNames(string sectionName)
        {
            return SectionColors(sectionName).Select(c => c.Name).ToArray();
        }

        /// <summary>Names and ids of the library colours of a section, in the same order.</summary>
        public void GetSectionDefaultContent(string sectionName, out string[] sectionElementNames, out Guid[] sectionContentIds)
        {
            var colors = SectionColors(sectionName).ToArray();
            sectionElementNames = colors.Select(c => c.Name).ToArray();
            sectionContentIds = colors.Select(c => c.ContentId).ToArray();
        }

        private IEnumerable<ColorRGB> SectionColors(string sectionName)
        {
            return PresetRGBColor
                .Where(c => string.Equals(c.Type, sectionName, StringComparison.OrdinalIgnoreCase))
                .GroupBy(c => c.ContentId)
                .Select(g => g.First());
        }

        private static Color ToUnityColor(RGB rgb) => new Color(rgb.R / 255f, rgb.G / 255f, rgb.B / 255f, 1f);

        #endregion

        #region Mappings and settings

        /// <summary>
        /// Adds the custom mappings from the cloud that are not in the presets yet; new ones are
        /// switched on unless the user switched them off.
        /// </summary>
        public void AddToPresetColorMapping()
        {
            foreach (var mapping in Singleton<Dorvorio.Core.Managers.ContentManagers.ColorDataModalServices>.Instance.CustomColorMappings)
            {
                if (PresetColorMappings.Any(m => m.ContentId.Equals(mapping.ContentId)))
                    continue;
                PresetColorMappings.Add(mapping);
                var setting = GetSectionLocalSetting(mapping.DataAttributeName);
                if (setting == null || !setting.ColorSectionLocalUserSetting.ContainsKey(mapping.ContentId))
                    AddUpdateColorMappingSetting(mapping.DataAttributeName, mapping.ContentId, true);
            }
        }

        public ColorMappingLocalSettings GetSectionLocalSetting(string sectionName)
        {
            return ColorMappingLocalSetting.FirstOrDefault(s => string.Equals(s.SectionName, sectionName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Whether a mapping of a section is switched on (true when never set).</summary>
        public bool GetColorMappingActiveState(string sectionName, Guid mappingId)
        {
            var setting = GetSectionLocalSetting(sectionName);
            if (setting?.ColorSectionLocalUserSetting != null && setting.ColorSectionLocalUserSetting.TryGetValue(mappingId, out var on))
                return on;
            return !DefaultGuidActiveState.TryGetValue(mappingId, out var defaultOn) || defaultOn;
        }

        /// <summary>Switches a mapping of a section on or off, in this session.</summary>
        public void AddUpdateColorMappingSetting(string sectionName, Guid mappingId, bool isActive = true)
        {
            var setting = GetSectionLocalSetting(sectionName);
            if (setting == null)
            {
                setting = new ColorMappingLocalSettings(sectionName, new Dictionary<Guid, bool>());
                ColorMappingLocalSetting.Add(setting);
            }

            setting.ColorSectionLocalUserSetting ??= new Dictionary<Guid, bool>();
            setting.ColorSectionLocalUserSetting[mappingId] = isActive;
            if (DefaultGuidActiveState.ContainsKey(mappingId))
                DefaultGuidActiveState[mappingId] = isActive;
        }

        /// <summary>Keeps a section's mapping choices in the user's preferences (saved to the cloud with them).</summary>
        public void AddUpdateColorMappingUserSetting(string sectionName)
        {
            var setting = GetSectionLocalSetting(sectionName);
            var stored = ApplicationSettings.UserPreferences?.ColorMappingCloudUserSettings;
            if (stored == null || string.IsNullOrEmpty(sectionName))
                return;

            var cloudSetting = setting == null
                ? new ColorMappingCloudUserSetting(sectionName, new List<Guid>(), new List<bool>())
                : new ColorMappingCloudUserSetting(setting.SectionName,
                    setting.ColorSectionLocalUserSetting.Keys.ToList(),
                    setting.ColorSectionLocalUserSetting.Values.ToList());
            stored.RemoveAll(s => string.Equals(s.SectionName, sectionName, StringComparison.OrdinalIgnoreCase));
            stored.Add(cloudSetting);
        }

        /// <summary>The mapping choices kept in the user's preferences (ColorMappingCloudUserSettings).</summary>
        private void LoadUserSettings()
        {
            foreach (var cloud in ApplicationSettings.UserPreferences?.ColorMappingCloudUserSettings?.ToArray() ?? Array.Empty<ColorMappingCloudUserSetting>())
            {
                if (cloud?.ColorMapId == null || string.IsNullOrEmpty(cloud.SectionName)) continue;
                for (var i = 0; i < cloud.ColorMapId.Count; i++)
                    AddUpdateColorMappingSetting(cloud.SectionName, cloud.ColorMapId[i], i < cloud.ColorMapPreference.Count && cloud.ColorMapPreference[i]);
            }
        }

        public void AddUnsavedModifiedPresetRGBColor(Guid contentId, Color color)
        {
            ModifiedUnsavedPresetRGBColor[contentId] = color;
            UnsavedModifiedPresetRGBColorChanged?.Invoke();
        }

        public void RemoveUnsavedModifiedPresetRGBColor(Guid contentId)
        {
            if (ModifiedUnsavedPresetRGBColor.Remove(contentId))
                UnsavedModifiedPresetRGBColorChanged?.Invoke();
        }

        #endregion
    }
}
