/*
 * Builds a colour legend panel for one attribute of a map sub-layer. Init looks up a colour for
 * each legend value and puts values whose colour equals the fallback gray into a separate "not
 * assigned" section. It sorts both groups by name and instantiates one legend item per value under
 * the matching grid. Awake must run first, because it reads the item height, row spacing and
 * column count that the height calculation uses. A frame after Init, both scroll rects are sized
 * from their row counts, capped, and the panel layout is rebuilt; Clear and SetTheme work on the
 * items that Init tracks.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.Factories;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.Colors;
using Dorvorio.Startup;

namespace Dorvorio.Pres.MonoBehaviours.UI.Widgets.ColorLegendWidget
{
    public class ColorLegendPrefab : MonoBehaviour
    {
        [SerializeField] private TMP_Text _legendHeaderText;
        [SerializeField] private Image _border;

        /// <summary>
        /// Every item that Init creates is tracked here, so that Clear can destroy it and SetTheme
        /// can restyle it.
        /// </summary>
        private List<LabeledColorLegend> _coloredLegendItems = new List<LabeledColorLegend>();
        private List<LabeledColorLegend> _unassignedLegendItems = new List<LabeledColorLegend>();

        /// <summary>
        /// A value whose looked-up colour compares equal to this gray is treated as having no
        /// colour and goes to the unassigned section.
        /// </summary>
        private Color noColorValue = ColorManager.FallbackGrayColor.ToUnityColor();

        // For layout calculations
        [SerializeField] private float _itemHeight = 18f;
        [SerializeField] private float _rowSpacing = 8f;
        [SerializeField] private int _columnCount = 2;

        // Max heights for scroll rects
        private float _maxColorsHeight = 200f;
        /// <summary>
        /// Height caps for each scroll rect; anything beyond these heights has to be scrolled.
        /// </summary>
        private float _maxUnassignedHeight = 100f;
        public List<LabeledColorLegend> _labeledColorLegends;
        [SerializeField] private LabeledColorLegend _labeledColorLegendPrefab;
        [SerializeField] private RectTransform _colorsLayout;
        [SerializeField] private RectTransform _colorsNotAssignedLayout;
        [SerializeField] private ScrollRect _colorsScrollRect;
        [SerializeField] private ScrollRect _colorsNotAssignedScrollRect;
        [SerializeField] private GameObject _colorsNotAssignedHeader;


        public string ColorSectionName;
        public MapObjectSubLayer SubLayer;

        [SerializeField] private PlainDrawerRect _mainDrawerHeader;
        [SerializeField] private PlainDrawerRect _colorsNotAssignedDrawerHeader;

        private void Awake()
        {
            // Calculate default values if GridLayoutGroup is available
            if (_labeledColorLegendPrefab != null)
            {
                // Reading the height from the prefab's own rect keeps the row maths in step with
                // the real item size.
                _itemHeight = _labeledColorLegendPrefab.GetComponent<RectTransform>().rect.height;
            }
            else
            {
                Debug.LogWarning($"{name}: _labeledColorLegendPrefab is not assigned. Using fallback height 18f.");
                _itemHeight = 18f;
            }

            if (_colorsLayout != null)
            {
                var gridLayout = _colorsLayout.GetComponent<GridLayoutGroup>();
                if (gridLayout != null)
                {
                    _rowSpacing = gridLayout.spacing.y;
                    // Only a FixedColumnCount constraint gives a column count that can be read
                    // directly; any other constraint falls back to two columns.
                    if (gridLayout.constraint == GridLayoutGroup.Constraint.FixedColumnCount)
                    {
                        _columnCount = gridLayout.constraintCount;
                    }
                    else
                    {
                        Debug.LogWarning($"{name}: _colorsLayout GridLayoutGroup is not FixedColumnCount. Using 2 columns as fallback.");
                        _columnCount = 2;
                    }

                    // A constraintCount of zero would make the rows division in
                    // AdjustScrollRectHeightManually divide by zero.
                    if (_columnCount <= 0) _columnCount = 1;
                }
                else
                {
                    Debug.LogWarning($"{name}: _colorsLayout has no GridLayoutGroup. Using default layout values.");
                    SetDefaultLayoutValues();
                }
            }
            else
            {
                Debug.LogWarning($"{name}: _colorsLayout is not assigned. Using default layout values.");
                SetDefaultLayoutValues();
            }

        }

        /// <summary>
        /// ColorSectionName must be set before the loop below, because DetermineItemColor reads it
        /// to look up split hydrocarbon components. The tint header name only changes the displayed
        /// title, not the attribute used for lookups.
        /// </summary>
        public void Init(string attributeName, List<string> legendValues, MapObjectSubLayer subLayer, string tintHeaderName = null)
        {
            SubLayer = subLayer;

            _legendHeaderText.text = tintHeaderName ?? attributeName;
            ColorSectionName = attributeName;
            _mainDrawerHeader.Init(tintHeaderName ?? attributeName, true);

            _colorsNotAssignedDrawerHeader.Init("Not assigned colors", false);

            // Clearing first stops a repeated Init from stacking new items on top of the old ones.
            Clear();

            var clItems = new List<NamedColor>();
            var unassignedItems = new List<NamedColor>();
            // This gray is applied only to split hydrocarbon items and Theme items; other values
            // keep their looked-up colour.
            var defaultCol = Color.gray;
            foreach (var legendValue in legendValues)
            {
                var colorItem = DetermineItemColor(attributeName, legendValue, defaultCol);
                if (colorItem.Color != noColorValue)
                {
                    clItems.Add(colorItem);
                }
                else
                {
                    unassignedItems.Add(colorItem);
                }
            }
            // Both sections are ordered by name, ignoring case, so "gas" and "Gas" sort together
            // no matter how the values arrive.
            clItems.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
            unassignedItems.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));

            // Populate main legend with a GridLayout
            foreach (var item in clItems)
            {
                var itemObj = Instantiate(_labeledColorLegendPrefab, _colorsLayout);
                itemObj.Init(item);
                _coloredLegendItems.Add(itemObj);
            }

            // Populate unassigned legend with a GridLayout
            foreach (var item in unassignedItems)
            {
                var itemObj = Instantiate(_labeledColorLegendPrefab, _colorsNotAssignedLayout);
                itemObj.Init(item);
                _unassignedLegendItems.Add(itemObj);
            }

            // The unassigned grid and its header are shown only when at least one value fell back
            // to the no-colour gray.
            var hasUnassignedItems = unassignedItems.Count > 0;

            // Manage header visibility
            _colorsNotAssignedLayout.gameObject.SetActive(hasUnassignedItems);
            if (_colorsNotAssignedHeader != null)
            {
                _colorsNotAssignedHeader.SetActive(hasUnassignedItems);
            }


            // Delay layout adjustment until layout updates
            InputHandler.Instance.CallNextFrame(UpdateScrollRectHeights);

            // New items are created unstyled, so the current application style is applied after
            // they all exist.
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        /// <summary>
        /// Starts from the colour stored for this attribute and value, then overrides it for two
        /// cases. For "Hydrocarbon type" values containing "/" or "AND", the name joins the first
        /// two split parts with a slash, and the item gets one stripe colour per component, each
        /// looked up in lower case under ColorSectionName. For the "Theme" attribute, the item
        /// keeps its original value as its name and takes the default colour.
        /// </summary>
        private NamedColor DetermineItemColor(string attributeName, string value, Color defaultColor)
        {
            RGB legendColor = ColorManager.Instance.GetColor(attributeName, value);
            NamedColor item = new NamedColor(value, legendColor.ToUnityColor());
            string val = value.ToUpper();

            // Handle hydrocarbon type split
            var colModel = ColorManager.Instance.ColorAttributeName(attributeName);
            // The value is upper-cased first, so "oil and gas" matches the "AND" check.
            if (colModel == "Hydrocarbon type" && (val.Contains("/") || val.Contains("AND")))
            {
                string[] splitValues = MaterialFactory.SplitHcTypeToComponents(val);
                item = new NamedColor(splitValues[0].ToUpper() + '/' + splitValues[1].ToUpper(), defaultColor);
                var hcTypeComponents = MaterialFactory.HcTypeToComponents(val);
                var colors = new Color[hcTypeComponents.Length];
                for (int i = 0; i < hcTypeComponents.Length; i++)
                {
                    colors[i] = ColorManager.Instance.GetColor(ColorSectionName, hcTypeComponents[i].ToLower()).ToUnityColor();
                }
                item.StrippedColor = colors;
            }

            // Handle theme special case
            if (string.Equals(attributeName, "Theme"))
            {
                item = new NamedColor(value, defaultColor);
            }

            return item;
        }

        /// <summary>
        /// Used when no GridLayoutGroup can be read; an item height already taken from the prefab
        /// is kept unless it is zero.
        /// </summary>
        private void SetDefaultLayoutValues()
        {
            _rowSpacing = 8f;
            _columnCount = 2;
            if (_itemHeight == 0f)
            {
                _itemHeight = 18f; // Fallback if item height unavailable
            }
        }

        /// <summary>
        /// Runs a frame after Init, once the newly instantiated items have gone through layout.
        /// </summary>
        private void UpdateScrollRectHeights()
        {
            // Main colors
            AdjustScrollRectHeightManually(_colorsScrollRect, _coloredLegendItems.Count, _itemHeight, _rowSpacing, _columnCount, _maxColorsHeight);

            // Unassigned colors
            if (_colorsNotAssignedHeader != null && _colorsNotAssignedHeader.activeSelf)
            {
                // The unassigned section's height follows the header's active state, which Init
                // sets from whether any unassigned items exist.
                AdjustScrollRectHeightManually(_colorsNotAssignedScrollRect, _unassignedLegendItems.Count, _itemHeight, _rowSpacing, _columnCount, _maxUnassignedHeight);
            }
            else
            {
                // Hide or set height to 0 if header is inactive
                AdjustScrollRectHeightManually(_colorsNotAssignedScrollRect, 0, 0f, 0f, 0, 0f);
            }

            // Force entire layout rebuild if necessary
            LayoutRebuilder.ForceRebuildLayoutImmediate(this.RectTr());
        }

        /// <summary>
        /// Rows are the item count divided by columns, rounded up; spacing is added only between
        /// rows, and the total is capped at maxHeight. For example, 5 items in 2 columns with
        /// height 18 and spacing 8 give 3 rows: 3·18 + 2·8 = 70, which stays under a cap of 200. 30
        /// items give 15 rows, 270 + 112 = 382, so the height is clamped to 200.
        /// </summary>
        private void AdjustScrollRectHeightManually(ScrollRect scrollRect, int itemCount, float itemHeight, float rowSpacing, int columns, float maxHeight)
        {
            if (scrollRect == null) return;

            var rect = scrollRect.GetComponent<RectTransform>();
            if (itemCount == 0)
            {
                // The zero-item case returns before the division, so a columns value of zero is
                // never used for an empty section.
                rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0);
                return;
            }

            int rows = Mathf.CeilToInt((float)itemCount / columns);
            float desiredHeight = rows * itemHeight + Mathf.Max(0, (rows - 1)) * rowSpacing;
            float clampedHeight = Mathf.Min(desiredHeight, maxHeight);
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, clampedHeight);
        }

        public void SetTheme(IUiStyle style)
        {
            if (_legendHeaderText != null)
            {
                // The header text is null-checked here, but the scroll rects, drawer headers and
                // border below are used without a check.
                _legendHeaderText.StyleText(TextType.Header3, style.UiMainFontColor);
            }

            foreach (var item in _coloredLegendItems)
            {
                item.SetTheme(style);
            }

            foreach (var item in _unassignedLegendItems)
            {
                item.SetTheme(style);
            }
            _colorsScrollRect.StyleScrollRect(style);
            _colorsNotAssignedScrollRect.StyleScrollRect(style);
            _colorsNotAssignedDrawerHeader.SetTheme(style);
            _mainDrawerHeader.SetTheme(style);
            // The border uses the icon colour at half opacity.
            _border.color = style.IconColor.Alpha(0.5f);
        }

        /// <summary>
        /// Unity's Destroy removes the objects at the end of the frame, but the lists are emptied
        /// at once. That means the counts read by UpdateScrollRectHeights include only the items
        /// from the latest Init.
        /// </summary>
        public void Clear()
        {
            // Destroy legend items
            foreach (var item in _coloredLegendItems)
            {
                Destroy(item.gameObject);
            }
            _coloredLegendItems.Clear();

            foreach (var item in _unassignedLegendItems)
            {
                Destroy(item.gameObject);
            }
            _unassignedLegendItems.Clear();
        }
    }
}
