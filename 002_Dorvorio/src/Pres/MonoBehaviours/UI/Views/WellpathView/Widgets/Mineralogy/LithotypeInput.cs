/*
 * Shows one lithotype as a clickable tile. Init copies the lithotype's name, colour and bulk flag
 * onto the label and background. SetCutNumber later reveals a piece count whose wording depends on
 * that flag, and SetSelectedVisuals toggles the border, pops the tile and fades the gradient
 * overlays. BaseInit must run before clicks can reach OnClicked, because it is the only place the
 * button is wired. Text colours are derived from the stored lithotype colour, so SetTheme gives
 * the right text colour only after Init.
 */
using System;
using DG.Tweening;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Mineralogy;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets.Mineralogy
{
    public class LithotypeInput : MonoBehaviour, IListItemSelectable
    {
        private RectTransform _rectTr;
        /// <summary>
        /// Cached lazily: the first access looks up the component and later accesses reuse it.
        /// </summary>
        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());
        
        public Action OnClicked { get; set; }

        [SerializeField] private Button _button;
        [SerializeField] private TMP_Text _label;
        [SerializeField] private TMP_Text _cutNumberText;
        [SerializeField] private Image _bg;

        [Space]
        [SerializeField] private Image _selectedBorder;
        [SerializeField] private Image[] _selectedGradients;

        private Color _color;
        private bool _isBulk;
        
        private bool _isSelected;
        
        public void BaseInit()
        {
            // The lambda reads OnClicked at click time, so the handler can be replaced after
            // wiring without touching the button again.
            _button.onClick.AddListener(() => { OnClicked?.Invoke(); });
        }
        
        public void Init(Lithotype lithotype)
        {
            _isBulk = lithotype.IsBulk;
            _label.text = lithotype.Name;
            _bg.color = lithotype.Color;
            _color = lithotype.Color;
            // The count stays hidden until SetCutNumber supplies one.
            _cutNumberText.gameObject.SetActive(false);
            SetTheme(Startup.ApplicationSettings.Theme.UiStyle);
        }

        public void SetCutNumber(int cutNum)
        {
            string text;
            
            // A bulk tile shows a sentence with the total, and any other tile a short count, e.g.
            // 12 becomes "12 pieces".
            if (_isBulk)
            {
                text = $"Total number of cuttings pieces: {cutNum}";
            }
            else
            {
                text = $"{cutNum} pieces";
            }
            _cutNumberText.text = text;
            _cutNumberText.gameObject.SetActive(true);
        }
        

        public void SetTheme(IUiStyle style)
        {
            _label.StyleText(TextType.Regular);
            // The contrast colour comes from the tile colour, not the theme, so the label stays
            // readable on the lithotype background; the count text reuses it at 80% alpha.
            Color textColor = _color.GetTintedContrastColor();
            _label.color = textColor;
            _cutNumberText.color = textColor.Alpha(0.80f);
            _cutNumberText.StyleText(TextType.Regular);
            _selectedBorder.color = style.IconColor;
            
            foreach(Image image in _selectedGradients)
            {
                image.color = style.IconColor.Alpha(0f);
            }
        }
        
        public void SetSelectedVisuals(bool isSelected)
        {
            // The pop tween fires only on a real change, so repeated calls with the same state do
            // not replay it.
            if (isSelected != _isSelected)
            {
                RectTr.TweenTogglePop(isSelected);
            }

            _isSelected = isSelected;
            _selectedBorder.gameObject.SetActive(isSelected);

            foreach (Image image in _selectedGradients)
            {
                // Selected gradients fade to 0.2 alpha over 0.2 seconds, and unselected ones fade
                // back to transparent.
                image.DOFade(isSelected ? 0.2f : 0f, 0.2f);
            }
        }
    }
}
