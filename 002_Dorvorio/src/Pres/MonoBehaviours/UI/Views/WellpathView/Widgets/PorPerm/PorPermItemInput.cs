/*
 * Renders one PorPerm element as a toggle button. When selected it shows a fill in the element
 * colour with contrasting text; when unselected it shows only an outline with the theme font
 * colour. Init and SetTheme each supply one of the two text colours, and SetSelectedVisuals
 * chooses between them.
 */
using System;
using Dorvorio.Pres.MapObjects.WellboreData;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets.PorPerm
{
    public class PorPermItemInput : MonoBehaviour, IListItemSelectable
    {
        private RectTransform _rectTr;
        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());

        [SerializeField] private Button _button;
        [SerializeField] private TMP_Text _text;
        [SerializeField] private Image _bgbg;
        [SerializeField] private Image _bgFill;
        [SerializeField] private Image _bgOutline;

        public Action OnClicked { get; set; }

        private Color _themeTextColor;
        private Color _elementTextColor;
        private bool _isSelected;

        public PorPermItemInput Init(PorPermElement element)
        {
            // Listeners are removed first, so calling Init again does not stack click handlers.
            _button.onClick.RemoveAllListeners();
            _button.onClick.AddListener(() => { OnClicked?.Invoke(); });
            _text.text = element.Name;
            _bgFill.color = element.Color;
            _bgOutline.color = element.Color;
            // Computed once here because selected text sits on the element-coloured fill.
            _elementTextColor = element.Color.GetTintedContrastColor();
            return this;
        }

        public void SetTheme(IUiStyle style)
        {
            _themeTextColor = style.UiMainFontColor;
            _text.StyleText(TextType.Regular);
            _bgbg.color = style.UiDark;
            
            // Re-applies the current state so the text picks up the new theme colour at once.
            SetSelectedVisuals(_isSelected);
        }

        public void SetSelectedVisuals(bool isSelected)
        {
            _isSelected = isSelected;
            _bgFill.gameObject.SetActive(isSelected);
            // Fill and outline are always opposite, so exactly one of them is visible.
            _bgOutline.gameObject.SetActive(!isSelected);
            _text.color = isSelected ? _elementTextColor : _themeTextColor;
        }
    }
}
