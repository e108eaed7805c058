/*
 * Shows one MajorElement as a toggle tile with its symbol and tint, and forwards every toggle
 * value change to OnClicked. The toggle's ToggleStyler calls StyleToggle again whenever it
 * restyles. SetTheme supplies the colour range that AssignValueRatio blends, so Init, which calls
 * SetTheme, must run before a ratio is assigned.
 */
using System;
using DG.Tweening;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Elements;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    public class MoleculeInput : MonoBehaviour, ListSelectionInput.IListItemSelectable
    {
        [SerializeField] private Image _bg;
        [SerializeField] private TMP_Text _text;
        
        [SerializeField] private Toggle _toggle;
        [SerializeField] private Image _toggleBg;
        [SerializeField] private Image _valuePreview;
        
        [Space]
        [SerializeField] private Sprite _fillSprite;
        [SerializeField] private Sprite _outlineSprite;

        public MajorElement MajorElement { get; private set; }
        private Color Color => MajorElement.Color;

        public RectTransform RectTr => _rectTr ??= GetComponent<RectTransform>();
        private RectTransform _rectTr;

        /// <summary>
        /// End colours of the preview blend, taken from the theme in SetTheme; they keep default
        /// values until then.
        /// </summary>
        private Color _minColor, _maxColor;
        
        Color _textContrastPlain, _textPlainColor;
        
        public Action OnClicked { get; set; }
        
        /// <summary>
        /// Returns itself so calls can be chained. isOn is set false before the listener is
        /// attached, so this reset does not raise OnClicked.
        /// </summary>
        public MoleculeInput Init(MajorElement majorElement)
        {
            MajorElement = majorElement;
            
            name = majorElement.Name;
            
            _text.text = majorElement.Symbol;
            _toggle.SetTintedSelectableColor(Color);

            _toggle.isOn = false;
            _toggle.onValueChanged.AddListener(_ => OnClicked?.Invoke());
            
            _toggle.GetComponent<ToggleStyler>().OnStyled += StyleToggle;
            SetTheme(ApplicationSettings.Theme.UiStyle);
            return this;
        }

        public void SetTheme(IUiStyle style)
        {
            _text.StyleTextKeepSize();
            
            StyleToggle();

            _minColor = style.UiDark;
            _maxColor = style.UiActivePrimary;
        }
        
        public void AssignValueRatio(float valueRatio)
        {
            // Alpha is forced to 0, so the tinted preview stays invisible until
            // SetValueRatiosActive fades it in.
            _valuePreview.color = Color.Lerp(_minColor, _maxColor, valueRatio).Alpha(0);

            FloatRange availableSizeRange = new FloatRange(25, 82);

            // The ratio is remapped from FloatRange.One into the 25–82 range, and the tile becomes
            // a square with that side, so larger values give bigger tiles.
            RectTr.sizeDelta = Vector2.one * FloatRange.RemapValue(FloatRange.One, availableSizeRange, valueRatio);
        }

        private void StyleToggle()
        {
            StyleToggle(_toggle.isOn);
        }

        private void StyleToggle(bool isOn)
        {
            _toggleBg.sprite = isOn ? _fillSprite : _outlineSprite;
            
            _toggle.SetTintedSelectableColor(MajorElement.Color);
            _text.color = isOn ? Color.GetTintedContrastColor() : ApplicationSettings.Theme.UiStyle.IconColor;
        }

        public void SetValueRatiosActive(bool ratio)
        {
            _valuePreview.DOFade(ratio ? 1 : 0, 0.2f);
        }

        public void SetSelectedVisuals(bool isSelected)
        {
            // This can only clear an active toggle and never switches one on; changing isOn raises
            // onValueChanged and therefore OnClicked.
            if (_toggle.isOn)
            {
                _toggle.isOn = isSelected;
            }
            StyleToggle();
        }
    }
}
