/*
 * Holds the references for a slide's meta settings panel, with grouped controls for each setting
 * category. Init hides the speed slider when the slide's navigation meta uses the Wellbore view
 * type. SetTheme colors the stylable images and three of the categories.
 */
using Dorvorio.Pres.Presentations;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars
{
    public class SlideMetaSettings : MonoBehaviour
    {
        [SerializeField]
        private RectTransform _speedSliderContainer;
        [SerializeField]
        private Slider _speedSlider;
        
        [SerializeField]
        private MetaCategory _navigation;
        [SerializeField]
        private MetaCategory _filterSetups;
        [SerializeField]
        private MetaCategory _layerSettings;
        [SerializeField]
        private MetaCategory _windowsLayout;
        
        
        [Header("Stylables")]
        [SerializeField]
        private Image[] _graphics;

        /// <summary>
        /// Widgets of one setting category, assigned in the inspector.
        /// </summary>
        [System.Serializable]
        public struct MetaCategory
        {
            public RectTransform Container;
            public Image Icon;
            public TMP_Text Name;
            public Button SelectSettingButton;
            public TMP_Text SelectedSettingText;
            public Button RemoveSettingsButton;
        }
        
        public void InitBase() {
            
        }

        public void Init(Presentation presentation, Slide slide) {
            // Without navigation meta the view type is not read and the speed slider stays
            // visible.
            bool wellboreMode = slide.HasNavigationMeta && slide.NavigationProperties.ViewType == Navigation.ViewType.Wellbore;
            _speedSliderContainer.gameObject.SetActive(!wellboreMode);
        }

        public void SetTheme(IUiStyle style) {
            foreach (Image graphic in _graphics) 
                graphic.color = style.IconColor;

            // Only the windows layout, filter setup and layer setting categories are styled; each
            // struct copy still refers to the same components, so styling through the copy changes
            // the scene objects.
            foreach (MetaCategory category in new[]{_windowsLayout, _filterSetups, _layerSettings}) {
                category.Icon.color = style.IconColor;
                category.Name.StyleTextKeepSize();
                category.SelectSettingButton.StyleLink(category.SelectedSettingText, style);
                category.RemoveSettingsButton.StyleSelectable(style, DropdownStyle.Regular);
            }
        }
    }
}
