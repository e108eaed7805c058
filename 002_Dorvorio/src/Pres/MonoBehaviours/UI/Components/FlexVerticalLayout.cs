/*
 * Places child RectTransforms left to right in rows, starts a new row when the next child would
 * pass the right bound, and sizes its own height, and optionally its width, to the result.
 * SetChildren and SetChildrenAuto register the children, anchor each to the top-left corner and
 * derive a shared row height. Property setters rebuild at once. SetLayoutDirty, OnEnable and
 * dimension changes defer the rebuild to the next frame through InputHandler, keyed by this
 * object's instance id. OnHeightChanged reports the new height when it changes, or the padding
 * height when there are no children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Utils;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    /// <summary>
    /// A layout for dynamically wrapping child elements in row orientation. <br/>
    /// wraps row entries depending on width, and calls <see cref="OnHeightChanged"/> on every update
    /// </summary>
    public class FlexVerticalLayout : MonoBehaviour
    {
        /// <summary>
        /// A single list shared by every instance, holding the children of the row being built so
        /// the row can be centered; it is cleared at each row break and at the end of a rebuild.
        /// </summary>
        private static readonly List<RectTransform> _rowCache = new List<RectTransform>();

        public enum WrapOption
        {
            WrapByParentWidth,
            SingleRow
        }

        private RectTransform _rectTr;

        public RectTransform RectTr => _rectTr ?? (_rectTr = gameObject
                                          .GetComponent<RectTransform>());

        [SerializeField] private float _minHeight = 24;

        public float MinHeight
        {
            get => _minHeight;
            set
            {
                _minHeight = value;
                RebuildLayout();
            }
        }

        [SerializeField] private float _minWidth;

        public float MinWidth
        {
            get => _minWidth;
            set
            {
                _minWidth = value;
                RebuildLayout();
            }
        }

        private bool _useFitWidth;
        private float _maxWidth;
        /// <summary>
        /// Falls back to MinWidth while the rect has zero width.
        /// </summary>
        private float Width => RectTr.Width() != 0
            ? RectTr.Width()
            : MinWidth;

        /// <summary>
        /// In fit-width mode, wrapping uses maxWidth (9999 when omitted) instead of the current
        /// width, and each rebuild sets this width to the widest row.
        /// </summary>
        public void SetUseFitWidth(bool fit, float? maxWidth = null)
        {
            _useFitWidth = fit;
            _maxWidth = maxWidth ?? 9999;
        }

        [SerializeField] private float? _forceItemItemHeight;

        /// <summary>
        /// Setting a non-null value also replaces the shared row height at once; setting null keeps
        /// the previous shared height until SetChildren runs again.
        /// </summary>
        public float? ForceItemHeight
        {
            get => _forceItemItemHeight;
            set
            {
                if (value != null)
                    _childHeight = value.Value;

                _forceItemItemHeight = value;
                RebuildLayout();
            }
        }

        [SerializeField] private RectOffset _padding = new RectOffset();

        public RectOffset Padding
        {
            get => _padding;
            set
            {
                _padding = value;
                RebuildLayout();
            }
        }

        [SerializeField] private Vector2 _spacing;

        public Vector2 Spacing
        {
            get => _spacing;
            set
            {
                _spacing = value;
                RebuildLayout();
            }
        }

        [SerializeField] private FlexLayoutAlignment _alignment;
        [SerializeField] private WrapOption _wrap;

        public FlexLayoutAlignment Align
        {
            get => _alignment;
            set
            {
                _alignment = value;
                RebuildLayout();
            }
        }

        public WrapOption Wrap
        {
            get => _wrap;
            set
            {
                _wrap = value;
                RebuildLayout();
            }
        }

        public int RowCount { get; private set; }

        public Action<float> OnHeightChanged;

        /// <summary>
        /// Right edge a child may reach before it wraps, already reduced by the right padding.
        /// </summary>
        private float BoundMaxX => (_useFitWidth ? _maxWidth : Width) - Padding.right;

        private RectTransform[] _children;
        private int Count => _children?.Length ?? 0;
        private float _childHeight;
        private bool HasContent => Count > 0;
        private bool _hasLayoutItem;
        /// <summary>
        /// Relies on Unity's equality of destroyed objects with null.
        /// </summary>
        private bool IsDestroyed => RectTr == null;
        private bool _isRebuilding;

        /// <summary>
        /// Takes the direct children in transform order.
        /// </summary>
        public void SetChildrenAuto(bool refreshLayout = true) => SetChildren(
            transform.Children().Cast<RectTransform>().ToArray(), refreshLayout);

        /// <summary>
        /// With immediate set, the layout is rebuilt at once instead of on the next frame.
        /// </summary>
        public void SetChildren(RectTransform[] children, bool refreshLayout = true, bool immediate = false)
        {
            // The shared height is the forced item height if set, otherwise the height of the
            // first child without a FlexVerticalLayoutItem; if every child has one and no height
            // is forced, it is 0.
            _children = children;
            var forceItemHeight = _forceItemItemHeight;
            _hasLayoutItem = false;
            if (HasContent)
            {
                foreach (var child in children)
                {
                    child.SetAnchors(Vector2.up);
                    if (child.GetComponent<FlexVerticalLayoutItem>())
                    {
                        _hasLayoutItem = true;
                        continue;
                    }

                    if (forceItemHeight == null)
                        forceItemHeight = child.rect.height;
                }
            }

            _childHeight = forceItemHeight ?? 0;
            // The immediate flag takes precedence over refreshLayout.
            if (immediate)
                RebuildLayout();
            else if (refreshLayout)
                SetLayoutDirty();
        }

        public void SetLayoutDirty()
        {
            if (IsDestroyed)
                return;

            // Uses a key built from this object's instance id, so repeated requests from one
            // layout share the same key.
            InputHandler.Instance.CallNextFrameId($"{gameObject.GetInstanceID()}_FlexLayout", RebuildLayout);
        }

        private void RebuildLayout()
        {
            // A disabled layout skips the rebuild; OnEnable schedules a new one.
            if (IsDestroyed || !enabled)
                return;

            // Prevents the resizing done here from scheduling another rebuild through
            // OnRectTransformDimensionsChange.
            _isRebuilding = true;

            // Height before rebuilding, used to detect a change
            var initHeight = RectTr.sizeDelta.y;

            // Padding height if empty
            if (!HasContent)
            {
                var emptyHeight = Padding.top + Padding.bottom;
                RectTr.SetDeltaHeight(emptyHeight);
                OnHeightChanged?.Invoke(emptyHeight);
                _isRebuilding = false;
                return;
            }

            // Build Height as max possible height
            var buildHeight = _childHeight + Padding.top + Padding.bottom;
            RowCount = 1;
            float nextX = Padding.left, nextY = -Padding.top;
            var contentWidth = 0f;

            // Children whose LayoutElement ignores layout are left out, and the rest are placed by
            // sibling index rather than array order.
            var childrenOrdered = _children.Where(rt =>
                {
                    var layoutElement = rt.GetComponent<LayoutElement>();
                    if (!layoutElement)
                        return true;

                    return !layoutElement.ignoreLayout;
                })
                .OrderBy(c => c.GetSiblingIndex())
                .ToArray();

            var forceItemHeight = ForceItemHeight != null;
            var forcedItemHeight = ForceItemHeight ?? 0;

            // Use to update child heights based on current settings
            float GetChildHeight(RectTransform child)
            {
                // Without any FlexVerticalLayoutItem, every child uses the shared height.
                if (!_hasLayoutItem || !child)
                    return _childHeight; // All same height

                // A forced height is written to the child first, so a CustomHeight item then
                // reports that height.
                if (forceItemHeight) // Height is set to max, and then fit width
                    child.SetDeltaHeight(forcedItemHeight);

                var layoutItem = child.GetComponent<FlexVerticalLayoutItem>();
                if (layoutItem && layoutItem.CustomHeight)
                    return child.rect.height;

                return _childHeight;
            }

            void ApplyRowAlignment()
            {
                switch (Align)
                {
                    case FlexLayoutAlignment.Left:
                        break;
                    case FlexLayoutAlignment.Center:
                        // Example: width 200, right padding 0 and a row ending at nextX 140 (which
                        // already includes one trailing Spacing.x) shift the row's children right
                        // by 30.
                        var rightOver = (Width - Padding.right) - nextX;
                        var pushRight = rightOver / 2;
                        foreach (var child in _rowCache)
                            child.anchoredPosition += Vector2.right * pushRight;

                        break;
                    default:
                        // Any alignment other than Left or Center throws.
                        throw new ArgumentOutOfRangeException();
                }
            }

            void NextRow(int firstChildIndex)
            {
                ApplyRowAlignment();

                RowCount++;
                // The new row's height comes from its first child, while the Y step uses the
                // height of the child just before it, with the index clamped at 0.
                var nextRowHeight = GetChildHeight(childrenOrdered[firstChildIndex]);
                buildHeight += nextRowHeight;
                nextX = Padding.left;
                nextY -= GetChildHeight(childrenOrdered[Mathf.Max(0, firstChildIndex - 1)]) + Spacing.y;
                _rowCache.Clear();
            }

            for (var i = 0; i < childrenOrdered.Length; i++)
            {
                var child = childrenOrdered[i];
                if (!child.gameObject.activeSelf)
                    continue;

                if (child.gameObject.name == "Arrow") 
                    Debug.Log("moving Arrow");
                // fix sizes to fit width
                LayoutRebuilder.ForceRebuildLayoutImmediate(child);
                var childWidth = child.Width();
                var fillWholeRow = _hasLayoutItem
                                   && child.GetComponent<FlexVerticalLayoutItem>()?.FillWholeRow == true;

                bool WrapRow()
                {
                    // The first child never wraps, SingleRow never wraps, and a FillWholeRow child
                    // always starts a new row.
                    if (i == 0)
                        return false;

                    if (_wrap == WrapOption.SingleRow)
                        return false;

                    if (fillWholeRow)
                        return true;

                    return nextX + childWidth > BoundMaxX;
                }

                // A FillWholeRow child is set to the inner width, so the next child normally
                // passes the bound and wraps.
                if (fillWholeRow)
                    child.SetDeltaWidth(RectTr.Width() - Padding.left - Padding.right);
                if (WrapRow())
                    NextRow(i);
                _rowCache.Add(child);
                // The pivot is set to top-left for a moment, so anchoredPosition places the
                // child's top-left corner at (nextX, nextY); SetPivot then restores the previous
                // pivot.
                var childPivot = child.pivot;
                child.pivot = Vector2.up;
                child.anchoredPosition = new Vector2(nextX, nextY);
                child.SetPivot(childPivot);
                nextX += childWidth + Spacing.x;
                // contentWidth includes the trailing Spacing.x of the widest row.
                contentWidth = Mathf.Max(contentWidth, nextX);
            }

            // Example: 3 rows with child height 20, padding 5 top and 5 bottom and spacing.y 4
            // give 20+10+20+20 = 70, plus 2*4, for 78.
            buildHeight += Mathf.Max(0, RowCount - 1) * Spacing.y;

            // Resize content height
            RectTr.SetDeltaHeight(Mathf.Max(buildHeight, _minHeight));
            if (_useFitWidth)
                RectTr.SetDeltaWidth(contentWidth);

            // Apply alignment on last row
            ApplyRowAlignment();
            _rowCache.Clear();

            // Trigger event
            if (!RectTr.sizeDelta.y.Equals(initHeight))
                OnHeightChanged?.Invoke(buildHeight);

            _isRebuilding = false;
        }

        [UsedImplicitly]
        private void OnEnable() => SetLayoutDirty();

        [UsedImplicitly]
        private void OnRectTransformDimensionsChange()
        {
            // Dimension changes caused by this layout's own rebuild are ignored.
            if (!_isRebuilding)
                SetLayoutDirty();
        }

        public enum FlexLayoutAlignment
        {
            Left,
            Center
        }
    }

    /// <summary>
    /// Per-child options: FillWholeRow gives the child its own row at the inner width, and
    /// CustomHeight uses the child's own rect height for its row instead of the shared height.
    /// </summary>
    public class FlexVerticalLayoutItem : MonoBehaviour
    {
        public bool FillWholeRow;
        public bool CustomHeight;
    }
}
