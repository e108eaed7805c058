/*
 * A selectable list entry showing a colored label with a fill circle and a border ring, plus an
 * optional info icon that shows on hover and carries a tooltip. Init copies the label and color,
 * derives the selected text color from the item color, resets to unselected and applies the
 * current theme. SetTheme supplies the unselected text color and re-applies the stored selection
 * state. Button clicks are forwarded through OnClicked, which the owning list subscribes to when
 * it registers the item.
 */
using System;
using DG.Tweening;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ColorUtility = UnityEngine.ColorUtility;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput {
    /// <summary>
    /// Ui item for a color text selection, which has a circle which you can select as well as a icon for tooltip help.
    /// </summary>
    public class ColorTextItem : MonoBehaviour, IListItemSelectable {
        private RectTransform _rectTr;
        [SerializeField] private Button _button = default;
        [SerializeField] private TMP_Text _label = default;
        [SerializeField] private Image _tooltipInfoIcon = default;

        [Space] [SerializeField] private Image _fill = default;
        [SerializeField] private Image _border = default;

        /// <summary>
        /// Setting a value without content stores it but leaves any hover and tooltip wiring from
        /// an earlier value in place.
        /// </summary>
        private ILabelPair[] _tooltipInfo;

        private Color _color;
        private Color _textColorOff;
        private Color _textColorOn;
        /// <summary>
        /// Last applied state: SetSelectedVisuals compares against it so the pop tween plays only
        /// on a real change, and SetTheme re-applies it.
        /// </summary>
        private bool _isSelected;

        public RectTransform RectTr => _rectTr ?? (_rectTr = gameObject.GetComponent<RectTransform>());
        public TMP_Text Label => _label;

        public Action OnClicked { get; set; }

        public ILabelPair[] TooltipInfo {
            get => _tooltipInfo;
            set {
                _tooltipInfo = value;
                if (value.HasContent()) {
                    var hoverController = RectTr.EnsureComponent<HoverActionController>();
                    var tooltipInfoFader = _tooltipInfoIcon.EnsureComponent<FadeableElement>();
                    // Hovering anywhere on the item's RectTransform drives the info icon's fader.
                    hoverController.Init(tooltipInfoFader.Show, 0f, tooltipInfoFader.Hide);
                    _tooltipInfoIcon.rectTransform.SetTooltip(value);
                }
            }
        }

        [UsedImplicitly]
        private void Start() {
            // The listener reads OnClicked at click time, so the list can replace or null the
            // handler without re-registering on the button.
            _button.onClick.AddListener(() => OnClicked?.Invoke());
        }


        public ColorTextItem Init(ColorLabelPair colorLabel) {
            _label.text = colorLabel.Label;
            _color = colorLabel.Color;
            // Selected text sits on the filled circle, so its color is derived from the item
            // color; the unselected color comes from the theme instead.
            _textColorOn = _color.GetTintedContrastColor();
            _fill.color = _color;
            _border.color = _color;
            _tooltipInfoIcon?.gameObject.SetActive(false);
            // This runs before SetTheme sets _textColorOff, so on the first Init the label briefly
            // gets a default color until SetTheme re-applies the state.
            SetSelectedVisuals(false);
            SetTheme(ApplicationSettings.Theme.UiStyle);
            return this;
        }

        public void SetTheme(IUiStyle style) {
            _textColorOff = style.UiMainFontColor;
            _label.StyleText(TextType.Regular);
            SetSelectedVisuals(_isSelected);
            if (_tooltipInfoIcon) {
                _tooltipInfoIcon.StyleIcon(style);
            }
        }

        public void SetSelectedVisuals(bool isSelected) {
            // The list clears visuals on every item, so the pop plays only for items whose state
            // actually flips.
            if (isSelected != _isSelected) {
                _button.RectTr()
                    .TweenTogglePop(isSelected);
            }

            _isSelected = isSelected;
            _label.color = isSelected ? _textColorOn : _textColorOff;
            _label.fontWeight = isSelected ? FontWeight.Bold : FontWeight.Regular;
            // Selected shows only the solid fill, unselected only the border ring.
            _fill.gameObject.SetActive(isSelected);
            _border.gameObject.SetActive(!isSelected);
        }
    }
}
