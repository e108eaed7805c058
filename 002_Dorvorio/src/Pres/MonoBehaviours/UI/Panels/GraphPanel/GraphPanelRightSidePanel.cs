/*
 * Holds the right-hand controls of the graph panel: the collapsible column, the top and base
 * reservoir threshold fields, the prospect dropdown, grid buttons, zone case dropdown and
 * uncertainty/mode toggles. The threshold handlers parse the field text, force the value to be
 * zero or negative, write it back and push both thresholds to every chart in the list they are
 * given. SetProspectOptions rebuilds the prospect dropdown with a leading "Custom" entry. SetTheme
 * styles all of these controls.
 */
using DG.Tweening;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Toggle = UnityEngine.UI.Toggle;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.GraphPanel
{
    public class GraphPanelRightSidePanel : MonoBehaviour
    {
        public ScrollRect RightPanelScrollRect;
        
        public Button RightSidePanelButton;
        public Image RightPanelBorder;
        
        public ScrollRect UnitsScrollRect;
        public ScrollRect PropertiesScrollRect;
        public WellZoneToggleGroup ToggleGroup;
        public WellZoneToggleGroup ToggleGroup2;
        public TMP_Dropdown prospectsDropdown;
        public TMP_InputField TopReservoirInputField;
        public TMP_InputField BaseReservoirInputField;
        /// <summary>
        /// NaN means no threshold is set; these values, not the raw field text, are what
        /// UpdateThresholdLines sends to the charts.
        /// </summary>
        private float _topReservoir = float.NaN;
        private float _baseReservoir = float.NaN;
        public RadioButtonGroup GridRadioButton;
        public Button[] GridButtons;
        
        public TMP_Dropdown ZoneCaseDropdown;
        
        public Toggle ShowUncertaintyToggle;
        public Toggle ShowModeToggle;
        
        /// <summary>
        /// Same collapse and expand steps as the left side panel: 134 wide when shown, 20 when
        /// collapsed, with graphs resized after the panel tween completes.
        /// </summary>
        public void AdjustSidePanel(Button sidePanelButton, bool show, BaseGraphPanel graphPanel)
        {
            var panel = sidePanelButton.transform.parent;
            var group = panel.parent;
            panel.GetChild(1).gameObject.SetActive(show);

            foreach (Transform child in group)
            {
                if (child != panel)
                {
                    child.gameObject.SetActive(show);
                }
            }
            
            sidePanelButton.transform.GetChild(0).localScale = new Vector3(show ? 1 : -1, 1, 1);

            var layoutElement = group.GetComponent<LayoutElement>();
            var maxWidth = show ? 134 : 20;
            
            panel.RectTr().DOSizeDelta(Vector2.right * maxWidth, 0.2f).OnComplete(() =>
            {
                graphPanel.AdjustGraphsSize(false);
            });

            DOTween.To(() => layoutElement.minWidth, x => layoutElement.minWidth = x, maxWidth, 0.2f);
            DOTween.To(() => layoutElement.preferredWidth, x => layoutElement.preferredWidth = x, maxWidth, 0.2f);
        }
        
        /// <summary>
        /// An empty field clears the threshold to NaN; otherwise the value is parsed and any
        /// positive number is negated, so "1500" becomes -1500 and the field then shows "-1500".
        /// </summary>
        public void OnTopReservoirInputFieldEndEdit(string text, List<ChartComponent> graphList)
        {
            if (string.IsNullOrEmpty(text))
            {
                _topReservoir = float.NaN;
            }
            else
            {
                // The TryParse result is ignored; on failure floatValue is 0, which is not
                // negated, so text such as "abc" becomes 0 and the field shows "0".
                float.TryParse(text, out float floatValue);
                _topReservoir = floatValue;
                if (_topReservoir > 0)
                {
                    _topReservoir = -_topReservoir;
                }

                // Writing the normalised value back keeps the field showing the sign and number
                // actually applied.
                TopReservoirInputField.text = _topReservoir.ToString();
            }
            
            UpdateThresholdLines(graphList);
        }
        
        public void OnBaseReservoirInputFieldEndEdit(string text, List<ChartComponent> graphList)
        {
            if (string.IsNullOrEmpty(text))
            {
                _baseReservoir = float.NaN;
            }
            else
            {
                float.TryParse(text, out float floatValue);
                _baseReservoir = floatValue;
                if (_baseReservoir > 0)
                {
                    _baseReservoir = -_baseReservoir;
                }

                BaseReservoirInputField.text = _baseReservoir.ToString();
            }
            
            UpdateThresholdLines(graphList);
        }

        /// <summary>
        /// Index 0 carries the top threshold and index 1 the base; a cleared threshold is sent as
        /// NaN's string form rather than an empty string.
        /// </summary>
        public void UpdateThresholdLines(List<ChartComponent> graphList)
        {
            foreach (var chartComponent in graphList)
            {
                // Unity's bool conversion of a component skips entries whose object has already
                // been destroyed but is still in the list.
                if (chartComponent)
                {
                    chartComponent.SetReservoirInputFieldEndEdit(_topReservoir.ToString(), 0);
                    chartComponent.SetReservoirInputFieldEndEdit(_baseReservoir.ToString(), 1);
                }
            }
        }

        /// <summary>
        /// Listeners are removed first so refilling the options does not fire old handlers; none
        /// are added back here.
        /// </summary>
        public void SetProspectOptions(List<string> prospectOptions)
        {
            prospectsDropdown.onValueChanged.RemoveAllListeners();

            if (prospectOptions == null || prospectOptions.Count == 0)
            {
                TopReservoirInputField.text = "";
                BaseReservoirInputField.text = "";
                _topReservoir = float.NaN;
                _baseReservoir = float.NaN;
                
                ComponentStyling.SetOptions(prospectsDropdown, new List<string>(){"Custom"});
                prospectsDropdown.gameObject.SetActive(false);
                return;
            }
                
            prospectsDropdown.gameObject.SetActive(true);
                
            // The caller's list is copied so inserting "Custom" leaves it untouched; prospects
            // then start at dropdown index 1.
            List<string> options = new List<string>(prospectOptions);
            options.Insert(0, "Custom");
            ComponentStyling.SetOptions(prospectsDropdown, options);
        }

        #region STYLE

        public void SetTheme(IUiStyle style)
        {
            ComponentStyling.StyleScrollRect(RightPanelScrollRect, style);

            //Move right scroll bar to the left
            RightPanelScrollRect.verticalScrollbar.RectTr().anchoredPosition = new Vector2(6f, 0f);

            //Top bar
            //Zone case dropdown
            GridRadioButton.SetTheme(style);
            ComponentStyling.StyleDropdown(ZoneCaseDropdown, style);
            ComponentStyling.StyleDropdown(prospectsDropdown, style);

            
            TopReservoirInputField.textComponent.text = "Top reservoir";
            BaseReservoirInputField.textComponent.text = "Base reservoir";
            ComponentStyling.StyleInputField(TopReservoirInputField, style);
            ComponentStyling.StyleInputField(BaseReservoirInputField, style);

            ToggleGroup.SetTheme(style);
            ToggleGroup2.SetTheme(style);
            
            ComponentStyling.StyleScrollRect(UnitsScrollRect, style);
            ComponentStyling.StyleScrollRect(PropertiesScrollRect, style);
            
            ComponentStyling.StyleButton(RightSidePanelButton, style, SelectableStyle.Standard, true);
            RightPanelBorder.color = style.IconColor;

            ComponentStyling.StyleToggle(ShowUncertaintyToggle, style);
            ComponentStyling.StyleToggle(ShowModeToggle, style);
            
            ComponentStyling.StyleText(ShowUncertaintyToggle.GetComponentInChildren<TMP_Text>(), TextType.Menu);
            ComponentStyling.StyleText(ShowModeToggle.GetComponentInChildren<TMP_Text>(), TextType.Menu);
        }

        #endregion
    }
}
