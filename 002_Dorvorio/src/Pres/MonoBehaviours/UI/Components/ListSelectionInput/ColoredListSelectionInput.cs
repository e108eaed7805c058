/*
 * Lays out ColorLabelPair items as pooled ColorTextItem entries, either in a FlexVerticalLayout
 * found on the same object or directly under this RectTransform, which Unity's layout system
 * rebuilds. InitLayoutRef picks the layout kind once and hands the flex layout the queued forced
 * item height and fit width, so those must be set before the first initialization. SetLayout
 * returns old items to the pool, registers new ones through the base InitLayout, applies an
 * optional initial selection, rebuilds the layout now and again through CallNextFrame, then
 * reapplies the theme. Alpha forcing and per-item tooltips are applied as each item is created.
 */
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using UnityEngine;
using UnityEngine.UI;
using ColorUtility = UnityEngine.ColorUtility;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput {
    /// <summary>
    /// List selection for color labels, which arrange the items in a custom layout of various type
    /// </summary>
    public class ColoredListSelectionInput : AbstractListSelectionInput<ColorLabelPair, ColorTextItem> {
        private enum LayoutType {
            Flex,
            Custom
        }

        [Header("Flex layout options")] public bool UseFitWidth;
        public float FitWidth;

        [Space] [SerializeField] 
        private Image _bg = default;
        [Space]
        private Pool<ColorTextItem> _itemPool;
        [SerializeField]
        private ColorTextItem _itemPrefab = default;
        private LayoutType _layoutType;
        private RectTransform _layout;
        /// <summary>
        /// Resolved lazily on first access; after that the cached reference is returned.
        /// </summary>
        private RectTransform Layout => _layout ?? InitLayoutRef();
        private FlexVerticalLayout _flexLayout;
        /// <summary>
        /// Only read by InitLayoutRef, so a height set after the layout reference exists never
        /// reaches the flex layout.
        /// </summary>
        private float? _queuedFlexLayoutForcedItemHeight;

        public void SetForcedFlexLayoutItemHeight(float height) => _queuedFlexLayoutForcedItemHeight = height;
        public bool IgnoreColorAlpha { get; set; }
        public System.Func<ColorLabelPair, ILabelPair[]> TryGetItemTooltip { get; set; }
        

        private RectTransform InitLayoutRef() {
            // A FlexVerticalLayout on this object selects the flex path; without one, items sit
            // directly under this RectTransform.
            _flexLayout = GetComponent<FlexVerticalLayout>();
            if (_flexLayout) {
                _layoutType = LayoutType.Flex;
                _layout = _flexLayout.RectTr;
                _flexLayout.ForceItemHeight = _queuedFlexLayoutForcedItemHeight;
                _flexLayout.SetUseFitWidth(UseFitWidth, FitWidth);
            } else {
                _layoutType = LayoutType.Custom;
                _layout = RectTr;
            }

            return _layout;
        }

        protected override void BaseInit2() {
            // The pool and layout reference are created only once.
            if (_itemPool != null) {
                return;
            }

            InitLayoutRef();
            // New items are instantiated under Layout; getting from the pool adds nothing because
            // GetAndInitUiItem reparents and re-inits, and released items are only deactivated
            // until RegisterItem reactivates them.
            _itemPool = new Pool<ColorTextItem>(
                () => Instantiate(_itemPrefab, Layout),
                i => { },
                i => i.gameObject.SetActive(false)
            );
        }

        public void SetLayout(ColorLabelPair[] labels, ColorLabelPair[] initialSelection = null) {
            // Current items must go back to the pool before InitLayout clears UiItems, which would
            // otherwise drop the references.
            Clear();
            InitLayout(labels);

            if (initialSelection != null) {
                // With invokeChanged false, OnSelectionChanged is not raised for the initial
                // selection.
                SetSelected(initialSelection, false);
            }

            if (_layoutType == LayoutType.Flex) {
                _flexLayout.SetChildrenAuto(true);
            }

            RebuildLayout();
            InputHandler.Instance.CallNextFrame(RebuildLayout, 1);
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        /// <summary>
        /// Gets and inits a new UI item for the color item
        /// </summary>
        protected override ColorTextItem GetAndInitUiItem(ColorLabelPair item) {
            // Example: a color with alpha 0.5 becomes the same RGB at alpha 1; Color.clear and
            // opaque colors pass through unchanged.
            if (IgnoreColorAlpha && item.Color != Color.clear && item.Color.a < 1f) {
                // Alpha is unknown, or set to some transparent value
                item = new ColorLabelPair(item.Label, item.Color.Alpha(1f));
            }

            // Pooled items may carry state from an earlier use, so Init resets text, colors and
            // selection visuals.
            var ui = _itemPool.Get().Init(item);
            ui.RectTr.SetParent(Layout);
            ui.transform.SetAsLastSibling();
            // Uses the alpha-adjusted item, so the callback sees the same color the UI shows.
            ui.TooltipInfo = TryGetItemTooltip?.Invoke(item);
            return ui;
        }

        protected override void SetTheme2(IUiStyle style) {
            if (_bg) {
                _bg.color = style.UiDark;
            }

            foreach (var ui in UiItems.Values) {
                ui.SetTheme(style);
            }
        }

        public void RebuildLayout() {
            switch (_layoutType) {
                case LayoutType.Flex:
                    // The flex layout is only marked dirty here, while the custom layout is forced
                    // to rebuild immediately.
                    _flexLayout.SetLayoutDirty();
                    break;
                case LayoutType.Custom:
                    LayoutRebuilder.ForceRebuildLayoutImmediate(Layout);
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }


        /// <summary>
        /// Clears all existing layout items, while still retaining a prefab
        /// </summary>
        public void Clear() {
            // Returns items first, since ClearRegisteredItemsAndSelection empties UiItems and
            // loses the references.
            UiItems.Values.ReturnToPool(_itemPool);
            ClearRegisteredItemsAndSelection();
        }
    }
}
