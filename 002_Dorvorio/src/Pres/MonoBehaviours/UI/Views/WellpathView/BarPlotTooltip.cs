/*
 * Shows a fading tooltip that follows the pointer over a well's bar plot, with the well name, the
 * snapped depth, per-item values, extra data rows and an optional image. Init is called once to
 * create the row pool, pick the bounding parent, hide and theme. SetAssignedGraph binds a renderer
 * and its well. UpdateSelection rebuilds the item rows when the source or items change. Refresh
 * then fills values, sizes and positions the tooltip within the given graph bounds. Item rows and
 * other-data rows come from one shared pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Modals;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView
{
    public class BarPlotTooltip : FadeableElement
    {
        [SerializeField] TMP_Text _wellLabel;
        [SerializeField] TMP_Text _depthLabel;
        [SerializeField] TMP_Text _fractionLabel;
        [Space]
        [SerializeField] RectTransform _dataContainer;
        [SerializeField] RectTransform _imageContainer;
        [Space]
        [SerializeField] RectTransform _plotItemsLayout;
        [SerializeField] RectTransform _otherDataLayout;
        [Space]
        [SerializeField] Image _background;
        [SerializeField] Image _arrow;
        [SerializeField] Image _headerBorder;
        [SerializeField] Image _otherRowsBorder;
        [Space]
        [SerializeField] ImageFitter _image;
        [Space]
        [SerializeField] BarPlotInfoRow _barPlotInfoRowPrefab;
        
        /// <summary>
        /// Snapped depth from the latest tooltip model, valid after a Refresh that got past the
        /// well and content check.
        /// </summary>
        public float SnappedPointerLogDepth { get; private set; }
        public FloatRange SnappedPointerLogDepthRange { get; private set; }
        public WellpathViewer.DepthType SnappedDepthType { get; private set; }

        RectTransform _keepInside;
        WellViewBarPlotRenderer _renderer;
        RectTransform _followGraph;
        /// <summary>
        /// Holds one row per selected item, keyed by item. Refresh looks each selected item up
        /// here, so every selected item needs an entry.
        /// </summary>
        readonly Dictionary<IPlotItem, BarPlotInfoRow> _itemRows = new Dictionary<IPlotItem, BarPlotInfoRow>();
        /// <summary>
        /// Holds rows for the model's OtherData, kept in index order.
        /// </summary>
        readonly List<BarPlotInfoRow> _otherRows = new List<BarPlotInfoRow>();
        /// <summary>
        /// Pool-made rows are created under the plot items layout and themed once, with the
        /// application style, when created.
        /// </summary>
        Pool<BarPlotInfoRow> _rowPool;

        WellpathViewer _well;
        PlotSource _source;
        IPlotItem[] _selection;
        object _parameters;
        int _selectionCount;
        /// <summary>
        /// Set in UpdateSelection. It is true for Lithology logs, a non-empty selection or
        /// single-item sources, and Refresh does nothing while it is false.
        /// </summary>
        bool _hasContent;
        bool _isActiveByBounds;
        /// <summary>
        /// True when the selected items use more than one unit type. Each row then shows its own
        /// unit instead of the shared fraction label.
        /// </summary>
        bool _showSeparateUnits;
        Tweener _tweener;

        /// <summary>
        /// Widths in pixels. The image width is added to the data width unless the model overrides
        /// the total.
        /// </summary>
        float _imageWidth = 96f;
        float _dataWidth = 130f;

        public RectTransform RectTr => _rectTr ?? (_rectTr = gameObject.GetComponent<RectTransform>());
        RectTransform _rectTr;
        
        public void Init()
        {
            // Once the pool exists, later Init calls return at once.
            if (_rowPool != null)
                return;

            _rowPool = new Pool<BarPlotInfoRow>(() =>
            {
                var row = Instantiate(_barPlotInfoRowPrefab, _plotItemsLayout);
                row.SetTheme(ApplicationSettings.Theme.UiStyle);
                return row;
            }, b => { }, b => b.gameObject.SetActive(false));
            
            // The parent's rect is the area the tooltip is clamped into while it moves.
            _keepInside = transform.parent.RectTr();
            HideImmediate();
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }
        
        public void SetTheme(IUiStyle style)
        {
            _wellLabel.StyleText(TextType.Menu);
            _depthLabel.StyleText(TextType.Regular);
            _fractionLabel.StyleText(TextType.Regular);

            _background.color = style.UiDark;
            _arrow.color = style.UiDark;
            // Both borders use the icon colour at half alpha.
            _headerBorder.color = style.IconColor.Alpha(0.5f);
            _otherRowsBorder.color = style.IconColor.Alpha(0.5f);

            foreach (var row in _itemRows.Values)
                row.SetTheme(style);
            
            foreach (var row in _otherRows)
                row.SetTheme(style);
        }

        public void DisableAndReset()
        {
            SetVisible(false);
            // With _well cleared, Refresh does nothing until SetAssignedGraph binds a graph that
            // has a well.
            _well = null;
        }
        
        public void SetAssignedGraph(WellViewBarPlotRenderer graph)
        {
            _well = graph.Well;
            // A graph without a well leaves the earlier renderer and label in place, and Refresh
            // stays inactive.
            if (_well == null) return;
            
            _renderer = graph;
            _followGraph = graph.RectTr;
            _wellLabel.text = graph.Well.Wellbore.Name;
        }

        public void UpdateSelection(PlotSource source, IPlotItem[] items, object sourceParameters)
        {
            // Source types that have a single plot item replace the passed items with that item,
            // so exactly one row is built.
            if (PlotUtility.HasSinglePlotItem(source.ItemType))
            {
                var singleItem = PlotUtility.GetSinglePlotItem(source.ItemType);
                items = new [] { singleItem };
            }
            _source = source;
            _selection = items;
            _parameters = sourceParameters;

            _selection = items;
            _selectionCount = items?.Length ?? 0;
            _hasContent = source.FileData.Type == Dorvorio.Models.WellLogs.LogType.Lithology ||
                          items.HasContent() ||
                          PlotUtility.HasSinglePlotItem(source.ItemType);

            if (_hasContent)
            {
                // The shared unit label is considered only for sources that are neither Lithology
                // nor ratio elements.
                var showFraction = _source.FileData.Type != Dorvorio.Models.WellLogs.LogType.Lithology && !(_source.ItemType == PlotItemType.RatioElement);
                if (showFraction)
                {
                    // If every selected item has the same unit type, the label shows that symbol.
                    // Two different types hide the label and make each row show its own unit
                    // instead.
                    var distinctUnitTypes = items.Select(i => _well.GetUnitType(source, i)).Distinct().ToArray();
                    _showSeparateUnits = distinctUnitTypes.Length > 1;
                    showFraction = !_showSeparateUnits;
                    _fractionLabel.gameObject.SetActive(distinctUnitTypes.HasContent() && showFraction);
                    if (showFraction)
                        _fractionLabel.text = distinctUnitTypes.First().Symbol();
                }
                else
                {
                    _fractionLabel.gameObject.SetActive(false);
                }
            }

            SetVisible(_hasContent);
            _source = source;

            // All current rows go back to the pool before the map is cleared. Rows are then taken
            // in selection order; a duplicate item would make Dictionary.Add throw.
            foreach (var row in _itemRows.Values)
                _rowPool.Return(row);
            
            _itemRows.Clear();
            var hasItems = items.HasContent();
            if (_hasContent && hasItems)
            {
                foreach (var item in items)
                {
                    var row = _rowPool.Get();
                    // Pooled rows may last have sat under the other-data layout, so each is moved
                    // back under the plot items layout.
                    row.RectTr().SetParent(_plotItemsLayout);
                    
                    _itemRows.Add(item, row);
                }
            }
        }

        public void Refresh(RectBounds graphBounds)
        {
            if (_well != null && _hasContent)
            {
                var pointerDepth = _well.GetUtmDepthAtPointer();
                WellpathViewer.TooltipModel<IPlotItem> tooltipModel;
                // A failure is logged with the exception text and then rethrown, so the caller
                // still gets it.
                try
                {
                    tooltipModel = _well.GetTooltipModel(_source, pointerDepth, _selection, _parameters);
                }
                catch (Exception e)
                {
                    Debug.LogError($"Failed getting tooltip model. {e}");
                    throw;
                }
                
            
                SnappedDepthType = tooltipModel.DepthType;
                SnappedPointerLogDepth = tooltipModel.Depth;
                SnappedPointerLogDepthRange = tooltipModel.DepthRange;

                // Depths are shown without sign. For example, a range from -1200 to -1210 reads
                // "1210 m - 1200 m".
                switch (SnappedDepthType)
                {
                    case WellpathViewer.DepthType.Point:
                        _depthLabel.text = $"{Mathf.Abs(SnappedPointerLogDepth)} m";
                        break;
                    case WellpathViewer.DepthType.Range:
                        _depthLabel.text =
                            $"{Mathf.Abs(SnappedPointerLogDepthRange.To)} m - {Mathf.Abs(SnappedPointerLogDepthRange.From)} m";
                        break;
                    default:
                        // Any other depth type throws.
                        throw new ArgumentOutOfRangeException();
                }
                
                // The tooltip stays shown only while the mouse's screen y lies between the graph's
                // bottom and top.
                var inYBounds = new FloatRange(graphBounds.Bottom, graphBounds.Top).Includes(UnityEngine.Input.mousePosition.y);
                _isActiveByBounds = inYBounds;

                SetVisible(_isActiveByBounds);
                if (!_isActiveByBounds)
                    return;
                
                // The width is set before the layout rebuild, so the content height is measured at
                // the final width.
                SetWidth(tooltipModel.OverrideContainerWidth, tooltipModel.ImageCollection, tooltipModel.ImageIndex);

                // Opens the lightbox only on a left release that was not a drag, when the model
                // has images and the pointer depth lies inside the snapped range.
                var isValidClick = tooltipModel.ImageCollection != null && InputHandler.IsNonDrag && 
                                   InputHandler.Input.MouseLeft.IsJustReleased && 
                                   tooltipModel.DepthRange.Includes(pointerDepth);
                if (isValidClick)
                {
                    var modal = AppManagers.UiManager.Instance.Modals.GetModal<LightboxModal>();
                    modal.SetSlideshow(tooltipModel.ImageCollection, 0);
                    modal.SetImageIndex(tooltipModel.ImageIndex);
                }
                
                var hasSelectionContent = _selection.HasContent();
                if (hasSelectionContent)
                {
                    foreach (var item in _selection)
                    {
                        // The lookups need a row per item from UpdateSelection and a value per
                        // item in the model. The unit is appended when units differ or for ratio
                        // elements.
                        _itemRows[item].SetContent(item, _well.GetDisplayName(_source, item), 
                                                   _well.GetUnitType(_source, item),
                                                   tooltipModel.Values[item],
                                                   _showSeparateUnits || (_source.ItemType == PlotItemType.RatioElement));
                    }
                }

                var hasOtherData = tooltipModel.OtherData != null && tooltipModel.OtherData.Length > 0;
                // The separator shows only when both item rows and other-data rows are present.
                _otherRowsBorder.gameObject.SetActive(hasOtherData && hasSelectionContent);
                // Row counts are matched before filling, because the loop below indexes _otherRows
                // by position.
                SetOtherDataRowCount(tooltipModel.OtherData?.Length ?? 0);
                
                if (hasOtherData)
                {
                    for (int i = 0; i < tooltipModel.OtherData.Length; i++)
                        _otherRows[i].SetContent(tooltipModel.OtherData[i]);
                }

                // The target y comes from the snapped depth, so the arrow points at the snapped
                // sample rather than the raw pointer.
                var y = CameraManager.Instance.WellpathCamera.UtmDepthToScreenPosition(SnappedPointerLogDepth);

                LayoutRebuilder.ForceRebuildLayoutImmediate(_dataContainer);
                // The height is the larger of the data height and the image container width. For
                // example, 80 px of data beside a 96 px image gives 96.
                RectTr.SetDeltaHeight(Mathf.Max(_dataContainer.Height(), _imageContainer.Width()));

                // Killing the previous tween leaves one animation moving the tooltip; the new one
                // starts from the arrow's current y.
                _tweener?.Kill();
                _tweener = DOTween.To(() => _arrow.rectTransform.position.y, x =>
                {
                    // x is pinned 5 px left of the graph, and each tween step clamps the tooltip
                    // inside _keepInside.
                    RectTr.position = new Vector2(_followGraph.position.x - 5f, x);
                    RectTr.KeepInBounds(_keepInside, true);
                }, y, DefaultTransitionTime);
                _renderer.UpdatePointerIndicator();
            }
        }

        void SetOtherDataRowCount(int count)
        {
            var active = count > 0;
            _otherDataLayout.gameObject.SetActive(active);
            // An unchanged count reuses the existing rows. Otherwise every row is returned and a
            // fresh set is taken.
            if (_otherRows.Count == count)
                return;
            
            _otherRows.ReturnToPoolAndClear(_rowPool);
            
            if (active)
            {
                for (int i = 0; i < count; i++)
                {
                    var row = _rowPool.Get();
                    row.RectTr().SetParent(_otherDataLayout);
                    _otherRows.Add(row);
                }
            }
        }

        void SetWidth(float? overrideWidth, ImageCollectionLoader images, int imageIndex)
        {
            var hasImages = images != null;
            _imageContainer.gameObject.SetActive(hasImages);
            var imageWidth = hasImages ? _imageWidth : 0;
            // An override width wins. Otherwise the width is 130 + 96 = 226 with images, or 130
            // without them.
            RectTr.SetDeltaWidth(overrideWidth.HasValue ? overrideWidth.Value : _dataWidth + imageWidth);
            _imageContainer.SetDeltaWidth(imageWidth);
            // Offsetting the data container by the image width places the data to the right of the
            // image.
            _dataContainer.offsetMin = Vector2.right * imageWidth;

            if (hasImages)
            {
                // The sprite is cleared first so a previous image never shows; it stays empty if
                // no sprite is found for imageIndex, and the callback sets it once loaded.
                _image.Sprite = null;
                if (images.TryGetUrlSprite(imageIndex, out var img))
                    img.GetSprite(sprite => _image.Sprite = sprite, Dorvorio.Pres.MonoBehaviours.UI.Popups.Resolution.Medium);
            }
        }
    }
}
