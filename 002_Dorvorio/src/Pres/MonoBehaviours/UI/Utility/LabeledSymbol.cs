using System;
using System.Collections.Generic;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility
{
    /// <summary>
    /// Shows one label row (ILabelPair): its text with an icon or colour swatch, a value beside it,
    /// a separator line, or, for a group, its rows indented below, taken from the shared pool.
    /// </summary>
    public class LabeledSymbol : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// How the row's width is set: stretched to its parent or kept as laid out.
        /// </summary>
        public enum FitWidthSetting
        {
            FitParent,
            Fixed
        }

        private const float GroupIndent = 8f;

        [SerializeField] private Image _icon;
        [SerializeField] private Image _colorSwatch;
        [SerializeField] private TMP_Text _label;
        [SerializeField] private TMP_Text _content;
        [SerializeField] private Image _separator;
        [SerializeField] private Image _selectedBackground;

        private RectTransform _rectTr;
        private FitWidthSetting _fitWidth = FitWidthSetting.Fixed;
        private Pool<LabeledSymbol> _pool;
        private List<LabeledSymbol> _activeRows;
        private readonly List<LabeledSymbol> _children = new List<LabeledSymbol>();
        private ILabelPair _pair;
        private int _indentLevel;

        /// <summary>The row's rect.</summary>
        public RectTransform RectTr => _rectTr ??= GetComponent<RectTransform>();

        /// <summary>The type of the row shown.</summary>
        public LabelPairType Type => _pair?.Type ?? LabelPairType.Label;

        /// <summary>Called when the row is clicked.</summary>
        public Action OnClicked;

        /// <summary>
        /// Sets how the width is fitted and the pool that group rows take their child rows from
        /// (child rows are added to <paramref name="activeRows"/> too).
        /// </summary>
        public LabeledSymbol BaseInit(FitWidthSetting fitWidth, Pool<LabeledSymbol> pool, List<LabeledSymbol> activeRows)
        {
            _fitWidth = fitWidth;
            _pool = pool;
            _activeRows = activeRows;
            return this;
        }

        /// <summary>
        /// Shows the given row. A group shows at most <paramref name="maxRows"/> of its rows
        /// (all when null); its rows need the pool given to BaseInit.
        /// </summary>
        public LabeledSymbol Init(ILabelPair pair, int? maxRows = null)
        {
            ReturnChildren();
            _pair = pair ?? new SingleLabel(string.Empty);

            var type = _pair.Type;
            Sprite icon = null;
            Color? swatch = null;
            string label = _pair.Label;
            string content = string.Empty;
            var inner = _pair is LabelContentPair contentPair ? contentPair.LabelPair : _pair;
            if (_pair is LabelContentPair cp)
            {
                content = cp.Content;
            }
            if (inner is IconLabelPair iconPair)
            {
                icon = iconPair.Icon;
            }
            if (inner is ColorLabelPair colorPair)
            {
                swatch = colorPair.Color;
            }

            SetActive(_icon, icon != null);
            if (_icon != null)
            {
                _icon.sprite = icon;
            }
            SetActive(_colorSwatch, swatch.HasValue);
            if (_colorSwatch != null && swatch.HasValue)
            {
                _colorSwatch.color = swatch.Value;
            }
            SetActive(_separator, type == LabelPairType.Separator);
            SetActive(_label, type != LabelPairType.Separator && type != LabelPairType.Group);
            if (_label != null)
            {
                _label.text = label;
            }
            SetActive(_content, !string.IsNullOrEmpty(content));
            if (_content != null)
            {
                _content.text = content;
            }

            if (_fitWidth == FitWidthSetting.FitParent)
            {
                RectTr.anchorMin = new Vector2(0, RectTr.anchorMin.y);
                RectTr.anchorMax = new Vector2(1, RectTr.anchorMax.y);
                RectTr.offsetMin = new Vector2(_indentLevel * GroupIndent, RectTr.offsetMin.y);
                RectTr.offsetMax = new Vector2(0, RectTr.offsetMax.y);
            }

            if (_pair is LabelGroup group && _pool != null)
            {
                AddGroupRows(group, maxRows);
            }

            SetTheme(ApplicationSettings.Theme.UiStyle);
            return this;
        }

        private void AddGroupRows(LabelGroup group, int? maxRows)
        {
            var parent = RectTr.parent;
            var siblingIndex = RectTr.GetSiblingIndex();
            int shown = 0;
            foreach (var item in group.Items)
            {
                if (maxRows.HasValue && shown >= maxRows.Value)
                {
                    break;
                }
                var child = _pool.Get();
                child._indentLevel = _indentLevel + 1;
                child.BaseInit(_fitWidth, _pool, _activeRows);
                child.RectTr.SetParent(parent, false);
                child.RectTr.SetSiblingIndex(++siblingIndex);
                child.gameObject.SetActive(true);
                child.Init(item, maxRows.HasValue ? maxRows.Value - shown : (int?)null);
                _children.Add(child);
                _activeRows?.Add(child);
                if (item.Type != LabelPairType.Group)
                {
                    shown++;
                }
            }
        }

        private void ReturnChildren()
        {
            foreach (var child in _children)
            {
                child.ReturnChildren();
                _activeRows?.Remove(child);
                child._indentLevel = 0;
                _pool?.Return(child);
            }
            _children.Clear();
        }

        /// <summary>
        /// Shows or hides the selected background.
        /// </summary>
        public void SetSelectedVisuals(bool selected)
        {
            SetActive(_selectedBackground, selected);
        }

        /// <summary>
        /// Styles texts, icon and separator with the given style.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            if (_label != null)
            {
                _label.StyleText(TextType.Regular);
            }
            if (_content != null)
            {
                _content.StyleText(TextType.Regular, style.UiSecondaryFontColor);
            }
            if (_icon != null)
            {
                _icon.color = style.IconColor;
            }
            if (_separator != null)
            {
                _separator.color = style.IconColor.Alpha(0.5f);
            }
            if (_selectedBackground != null)
            {
                _selectedBackground.color = style.UiActivePrimary.Alpha(0.5f);
            }
        }

        /// <inheritdoc />
        public void OnPointerClick(PointerEventData eventData) => OnClicked?.Invoke();

        private static void SetActive(Component component, bool active)
        {
            if (component != null)
            {
                component.gameObject.SetActive(active);
            }
        }
    }
}
