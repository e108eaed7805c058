/*
 * Shows one of seven type icons for a PlotItemType and colors its images from either the theme or
 * an override color. SetIcon hides all seven icons and then activates the matching one. Mineral
 * and Lithotype share the mineral icon, and an unmapped type leaves every icon hidden and returns
 * false. After SetOverrideColor, later SetTheme calls use the override instead of the style's icon
 * color.
 */
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView
{
    public class PeriodicTypeIcon : MonoBehaviour
    {
        [SerializeField] GameObject _elementIcon = null!;
        [SerializeField] GameObject _moleculeIcon = null!;
        [SerializeField] GameObject _mineralIcon = null!;
        [SerializeField] GameObject _elementRatioIcon = null!;
        [SerializeField] GameObject _gammaIcon = null!;
        [SerializeField] GameObject _organicIcon = null!;
        [SerializeField] GameObject _rgbIcon = null!;
        
        /// <summary>
        /// These images are what SetTheme colors; they are separate from the seven icon objects
        /// that SetIcon toggles.
        /// </summary>
        [SerializeField] Image[] _typeIcons = null!;

        /// <summary>
        /// Nothing in this class resets this flag once SetOverrideColor has set it.
        /// </summary>
        private bool _overrideColor;
        private Color _color;

        public Image[] AllGraphic => _typeIcons;

        /// <returns>success</returns>
        public bool SetIcon(PlotItemType itemType)
        {
            GameObject? GetTypeIcon()
            {
                return itemType switch
                {
                    PlotItemType.TraceElement => _elementIcon,
                    PlotItemType.MajorElement => _moleculeIcon,
                    PlotItemType.RatioElement => _elementRatioIcon,
                    PlotItemType.Mineral => _mineralIcon,
                    PlotItemType.Lithotype => _mineralIcon,
                    PlotItemType.Gamma => _gammaIcon,
                    PlotItemType.Organic => _organicIcon,
                    PlotItemType.Rgb => _rgbIcon,
                    _ => null
                };
            }

            foreach (var icon in new[] {_elementIcon, _moleculeIcon, _mineralIcon, _elementRatioIcon, _gammaIcon, _organicIcon, _rgbIcon})
            {
                // Unity's implicit bool check skips icon slots that are unassigned or destroyed.
                if (icon) icon.SetActive(false);
            }

            var typeIcon = GetTypeIcon();
            typeIcon?.SetActive(true);

            return typeIcon != null;
        }

        public void SetTheme(IUiStyle style)
        {
            foreach (var typeIcon in _typeIcons) {
                typeIcon.color = _overrideColor ? _color : style.IconColor;
            }
        }

        public void SetOverrideColor(Color color) {
            _overrideColor = true;
            _color = color;
            // Restyles immediately with the application's current theme so the override shows
            // without waiting for the next theme change.
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }
    }
}
