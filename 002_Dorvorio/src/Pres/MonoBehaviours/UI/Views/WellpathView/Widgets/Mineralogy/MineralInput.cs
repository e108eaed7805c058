using System;
using DG.Tweening;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Mineralogy;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets.Mineralogy
{
    /// <summary>
    /// Button for one mineral: its colour, its (short) name, a selected state and a bar showing
    /// the mineral's share of the data.
    /// </summary>
    public class MineralInput : HoverHandler, IMineralInput, IListItemSelectable
    {
        [SerializeField] private Button _button;
        [SerializeField] private TMP_Text _label;
        [SerializeField] private Image _bg;
        [SerializeField] private Image _selectedBorder;
        [SerializeField] private Image _valueRatioFill;

        private const int ShortNameLength = 10;

        private Mineral _mineral;
        private string _displayName;
        private bool _isMain;
        private bool _isSelected;
        private bool _showValueRatio;
        private Color _contrastTextColor;

        /// <summary>The mineral this input stands for.</summary>
        public Mineral Mineral => _mineral;

        /// <summary>
        /// When on, hovering shows the full display name instead of the short one (used for the
        /// children of groups with more than three minerals).
        /// </summary>
        public bool ExpandOnHoverActive { get; set; }

        public Action OnClicked { get; set; }

        private void Awake()
        {
            if (_button != null)
                _button.onClick.AddListener(() => OnClicked?.Invoke());
            IsHovered.OnChanged += _ => UpdateLabel();
        }

        /// <summary>
        /// Shows the mineral. isMain marks the mineral that gives its name to the group it sits
        /// in.
        /// </summary>
        public MineralInput Init(Mineral mineral, string displayName, bool isMain = false)
        {
            _mineral = mineral;
            _displayName = string.IsNullOrEmpty(displayName) ? mineral.Name : displayName;
            _isMain = isMain;
            ExpandOnHoverActive = false;
            gameObject.name = $"Mineral_{mineral.Name}";
            gameObject.SetActive(true);

            _bg.color = mineral.Color;
            _contrastTextColor = ColorTools.GetTintedContrastColor(mineral.Color);
            if (_valueRatioFill != null)
            {
                _valueRatioFill.fillAmount = 0f;
                _valueRatioFill.gameObject.SetActive(_showValueRatio);
            }

            UpdateLabel();
            SetTheme(ApplicationSettings.Theme.UiStyle);
            return this;
        }

        public void SetTheme(IUiStyle style)
        {
            _label.StyleText(TextType.Regular);
            _label.color = _contrastTextColor;
            _label.fontStyle = _isMain ? FontStyles.Bold : FontStyles.Normal;
            if (_selectedBorder != null)
                _selectedBorder.color = style.IconColor;
            if (_valueRatioFill != null)
                _valueRatioFill.color = _contrastTextColor.Alpha(0.5f);
            SetSelectedVisuals(_isSelected);
        }

        public void SetSelectedVisuals(bool isSelected)
        {
            if (isSelected != _isSelected)
            {
                ComponentStyling.TweenTogglePop(RectTr, isSelected);
            }

            _isSelected = isSelected;
            if (_selectedBorder != null)
                _selectedBorder.gameObject.SetActive(isSelected);
        }

        /// <summary>Sets the share of the data this mineral has, 0..1.</summary>
        public void AssignValueRatio(float valueRatio)
        {
            if (_valueRatioFill != null)
                _valueRatioFill.fillAmount = Mathf.Clamp01(valueRatio);
        }

        /// <summary>Shows or hides the value-ratio bar.</summary>
        public void SetShowValueRatio(bool show)
        {
            _showValueRatio = show;
            if (_valueRatioFill != null)
                _valueRatioFill.gameObject.SetActive(show);
        }

        private void UpdateLabel()
        {
            if (_label == null || _displayName == null)
                return;

            var full = ExpandOnHoverActive && IsHovered.Value;
            _label.text = full ? _displayName : Mineral.GetShortName(_displayName, ShortNameLength);
        }
    }
}
