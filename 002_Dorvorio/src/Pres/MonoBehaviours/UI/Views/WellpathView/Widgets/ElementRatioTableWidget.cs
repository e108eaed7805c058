/*
 * Builds a grid of selectable element-ratio buttons grouped under category panels, plus a hover
 * panel that shows the name and glossary text of one ratio. ElementRatioSelectionInput.SetLayout
 * returns any current buttons to a pool and hides every category panel. It then takes one button
 * per ratio from the pool, initialises it, parents it under its category's panel and shows that
 * panel. Each ElementRatioInput draws either a single symbol or a two-element formula over a
 * gradient, and recolours its labels whenever its selection or the theme changes. Button hover
 * events feed the shared spec panel, which falls back to the first selected ratio when hover ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Elements;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using UnityEngine.UI.Michsky.UI.ModernUIPack;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets
{
    /// <summary>
    /// One ratio button. Init may be called many times on the same pooled instance, so every visual
    /// it sets is overwritten on each call.
    /// </summary>
    public class ElementRatioInput : HoverHandler, IListItemSelectable
    {
        [SerializeField] private UIGradient _gradientBg;
        [SerializeField] private Button _button;
        [SerializeField] private Image _buttonBg;
        [SerializeField] private Image _outline;
        [SerializeField] private TMP_Text _formulaText;

        [Space]
        [SerializeField]
        private TMP_Text _singleElLabel;

        [SerializeField] private TMP_Text _el1Label;
        [SerializeField] private TMP_Text _el2Label;

        private Color _textColor1;
        private Color _textColor2;
        private bool _hasFormula;

        private Color _offTextColor = Color.white;

        public Action OnClicked { get; set; }

        /// <summary>
        /// Set once the click listener is attached, so a reused pooled button never gets a second
        /// listener.
        /// </summary>
        private bool _baseInited;
        private bool _isSelected;

        private void InitBase()
        {
            if (_baseInited) return;
            _baseInited = true;

            _button.onClick.AddListener(() => { OnClicked?.Invoke(); });
        }

        public ElementRatioInput Init(ElementRatio elementRatio)
        {
            InitBase();

            // Decides the layout: a single-symbol label when there is no formula, otherwise the
            // formula sign between two element labels.
            _hasFormula = elementRatio.Formula != RatioFormula.None;

            _singleElLabel.gameObject.SetActive(!_hasFormula);
            _formulaText.gameObject.SetActive(_hasFormula);
            _el1Label.gameObject.SetActive(_hasFormula);
            _el2Label.gameObject.SetActive(_hasFormula);

            switch (elementRatio.Formula)
            {
                case RatioFormula.None:
                    _singleElLabel.text = elementRatio.Symbol;
                    _singleElLabel.color = elementRatio.Color.GetTintedContrastColor();
                    _textColor1 = elementRatio.Color.GetTintedContrastColor();
                    // Both keys use the same colour, so a plain element gets a solid background.
                    _gradientBg.EffectGradient.SetKeys(new GradientColorKey[]
                        {
                            new(elementRatio.Color, 0),
                            new(elementRatio.Color, 1),
                        },
                        new GradientAlphaKey[]
                        {
                            new(1, 0),
                            new(1, 1),
                        });
                    break;
                case RatioFormula.Ratio:
                case RatioFormula.Difference:
                    var symbol = elementRatio.Formula.GetSymbol();
                    _formulaText.text = symbol;
                    // A one-character sign is drawn at size 21 and a longer sign at size 11 so it
                    // still fits.
                    _formulaText.fontSize = symbol.Length <= 1 ? 21 : 11;
                    _formulaText.color = elementRatio.Color.GetTintedContrastColor();
                    _textColor1 = elementRatio.Element1.Color.GetTintedContrastColor();
                    _textColor2 = elementRatio.Element2.Color.GetTintedContrastColor();
                    _el1Label.color = _textColor1;
                    _el1Label.text = elementRatio.Element1.Symbol;
                    _el2Label.color = _textColor2;
                    _el2Label.text = elementRatio.Element2.Symbol;
                    // The element 1 colour holds from 0.2 to 0.6, then blends into the element 2
                    // colour by 0.8.
                    _gradientBg.EffectGradient.SetKeys(new GradientColorKey[]
                        {
                            new(elementRatio.Element1.Color, 0.2f),
                            new(elementRatio.Element1.Color, 0.4f),
                            new(elementRatio.Element1.Color, 0.6f),
                            new(elementRatio.Element2.Color, 0.8f),
                        },
                        new GradientAlphaKey[]
                        {
                            new(1, 0),
                            new(1, 1),
                        });
                    break;
                // Any formula value other than the three handled here throws.
                default: throw new ArgumentOutOfRangeException();
            }

            _outline.color = elementRatio.Color;

            // Difference ratios get a non-clickable button. This runs before SetTheme, because
            // SetTheme redraws the labels with an alpha that depends on the button's interactable
            // state.
            SetInteractable(elementRatio.Formula != RatioFormula.Difference);

            SetTheme(ApplicationSettings.Theme.UiStyle);

            return this;
        }

        public void SetTheme(IUiStyle style)
        {
            foreach (var label in new[] { _singleElLabel, _formulaText, _el1Label, _el2Label })
                label.font = style.RegularUiFontTmp;
            // Colour for labels of unselected buttons, at 75% of the theme's main font alpha.
            _offTextColor = style.UiMainFontColor.Alpha(0.75f);
            RefreshSelectedVisuals();
        }

        private void RefreshSelectedVisuals()
        {
            SetSelectedVisuals(_isSelected);
        }

        public void SetSelectedVisuals(bool isSelected)
        {
            // The pop tween plays only on a real change, so refreshes for theme changes do not
            // animate.
            if (isSelected != _isSelected)
            {
                _button.RectTr().TweenTogglePop(isSelected);
            }

            _isSelected = isSelected;
            _gradientBg.enabled = isSelected;
            _buttonBg.color = Color.white.Alpha(isSelected ? 1 : 0);
            _gradientBg.EffectGradient
                .SetKeys(_gradientBg.EffectGradient.colorKeys, _gradientBg.EffectGradient.alphaKeys);
            // Every label is drawn at half alpha on a non-interactable button, for example a
            // Difference ratio.
            var o = _button.interactable ? 1 : 0.5f;
            _singleElLabel.color = (isSelected ? _textColor1 : _offTextColor).Alpha(o);
            _el1Label.color = (isSelected ? _textColor1 : _offTextColor).Alpha(o);
            _el2Label.color = (isSelected ? _textColor2 : _offTextColor).Alpha(o);
            // When selected, the formula sign contrasts with the outline, which Init set to the
            // ratio's own colour.
            _formulaText.color = (isSelected ? _outline.color.GetTintedContrastColor() : _offTextColor).Alpha(o);
        }

        private void SetInteractable(bool interactable)
        {
            _button.interactable = interactable;
            _outline.SetAlpha(interactable ? 1 : 0.5f);
        }
    }

    /// <summary>
    /// Grid of ratio buttons sorted into category panels, with a hover info panel.
    /// </summary>
    public class ElementRatioSelectionInput :
        AbstractListSelectionInput<ElementRatio, ElementRatioInput>
    {
        [Header("Hover info")]
        [SerializeField] private FadeableElement _specsFader;
        [SerializeField] private Image _specColorIndicator;
        [SerializeField] private TMP_Text _specName;
        [SerializeField] private TMP_Text _specDescription;
        [SerializeField] private ScrollRect _specsDescriptionScrollRect;
        [SerializeField] private Image[] _specsScrollIndicators;

        [Header("Categories")]
        [SerializeField] private Category _sand;
        [SerializeField] private Category _shaleCarb;
        [SerializeField] private Category _bioProd;
        [SerializeField] private Category _orgPres;
        [SerializeField] private Category _provDepos;
        [SerializeField] private Category _none;

        [Space]
        [SerializeField] private Image[] _borders;

        [SerializeField] private ElementRatioInput _inputPrefab;

        /// <summary>
        /// A new array is built on each access. GetUi takes the first entry whose category matches,
        /// so this order decides ties.
        /// </summary>
        private Category[] Categories => new[]
        {
            _sand, _shaleCarb, _bioProd, _orgPres, _provDepos, _none,
        };

        /// <summary>
        /// Maps each laid-out ratio to its button. Add throws if the same ratio appears twice in
        /// one layout.
        /// </summary>
        private readonly Dictionary<ElementRatio, ElementRatioInput> _layout = new();

        protected override void BaseInit2()
        {
        }

        protected override void SetTheme2(IUiStyle style)
        {
            _specName.StyleTextKeepSize();
            _specDescription.StyleTextKeepSize();
            _specsDescriptionScrollRect.StyleScrollRect(style);
            foreach (var image in _specsScrollIndicators)
                image.color = style.UiMedium;

            foreach (var image in _borders)
                image.color = style.IconColor.Alpha(0.5f);

            foreach (var c in Categories)
                if (c.Header != null)
                    c.Header.StyleTextKeepSize();

            foreach (var ui in LayoutUiItems)
                ui.SetTheme(style);
        }

        public void SetLayout(ElementRatio[] elements, Func<IPlotItem, string> getDisplayName)
        {
            _getDisplayName = getDisplayName;
            // Buttons go back to the pool before the map is cleared; otherwise they would stay
            // active and be lost.
            _layout.Values.ReturnToPool(UiPool);
            _layout.Clear();

            foreach (var c in Categories)
            {
                if (c.Header != null)
                    c.Header.text = c.RatioCategory.Name();
                // Every panel is hidden first; only panels that receive at least one button are
                // shown again below.
                c.RectTr.gameObject.SetActive(false);
            }

            foreach (var item in elements)
            {
                var ui = UiPool.Get().Init(item);
                // Returns the default Category value if no serialized category matches.
                var category = GetUi(item.Category);
                ui.RectTr.SetParent(category.Layout);
                ui.RectTr.SetAsLastSibling();
                ui.gameObject.SetActive(true);
                category.RectTr.gameObject.SetActive(true);
                _layout.Add(item, ui);
                // Replaces the hover callback instead of adding to it, so a reused button reports
                // only its current ratio.
                ui.IsHovered.OnChanged = isHovered => SetHovered(isHovered, item);
            }

            InitLayout(elements);
            // Hovering the first ratio fills the info panel before the user points at anything.
            SetHovered(true, elements.GetFirst());
        }

        protected override ElementRatioInput GetAndInitUiItem(ElementRatio item)
        {
            // Reuses the button made in SetLayout. The dictionary indexer throws for a ratio that
            // was not laid out.
            return _layout[item].Init(item);
        }

        [Serializable]
        public struct Category
        {
            public RatioCategory RatioCategory;
            public RectTransform RectTr;
            public TMP_Text Header;
            public RectTransform Layout;
        }

        private Pool<ElementRatioInput> _uiPool;
        private Func<IPlotItem, string> _getDisplayName;

        /// <summary>
        /// Created lazily on first use. New buttons are instantiated under the "none" panel, and
        /// returned buttons are only deactivated.
        /// </summary>
        private Pool<ElementRatioInput> UiPool =>
            _uiPool ??= new Pool<ElementRatioInput>(
                () => Instantiate(_inputPrefab, _none.Layout),
                _ => { },
                i => i.gameObject.SetActive(false));

        private Category GetUi(RatioCategory category)
        {
            return Categories.FirstOrDefault(c => c.RatioCategory == category);
        }

        private void SetHovered(bool isHovered, ElementRatio ratio)
        {
            // When hover ends and something is selected, the panel shows the first selected ratio.
            // With no selection it keeps showing the ratio that was just left.
            if (!isHovered && HasSelection) ratio = Selection.First();
            _specColorIndicator.color = ratio.Color;
            _specName.text = GetNamePreview();
            _specDescription.text = GetDescription();
            return;

            string GetNamePreview()
            {
                switch (ratio.Formula)
                {
                    // A plain element shows only its display name. A formula shows, for example,
                    // "Symbol: name1 sign name2".
                    case RatioFormula.None: return _getDisplayName(ratio.Element1);
                    case RatioFormula.Ratio:
                    case RatioFormula.Difference:
                        return $"{ratio.Symbol}: " +
                               $"{_getDisplayName(ratio.Element1)} " +
                               $"{ratio.Formula.GetSymbol()} " +
                               $"{_getDisplayName(ratio.Element2)}";
                    default: throw new ArgumentOutOfRangeException();
                }
            }

            string GetDescription()
            {
                // A failed glossary lookup is logged and replaced with a placeholder, so hovering
                // never throws.
                try
                {
                    return ElementRatios.GetGlossaryDescription(ratio);
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    return "No references available";
                }
            }
        }
    }
}
