/*
 * Holds the inspector-wired controls of a stratigraphy filter panel and applies a UI style to
 * them. The controls are labels, dropdowns for lithostratigraphy, chronostratigraphy and sequence
 * stratigraphy, a visualization dropdown, a reset button, an object list, a loading bar and a
 * label-size radio group. Init hands the label-size buttons to the radio group. SetTheme restyles
 * the controls from one IUiStyle and can be called again whenever the style changes.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.MapObjectList;
using Dorvorio.Pres.Utils;
using Michsky.UI.ModernUIPack;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.Theme;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels
{
    public class BelnezaPanelContent : MonoBehaviour
    {
        #region INSPECTOR 

        /// <summary>
        /// Serialized privately. SetTheme only restyles it and sets its scrollbar visibility.
        /// </summary>
        [SerializeField] private ScrollRect scrollRectScrollView;

        [Space] public TMP_Text displayLabel;

        public TMP_Text LithostratigraphyLabel;

        public TMP_Dropdown DropdownGroup;
        public TMP_Dropdown DropdownFormation;

        [Space] public TMP_Text Chronostratigraphy;

        public TMP_Dropdown DropdownChronoSystem;
        public TMP_Dropdown DropdownChronoSeries;
        public TMP_Dropdown DropdownChronoStages;

        [Space] public TMP_Text Sequencestratigraphy;

        public TMP_Dropdown Dropdown2ndOrder;
        public TMP_Dropdown Dropdown3rdOrder;
        public TMP_Dropdown Dropdown4thOrder;

        [Space] public TMP_Dropdown DropdownVisualization;

        [Space] public Button ResetFilterButton;

        [Space] public MapObjectList MapObjectList;

        [Space] public UIManagerProgressBarLoop LoadingBar;
        public GameObject disableInteractions;
        public TMP_Text notLoaded;

        public Image backgroundInfo;

        [Space] public TMP_Text displayFilterRange;
        
        /// <summary>
        /// Receives _labelSizeButtons in Init and is restyled in SetTheme alongside the other
        /// controls.
        /// </summary>
        public RadioButtonGroup _labelSizeRadioGroup;
        [SerializeField] private Button[] _labelSizeButtons;
        
        #endregion

        /// <summary>
        /// Registers the label-size buttons with the radio group.
        /// </summary>
        public void Init()
        {
            _labelSizeRadioGroup.Init(_labelSizeButtons);
        }

        public void SetTheme(IUiStyle style)
        {
            // All nine dropdowns, across the three stratigraphy groups and the visualization
            // choice, get the same Regular dropdown style.
            DropdownGroup.StyleDropdown(style, DropdownStyle.Regular);
            DropdownFormation.StyleDropdown(style, DropdownStyle.Regular);
            
            DropdownChronoSystem.StyleDropdown(style, DropdownStyle.Regular);
            DropdownChronoSeries.StyleDropdown(style, DropdownStyle.Regular);
            DropdownChronoStages.StyleDropdown(style, DropdownStyle.Regular);

            Dropdown2ndOrder.StyleDropdown(style, DropdownStyle.Regular);
            Dropdown3rdOrder.StyleDropdown(style, DropdownStyle.Regular);
            Dropdown4thOrder.StyleDropdown(style, DropdownStyle.Regular);

            DropdownVisualization.StyleDropdown(style, DropdownStyle.Regular);

            // The reset button reuses the Regular dropdown style, so it matches the dropdowns
            // beside it.
            ResetFilterButton.StyleSelectable(style, DropdownStyle.Regular);

            // Section headings and the filter-range text use the Menu text type, while the
            // not-loaded message uses Regular.
            displayLabel.StyleText(TextType.Menu);
            LithostratigraphyLabel.StyleText(TextType.Menu);
            Chronostratigraphy.StyleText(TextType.Menu);
            Sequencestratigraphy.StyleText(TextType.Menu);

            MapObjectList.SetTheme(style);
            LoadingBar.StyleProgressBarMainColor(style);
            notLoaded.StyleText(TextType.Regular);
            // The info background takes the style's dark UI colour directly rather than going
            // through a styling helper.
            backgroundInfo.color = style.UiDark;

            displayFilterRange.StyleText(TextType.Menu);
            
            _labelSizeRadioGroup.SetTheme(style);
            
            // The visibility settings come after the styling call, so both bars end as AutoHide
            // whatever that call leaves in place.
            scrollRectScrollView.StyleScrollRect(style, false);
            scrollRectScrollView.horizontalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;
            scrollRectScrollView.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;
        }
    }
}
