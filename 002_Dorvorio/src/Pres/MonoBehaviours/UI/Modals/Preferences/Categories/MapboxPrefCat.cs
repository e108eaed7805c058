/*
 * Binds the map preferences panel to the stored user preferences and sends each control change to
 * the map manager or the main canvas. Init does its setup once: it seeds control values from
 * ApplicationSettings.UserPreferences before attaching listeners, so seeding does not trigger the
 * handlers, and it subscribes to map setup collection changes. SetTheme calls Init first, so the
 * panel is wired even if theming reaches it before Init is called directly. RefreshMapStyleInput
 * rebuilds the 2D map style dropdown on init, on every theme change and whenever the setup
 * collection changes.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Models.ApplicationSettings.UserPreferences;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Preferences.Categories
{
    public class MapboxPrefCat : MonoBehaviour
    {
        #region SerializeField

        [Header("Map ruler frame")] 
        [SerializeField] private Toggle _displayRulerFrameToggle;
        [SerializeField] private LabeledElement _rulerFrameFormattingDropdown;
        
        [Header("Mapbox settings")]
        [SerializeField] private TMP_Dropdown _2dMapStylesDropdown;
        [SerializeField] private Button _customStyleInputBtn;
        [SerializeField] private Toggle _loadingIconToggle;
        [SerializeField] private Toggle _retinaToggle;
        [SerializeField] private Toggle _compressionToggle;
        [SerializeField] private Toggle _mipmapToggle;
        [SerializeField] private Toggle _buildingsToggle;
        [SerializeField] private Button _clearMapboxCacheBtn;
        
        [Header("Stylables")]
        [SerializeField] private TMP_Text[] _subHeaders;
        [SerializeField] private TextMeshProUGUI[] _textElements;

        #endregion

        /// <summary>
        /// Backing list for the map style dropdown: option i shows _mapSetupCache[i].MapName, and
        /// the dropdown listener reads the ContentId at the same index.
        /// </summary>
        private readonly List<MapSetup> _mapSetupCache = new List<MapSetup>();

        private bool _initialized;

        public void Init()
        {
            if (_initialized) return;
            _initialized = true;
            var prefs = ApplicationSettings.UserPreferences;
            var mainCanvas = Core.Managers.AppManagers.UiManager.Instance.Canvases.MainCanvas;
            ApplicationSettings.OnMapSetupCollectionChanged += RefreshMapStyleInput;
            
            RefreshMapStyleInput();

            _displayRulerFrameToggle.isOn = prefs.DisplayMapRulerFrame;
            _displayRulerFrameToggle.onValueChanged.AddListener(mainCanvas.SetRulerFrameVisible);
            
            // The option order must line up with the integer values of CoordinateFormatting,
            // because the value is cast to int here and cast back to the enum in the listener.
            _rulerFrameFormattingDropdown.DropdownTmp.SetOptions(new [] {"DD", "DDM", "DMS"});
            _rulerFrameFormattingDropdown.DropdownTmp.value = (int)prefs.MapRulerFrameFormatting;

            _rulerFrameFormattingDropdown.DropdownTmp.onValueChanged.AddListener(index => 
                mainCanvas.SetRulerFrameCoordinateFormatting((CoordinateFormatting) index));

            _clearMapboxCacheBtn.onClick.AddListener(AppManagers.MapManager.ClearMapboxCache);

            // Forced on rather than read from preferences, and set before the listener is
            // attached, so ToggleLoadingSprite is not called here.
            _loadingIconToggle.isOn = true;
            _retinaToggle.isOn = prefs.Retina;
            _compressionToggle.isOn = prefs.Compression;
            _mipmapToggle.isOn = prefs.MipMap;

            // Listeners are only added here; Init runs its body once, so each handler is added once.
            _buildingsToggle.onValueChanged.AddListener(a =>
            {
                AppManagers.MapManager.Instance.ToggleBuildingLayer(_buildingsToggle.isOn);
            });

            foreach (var toggle in new[] {_retinaToggle, _compressionToggle, _mipmapToggle})
            {
                toggle.onValueChanged.AddListener(_ => UpdateQualitySettings());
            }

            _loadingIconToggle.onValueChanged.AddListener(ToggleLoadingIcon);
        }

        public void SetTheme(IUiStyle style)
        {
            // Init only sets up listeners on its first call; later theme changes skip it.
            Init();
            
            _displayRulerFrameToggle.GetComponent<ToggleButtonSpriteSwap>().SetTheme(style);
            _rulerFrameFormattingDropdown.SetTheme(style);
            
            _2dMapStylesDropdown.StyleDropdown(style);
            _customStyleInputBtn.StyleSelectable(style);
            _clearMapboxCacheBtn.StyleSelectable(style);

            _textElements.StyleText(TextType.Menu);
            _subHeaders.StyleText(TextType.Header3);
            
            RefreshMapStyleInput();
        }

        private void RefreshMapStyleInput()
        {
            var savedPreferences = ApplicationSettings.UserPreferences;

            _mapSetupCache.Clear();
            // Index 0 is always the active theme's own map setup, followed by the saved setups in
            // collection order.
            _mapSetupCache.Add(ApplicationSettings.Theme.MapStyle.ThemeMapSetup);
            _mapSetupCache.AddRange(ApplicationSettings.MapSetups);
            var dropdownOptions = _mapSetupCache.Select(m => m.MapName).ToArray();

            foreach (var inputField in new[] {_2dMapStylesDropdown})
            {
                // Listeners are removed before the options and value change, so repopulating does
                // not fire Activate2dMapSetup. The single listener is added back at the end, which
                // also keeps repeated refreshes from stacking handlers.
                inputField.onValueChanged.RemoveAllListeners();
                inputField.SetOptions(dropdownOptions);
            }

            var savedSetup = _mapSetupCache.FirstOrDefault(m => m.ContentId.Equals(savedPreferences.MapSetup2d));
            // Falls back to the theme setup at index 0 when no entry has the saved ContentId.
            // Example: a cache of [theme, A, B] with B saved gives index 2.
            var savedIndex = savedSetup != null ? _mapSetupCache.IndexOf(savedSetup) : 0;

            _2dMapStylesDropdown.value = savedIndex;
            _2dMapStylesDropdown.onValueChanged.AddListener(
                index => AppManagers.MapManager.Instance.Activate2dMapSetup(_mapSetupCache[index].ContentId));
        }

        /// <summary>
        /// Sends all three quality toggles together, so a change to any one of them reapplies the
        /// full set.
        /// </summary>
        private void UpdateQualitySettings()
        {
            Core.Managers.AppManagers.MapManager.Instance.SetQualitySettings(_retinaToggle.isOn, _compressionToggle.isOn,
                _mipmapToggle.isOn);
        }

        private void ToggleLoadingIcon(bool on)
        {
            Core.Managers.AppManagers.MapManager.Instance.ToggleLoadingSprite(on);
        }
    }
}
