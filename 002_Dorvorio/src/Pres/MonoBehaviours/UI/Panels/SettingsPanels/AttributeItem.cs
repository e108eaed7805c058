/*
 * Shows one attribute row in a settings list, with a name label, two preview colors and a marker
 * for rows that have parameters. Init fills the row, applies the current theme's style, moves the
 * row to the top of its parent and shows it. A static ActiveItem is shared by all rows, so
 * highlighting one row first un-highlights the previous one. A click highlights the row before it
 * raises OnClick.
 */
using System;
using Dorvorio.Startup;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.SettingsPanels
{
    public class AttributeItem : MonoBehaviour
    {
        private Button _button;
        [SerializeField] private TextMeshProUGUI _label;
        [SerializeField] private Image _colorPreview1;
        [SerializeField] private Image _colorPreview2;
        [SerializeField] private Image _parametersIndicator;
        [SerializeField] private EventTrigger _paramTrigger;
        public Action OnClick;
        
        [Header("Stylables")]
        [SerializeField] private Image _colorPreviewMaskShape;

        /// <summary>
        /// Shared by every row and set only when a row becomes active; it is not cleared when that
        /// row is switched off.
        /// </summary>
        public static AttributeItem ActiveItem;
        
        bool _isActive = false;
        bool _isInited = false;

        private Button Button
        {
            get => _button ?? (_button = GetComponent<Button>());
        }
        
        public EventTrigger ParamTrigger => _paramTrigger;

        private void InitBase()
        {
            // Init can be called again on a reused row, and this guard stops a second listener
            // from firing OnClick twice per click.
            if (_isInited)
                return;

            Button.onClick.AddListener(() =>
            {
                SetActiveIndicator(true);
                OnClick?.Invoke();
            });

            _isInited = true;
        }
        
        public AttributeItem Init(string attrName, Color	previewColor1, Color previewColor2, bool isActive, bool hasParameters) 
        {
            InitBase();
            
            _isActive = false;
            _label.text = attrName;
            _colorPreview1.color = previewColor1;
            _colorPreview2.color = previewColor2;
            _parametersIndicator.gameObject.SetActive(hasParameters);

            SetActiveIndicator(isActive);
            
            SetTheme(ApplicationSettings.Theme.UiStyle);

            // A row that is initialised later is placed before the rows initialised earlier.
            transform.SetAsFirstSibling();
            gameObject.SetActive(true);
            return this;
        }
        
        private void SetTheme(IUiStyle style)
        {
            SetActiveIndicator(_isActive);
            ComponentStyling.StyleTextCustomSize(_label, (int)_label.fontSize);
            _colorPreviewMaskShape.sprite = style.UiElements.ButtonFill;
            _parametersIndicator.color = style.IconColor;
        }

        internal void SetActiveIndicator(bool active)
        {
            if (active)
            {
                // If this row is already ActiveItem, it is first switched off and then back on, so
                // it still ends up active.
                if (ActiveItem != null) ActiveItem.SetActiveIndicator(false);
                ActiveItem = this;
            }
            
            _isActive = active;
            ComponentStyling.SetSelectableColors(Button, active ? SelectableStyle.Active : SelectableStyle.ActiveGrayBtn);
        }
    }
}
