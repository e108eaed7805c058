/*
 * Builds a selectable list of labelled items on top of AbstractListSelectionInput, laid out as a
 * flex layout, a vertical list or a grid. LayoutSettings carries the chosen layout and its
 * spacing. SetLayout returns old items to a pool, removes layout groups that don't match and
 * rebuilds the items at once, but configures the layout group one frame later. GetAndInitUiItem
 * runs while items are built; it reads CurrentLayoutType and the pending settings to shape each
 * pooled item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using IconLabelPair = Dorvorio.Core.Utils.IconLabelPair;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput
{
    /// <summary>
    /// Only the fields of the chosen type are used: Flex and Grid read SpacingV2, Vertical reads
    /// Spacing and VerticalItemHeight, and only Grid reads the cell and constraint fields.
    /// </summary>
    public class LayoutSettings
    {
        /// <summary>
        /// Defaults: flex with 2×2 spacing; vertical with spacing 2 and 16-unit rows; grid with 2×2
        /// spacing, 80×16 cells and a flexible constraint.
        /// </summary>
        public static LayoutSettings FlexDefault => Flex(null, Vector2.one * 2);
        public static LayoutSettings VerticalDefault => Vertical(null, 2, 16);
        public static LayoutSettings GridDefault => Grid(null, Vector2.one * 2, new Vector2(80, 16), GridLayoutGroup.Constraint.Flexible, 0);

        public LayoutType LayoutType;
        public RectOffset Padding;
        public float Spacing;
        public Vector2 SpacingV2;
        public float VerticalItemHeight;
        public Vector2 GridCellSize;
        public GridLayoutGroup.Constraint GridConstraint;
        public int GridConstraintCount;

        public static LayoutSettings Flex(RectOffset padding, Vector2 spacingV2)
        {
            return new LayoutSettings(LayoutType.Flex, padding, 0, spacingV2);
        }
        
        public static LayoutSettings Vertical(RectOffset padding, float spacing, float itemHeight)
        {
            return new LayoutSettings(LayoutType.Vertical, padding, spacing, Vector2.zero)
            {
                VerticalItemHeight = itemHeight
            };
        }
        
        public static LayoutSettings Grid(RectOffset padding, Vector2 spacingV2, Vector2 cellSize, GridLayoutGroup.Constraint constraint, int constraintCount)
        {
            return new LayoutSettings(LayoutType.Grid, padding, 0, spacingV2)
            {
                GridCellSize = cellSize,
                GridConstraint = constraint,
                GridConstraintCount = constraintCount
            };
        }

        /// <summary>
        /// A grid without padding.
        /// </summary>
        public static LayoutSettings Grid(Vector2 spacing, Vector2 cellSize, GridLayoutGroup.Constraint constraint, int constraintCount)
        {
            return Grid(null, spacing, cellSize, constraint, constraintCount);
        }

        /// <summary>
        /// The constructor is private, so instances come only from the factory methods; a null
        /// padding becomes all zeros.
        /// </summary>
        private LayoutSettings(LayoutType layoutType, RectOffset padding, float spacing, Vector2 spacingV2)
        {
            LayoutType = layoutType;
            Padding = padding ?? new RectOffset(0, 0, 0, 0);
            Spacing = spacing;
            SpacingV2 = spacingV2;
        }
    }
    
    public class ListSelectionInput : AbstractListSelectionInput<IconLabelPair, IconTextItem>
    {
        [Header("Assign one layout type only")]
        [SerializeField] private FlexVerticalLayout _flexLayout;
        [SerializeField] private VerticalLayoutGroup _verticalLayout;
        [SerializeField] private GridLayoutGroup _gridLayout;
        
        [SerializeField, Space] private Image _bg;
        
        /// <summary>
        /// Created once in BaseInit2 and kept when the list is set up again.
        /// </summary>
        [Space] private Pool<IconTextItem> _itemPool;
        [SerializeField] private IconTextItem _itemPrefab;

        public LayoutType CurrentLayoutType { get; private set; }
        
        public bool UseFitWidth;
        public float FitWidth;
        /// <summary>
        /// When set, this picks the parent RectTransform for each item instead of this object.
        /// </summary>
        public Func<IconLabelPair, RectTransform> GetParentOverride;

        private LayoutSettings _pendingLayoutSettings;

        protected override void BaseInit2()
        {
            if (_itemPool != null)
            {
                //list is instantiated at runtime, only init pool once
                return;
            }
            
            // New items are instances of _itemPrefab under RectTr; the last delegate deactivates
            // an item.
            _itemPool = new Pool<IconTextItem>(
                () => Instantiate(_itemPrefab, RectTr), 
                delegate {},
                i => i.gameObject.SetActive(false)
            );

            // UseFitWidth and FitWidth must be set before this runs; later changes don't reach the
            // flex layout here.
            _flexLayout?.SetUseFitWidth(UseFitWidth, FitWidth);
        }

        public void SetLayout(IEnumerable<string> labels, LayoutSettings layoutSettings = null)
        {
            SetLayout(labels?.Select(l => new IconLabelPair(l)).ToArray(), layoutSettings);
        }

        public void SetLayout(IconLabelPair[] labels, LayoutSettings layoutSettings = null)
        {
            // A null argument falls back to LayoutSettings.FlexDefault.
            _pendingLayoutSettings = layoutSettings ?? LayoutSettings.FlexDefault;

            UiItems.Values.ReturnToPool(_itemPool);

            // Set now rather than in the deferred callback, because GetAndInitUiItem reads it
            // while InitLayout builds items below.
            CurrentLayoutType = _pendingLayoutSettings.LayoutType;
            
            if (_flexLayout != null) _flexLayout.enabled = _pendingLayoutSettings.LayoutType == LayoutType.Flex;
            // Unused layout groups are destroyed, not disabled. Unity removes them after the
            // current update, and the matching group is added or fetched in the next-frame
            // callback.
            if(_pendingLayoutSettings.LayoutType != LayoutType.Vertical && _verticalLayout != null) Destroy(_verticalLayout);
            if(_pendingLayoutSettings.LayoutType != LayoutType.Grid && _gridLayout != null) Destroy(_gridLayout);
            
            // The callback reads _pendingLayoutSettings when it runs, so if SetLayout is called
            // again before then, the callback applies the newer settings. The Flex case needs
            // _flexLayout to be assigned.
            InputHandler.Instance.CallNextFrame(() =>
            {
                switch (_pendingLayoutSettings.LayoutType)
                {
                    case LayoutType.Flex:
                        _flexLayout.Padding = _pendingLayoutSettings.Padding;
                        _flexLayout.Spacing = _pendingLayoutSettings.SpacingV2;
                        _flexLayout.SetChildrenAuto(true);
                        break;
                    
                    case LayoutType.Vertical:
                        _verticalLayout = gameObject.EnsureComponent<VerticalLayoutGroup>();
                        _verticalLayout.padding = _pendingLayoutSettings.Padding;
                        _verticalLayout.spacing = _pendingLayoutSettings.Spacing;
                        // Row heights come from each item's own height, set in GetAndInitUiItem,
                        // because the group does not control them.
                        _verticalLayout.childControlHeight = false;
                        break;
                    
                    case LayoutType.Grid:
                        _gridLayout = gameObject.EnsureComponent<GridLayoutGroup>();
                        _gridLayout.padding = _pendingLayoutSettings.Padding;
                        _gridLayout.spacing = _pendingLayoutSettings.SpacingV2;
                        _gridLayout.cellSize = _pendingLayoutSettings.GridCellSize;
                        _gridLayout.constraint = _pendingLayoutSettings.GridConstraint;
                        _gridLayout.constraintCount = _pendingLayoutSettings.GridConstraintCount;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(LayoutType), _pendingLayoutSettings.LayoutType, null);
                }

                // Grid cells have a fixed size, so the content size fitter is switched off only
                // for grids.
                gameObject.EnsureComponent<ContentSizeFitter>().enabled = _pendingLayoutSettings.LayoutType != LayoutType.Grid;
                RectTr.RebuildLayout();
            });

            if (labels != null)
                InitLayout(labels);
            
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }
        
        protected override IconTextItem GetAndInitUiItem(IconLabelPair item)
        {
            // The icon in the pair is not passed on; items are created with null, so they show
            // only the label.
            var newItem = _itemPool.Get().Init(null, item.Label);
            newItem.RectTr.SetParent(GetParent(item));
            // Keeps items in the order they are created.
            newItem.transform.SetAsLastSibling();
            // Needs a ContentSizeFitter on the prefab; in a grid the cells set the size instead.
            newItem.GetComponent<ContentSizeFitter>().enabled = CurrentLayoutType != LayoutType.Grid;
            
            if (CurrentLayoutType == LayoutType.Vertical)
            {
                // Pivot (0, 1) anchors each row at its top-left corner, and VerticalItemHeight
                // sets its height, which is 16 with VerticalDefault.
                newItem.RectTr.pivot = Vector2.up;
                newItem.RectTr.SetDeltaHeight(_pendingLayoutSettings.VerticalItemHeight);
            }
            
            return newItem;
        }

        private RectTransform GetParent(IconLabelPair item)
        {
            return GetParentOverride != null ? GetParentOverride(item) : RectTr;
        }

        protected override void SetTheme2(IUiStyle style)
        {
            if (_bg)
            {
                _bg.color = style.UiDark;
            }
            
            foreach (var item in UiItems.Values)
            {
                item.SetTheme(style);
            }
        }

        protected override bool MatchesSearch(IconLabelPair item, string searchText)
        {
            // Only the label is lowercased, so searchText must already be lowercase: a label "Red"
            // matches "red" but not "Red".
            return item.Label.ToLower().Contains(searchText);
        }
        
        public FlexVerticalLayout GetFlexLayout()
        {
            return _flexLayout;
        }
    
        public VerticalLayoutGroup GetVerticalLayout()
        {
            return _verticalLayout;
        }
        
        public GridLayoutGroup GetGridLayout()
        {
            return _gridLayout;
        }
        
        private RectOffset GetLayoutPadding()
        {
            // Reads the padding from the group that matches CurrentLayoutType; any other value
            // throws.
            switch (CurrentLayoutType)
            {
                case LayoutType.Flex:
                    return _flexLayout.Padding;
                case LayoutType.Vertical:
                    return _verticalLayout.padding;
                case LayoutType.Grid:
                    return _gridLayout.padding;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        private void SetLayoutPadding(RectOffset padding)
        {
            switch (CurrentLayoutType)
            {
                case LayoutType.Flex:
                    _flexLayout.Padding = padding;
                    break;
                case LayoutType.Vertical:
                    _verticalLayout.padding = padding;
                    break;
                case LayoutType.Grid:
                    _gridLayout.padding = padding;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
