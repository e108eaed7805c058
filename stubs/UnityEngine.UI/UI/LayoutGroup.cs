// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.EventSystems), written from this project's calls.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Base of the layout groups: collects the active children that take part, sums their sizes,
    /// and places them in its rect by padding and alignment.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        [SerializeField]
        protected RectOffset m_Padding = new RectOffset();

        [SerializeField]
        protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        private RectTransform m_Rect;
        private readonly List<RectTransform> m_RectChildren = new List<RectTransform>();
        private Vector2 m_TotalMinSize = Vector2.zero;
        private Vector2 m_TotalPreferredSize = Vector2.zero;
        private Vector2 m_TotalFlexibleSize = Vector2.zero;

        /// <summary>Padding inside the rect.</summary>
        public RectOffset padding
        {
            get => m_Padding;
            set
            {
                m_Padding = value;
                SetDirty();
            }
        }

        /// <summary>Alignment of the children in the free space.</summary>
        public TextAnchor childAlignment
        {
            get => m_ChildAlignment;
            set
            {
                if (m_ChildAlignment == value)
                {
                    return;
                }

                m_ChildAlignment = value;
                SetDirty();
            }
        }

        /// <summary>The RectTransform.</summary>
        protected RectTransform rectTransform => m_Rect != null ? m_Rect : (m_Rect = GetComponent<RectTransform>());

        /// <summary>The children that take part in the layout.</summary>
        protected List<RectTransform> rectChildren => m_RectChildren;

        /// <summary>Collects the children that take part.</summary>
        public virtual void CalculateLayoutInputHorizontal()
        {
            m_RectChildren.Clear();
            for (int i = 0; i < rectTransform.childCount; i++)
            {
                var rect = rectTransform.GetChild(i) as RectTransform;
                if (rect == null || !rect.gameObject.activeInHierarchy)
                {
                    continue;
                }

                bool ignore = false;
                foreach (var c in rect.GetComponents<Component>())
                {
                    // Here a single enabled ILayoutIgnorer that reports ignoreLayout true drops
                    // the child, and disabled Behaviours are not asked. Unity instead keeps the
                    // child as soon as any of its ILayoutIgnorer components reports false, so a
                    // child with one true and one false ignorer stays in Unity's layout but leaves
                    // this one.
                    if (c is ILayoutIgnorer ignorer && (!(c is Behaviour b) || b.enabled) && ignorer.ignoreLayout)
                    {
                        ignore = true;
                        break;
                    }
                }

                if (!ignore)
                {
                    m_RectChildren.Add(rect);
                }
            }
        }

        /// <inheritdoc />
        public abstract void CalculateLayoutInputVertical();

        /// <inheritdoc />
        public virtual float minWidth => GetTotalMinSize(0);

        /// <inheritdoc />
        public virtual float preferredWidth => GetTotalPreferredSize(0);

        /// <inheritdoc />
        public virtual float flexibleWidth => GetTotalFlexibleSize(0);

        /// <inheritdoc />
        public virtual float minHeight => GetTotalMinSize(1);

        /// <inheritdoc />
        public virtual float preferredHeight => GetTotalPreferredSize(1);

        /// <inheritdoc />
        public virtual float flexibleHeight => GetTotalFlexibleSize(1);

        /// <inheritdoc />
        public virtual int layoutPriority => 0;

        /// <inheritdoc />
        public abstract void SetLayoutHorizontal();

        /// <inheritdoc />
        public abstract void SetLayoutVertical();

        /// <summary>Total minimum size on an axis.</summary>
        protected float GetTotalMinSize(int axis) => m_TotalMinSize[axis];

        /// <summary>Total preferred size on an axis.</summary>
        protected float GetTotalPreferredSize(int axis) => m_TotalPreferredSize[axis];

        /// <summary>Total flexible size on an axis.</summary>
        protected float GetTotalFlexibleSize(int axis) => m_TotalFlexibleSize[axis];

        /// <summary>Where the children start on an axis, given the space they need.</summary>
        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            float requiredSpace = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
            float availableSpace = rectTransform.rect.size[axis];
            float surplusSpace = availableSpace - requiredSpace;
            float alignmentOnAxis = GetAlignmentOnAxis(axis);
            return (axis == 0 ? padding.left : padding.top) + surplusSpace * alignmentOnAxis;
        }

        /// <summary>0, 0.5 or 1 for the alignment on an axis.</summary>
        protected float GetAlignmentOnAxis(int axis)
        {
            if (axis == 0)
            {
                return ((int)childAlignment % 3) * 0.5f;
            }

            return ((int)childAlignment / 3) * 0.5f;
        }

        /// <summary>Stores the totals of an axis.</summary>
        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            m_TotalMinSize[axis] = totalMin;
            m_TotalPreferredSize[axis] = totalPreferred;
            m_TotalFlexibleSize[axis] = totalFlexible;
        }

        /// <summary>Places a child on an axis, keeping its size.</summary>
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos)
        {
            SetChildAlongAxisWithScale(rect, axis, pos, 1.0f);
        }

        /// <summary>Places a scaled child on an axis, keeping its size.</summary>
        protected void SetChildAlongAxisWithScale(RectTransform rect, int axis, float pos, float scaleFactor)
        {
            if (rect == null)
            {
                return;
            }

            // Unity's layout groups record the anchors, positions and sizes they set as driven
            // through a DrivenRectTransformTracker; this stub records nothing, so nothing marks
            // these values as controlled by the group.
            rect.anchorMin = Vector2.up;
            rect.anchorMax = Vector2.up;
            Vector2 anchoredPosition = rect.anchoredPosition;
            anchoredPosition[axis] = axis == 0
                ? pos + rect.sizeDelta[axis] * rect.pivot[axis] * scaleFactor
                : -pos - rect.sizeDelta[axis] * (1f - rect.pivot[axis]) * scaleFactor;
            rect.anchoredPosition = anchoredPosition;
        }

        /// <summary>Places and sizes a child on an axis.</summary>
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            SetChildAlongAxisWithScale(rect, axis, pos, size, 1.0f);
        }

        /// <summary>Places and sizes a scaled child on an axis.</summary>
        protected void SetChildAlongAxisWithScale(RectTransform rect, int axis, float pos, float size, float scaleFactor)
        {
            if (rect == null)
            {
                return;
            }

            rect.anchorMin = Vector2.up;
            rect.anchorMax = Vector2.up;
            Vector2 sizeDelta = rect.sizeDelta;
            sizeDelta[axis] = size;
            rect.sizeDelta = sizeDelta;
            Vector2 anchoredPosition = rect.anchoredPosition;
            anchoredPosition[axis] = axis == 0
                ? pos + size * rect.pivot[axis] * scaleFactor
                : -pos - size * (1f - rect.pivot[axis]) * scaleFactor;
            rect.anchoredPosition = anchoredPosition;
        }

        private bool isRootLayoutGroup
        {
            get
            {
                Transform parent = transform.parent;
                if (parent == null)
                {
                    return true;
                }

                foreach (var c in parent.GetComponents<Component>())
                {
                    if (c is ILayoutGroup)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <inheritdoc />
        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }

        /// <inheritdoc />
        protected override void OnDisable()
        {
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            base.OnDisable();
        }

        /// <inheritdoc />
        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            if (isRootLayoutGroup)
            {
                SetDirty();
            }
        }

        /// <summary>Children added, removed or reordered.</summary>
        protected virtual void OnTransformChildrenChanged()
        {
            SetDirty();
        }

        /// <summary>Sets a field and marks the layout dirty if it changed.</summary>
        protected void SetProperty<T>(ref T currentValue, T newValue)
        {
            if ((currentValue == null && newValue == null) || (currentValue != null && currentValue.Equals(newValue)))
            {
                return;
            }

            currentValue = newValue;
            SetDirty();
        }

        /// <summary>Marks the layout for rebuild.</summary>
        protected void SetDirty()
        {
            if (!IsActive())
            {
                return;
            }

            // Unity defers this mark with a coroutine when it is called while the layout is being
            // rebuilt; this stub always marks at once.
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }
    }

    /// <summary>
    /// Lays the children out in a row or a column.
    /// </summary>
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true;
        [SerializeField] protected bool m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true;
        [SerializeField] protected bool m_ChildControlHeight = true;
        [SerializeField] protected bool m_ChildScaleWidth;
        [SerializeField] protected bool m_ChildScaleHeight;
        [SerializeField] protected bool m_ReverseArrangement;

        /// <summary>Space between children.</summary>
        public float spacing { get => m_Spacing; set => SetProperty(ref m_Spacing, value); }

        /// <summary>Whether children share the extra width.</summary>
        public bool childForceExpandWidth { get => m_ChildForceExpandWidth; set => SetProperty(ref m_ChildForceExpandWidth, value); }

        /// <summary>Whether children share the extra height.</summary>
        public bool childForceExpandHeight { get => m_ChildForceExpandHeight; set => SetProperty(ref m_ChildForceExpandHeight, value); }

        /// <summary>Whether the group sets the children's widths.</summary>
        public bool childControlWidth { get => m_ChildControlWidth; set => SetProperty(ref m_ChildControlWidth, value); }

        /// <summary>Whether the group sets the children's heights.</summary>
        public bool childControlHeight { get => m_ChildControlHeight; set => SetProperty(ref m_ChildControlHeight, value); }

        /// <summary>Whether the children's x scale counts.</summary>
        public bool childScaleWidth { get => m_ChildScaleWidth; set => SetProperty(ref m_ChildScaleWidth, value); }

        /// <summary>Whether the children's y scale counts.</summary>
        public bool childScaleHeight { get => m_ChildScaleHeight; set => SetProperty(ref m_ChildScaleHeight, value); }

        /// <summary>Whether the children are laid out in reverse order.</summary>
        public bool reverseArrangement { get => m_ReverseArrangement; set => SetProperty(ref m_ReverseArrangement, value); }

        /// <summary>Sums the children's sizes on an axis.</summary>
        protected void CalcAlongAxis(int axis, bool isVertical)
        {
            float combinedPadding = axis == 0 ? padding.horizontal : padding.vertical;
            bool controlSize = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            bool useScale = axis == 0 ? m_ChildScaleWidth : m_ChildScaleHeight;
            bool childForceExpandSize = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;

            float totalMin = combinedPadding;
            float totalPreferred = combinedPadding;
            float totalFlexible = 0;

            bool alongOtherAxis = isVertical ^ (axis == 1);
            var children = rectChildren;
            for (int i = 0; i < children.Count; i++)
            {
                RectTransform child = children[i];
                GetChildSizes(child, axis, controlSize, childForceExpandSize, out float min, out float preferred, out float flexible);
                if (useScale)
                {
                    float scaleFactor = child.localScale[axis];
                    min *= scaleFactor;
                    preferred *= scaleFactor;
                    flexible *= scaleFactor;
                }

                if (alongOtherAxis)
                {
                    totalMin = Mathf.Max(min + combinedPadding, totalMin);
                    totalPreferred = Mathf.Max(preferred + combinedPadding, totalPreferred);
                    totalFlexible = Mathf.Max(flexible, totalFlexible);
                }
                else
                {
                    totalMin += min + spacing;
                    totalPreferred += preferred + spacing;
                    totalFlexible += flexible;
                }
            }

            if (!alongOtherAxis && children.Count > 0)
            {
                totalMin -= spacing;
                totalPreferred -= spacing;
            }

            totalPreferred = Mathf.Max(totalMin, totalPreferred);
            SetLayoutInputForAxis(totalMin, totalPreferred, totalFlexible, axis);
        }

        /// <summary>Places and sizes the children on an axis.</summary>
        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            float size = rectTransform.rect.size[axis];
            bool controlSize = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            bool useScale = axis == 0 ? m_ChildScaleWidth : m_ChildScaleHeight;
            bool childForceExpandSize = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            float alignmentOnAxis = GetAlignmentOnAxis(axis);

            bool alongOtherAxis = isVertical ^ (axis == 1);
            var children = rectChildren;
            int startIndex = m_ReverseArrangement ? children.Count - 1 : 0;
            int endIndex = m_ReverseArrangement ? 0 : children.Count;
            int increment = m_ReverseArrangement ? -1 : 1;
            if (alongOtherAxis)
            {
                float innerSize = size - (axis == 0 ? padding.horizontal : padding.vertical);
                for (int i = startIndex; m_ReverseArrangement ? i >= endIndex : i < endIndex; i += increment)
                {
                    RectTransform child = children[i];
                    GetChildSizes(child, axis, controlSize, childForceExpandSize, out float min, out float preferred, out float flexible);
                    float scaleFactor = useScale ? child.localScale[axis] : 1f;
                    float requiredSpace = Mathf.Clamp(innerSize, min, flexible > 0 ? size : preferred);
                    float startOffset = GetStartOffset(axis, requiredSpace * scaleFactor);
                    if (controlSize)
                    {
                        SetChildAlongAxisWithScale(child, axis, startOffset, requiredSpace, scaleFactor);
                    }
                    else
                    {
                        float offsetInCell = (requiredSpace - child.sizeDelta[axis]) * alignmentOnAxis;
                        SetChildAlongAxisWithScale(child, axis, startOffset + offsetInCell, scaleFactor);
                    }
                }
            }
            else
            {
                float pos = axis == 0 ? padding.left : padding.top;
                float itemFlexibleMultiplier = 0;
                float surplusSpace = size - GetTotalPreferredSize(axis);
                if (surplusSpace > 0)
                {
                    if (GetTotalFlexibleSize(axis) == 0)
                    {
                        pos = GetStartOffset(axis, GetTotalPreferredSize(axis) - (axis == 0 ? padding.horizontal : padding.vertical));
                    }
                    else if (GetTotalFlexibleSize(axis) > 0)
                    {
                        itemFlexibleMultiplier = surplusSpace / GetTotalFlexibleSize(axis);
                    }
                }

                float minMaxLerp = 0;
                if (GetTotalMinSize(axis) != GetTotalPreferredSize(axis))
                {
                    minMaxLerp = Mathf.Clamp01((size - GetTotalMinSize(axis)) / (GetTotalPreferredSize(axis) - GetTotalMinSize(axis)));
                }

                for (int i = startIndex; m_ReverseArrangement ? i >= endIndex : i < endIndex; i += increment)
                {
                    RectTransform child = children[i];
                    GetChildSizes(child, axis, controlSize, childForceExpandSize, out float min, out float preferred, out float flexible);
                    float scaleFactor = useScale ? child.localScale[axis] : 1f;
                    float childSize = Mathf.Lerp(min, preferred, minMaxLerp);
                    childSize += flexible * itemFlexibleMultiplier;
                    if (controlSize)
                    {
                        SetChildAlongAxisWithScale(child, axis, pos, childSize, scaleFactor);
                    }
                    else
                    {
                        float offsetInCell = (childSize - child.sizeDelta[axis]) * alignmentOnAxis;
                        SetChildAlongAxisWithScale(child, axis, pos + offsetInCell, scaleFactor);
                    }

                    pos += childSize * scaleFactor + spacing;
                }
            }
        }

        private void GetChildSizes(RectTransform child, int axis, bool controlSize, bool childForceExpand, out float min, out float preferred, out float flexible)
        {
            if (!controlSize)
            {
                min = child.sizeDelta[axis];
                preferred = min;
                flexible = 0;
            }
            else
            {
                min = LayoutUtility.GetMinSize(child, axis);
                preferred = LayoutUtility.GetPreferredSize(child, axis);
                flexible = LayoutUtility.GetFlexibleSize(child, axis);
            }

            if (childForceExpand)
            {
                flexible = Mathf.Max(flexible, 1);
            }
        }
    }

    /// <summary>
    /// Lays the children out in a row.
    /// </summary>
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        /// <inheritdoc />
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            CalcAlongAxis(0, false);
        }

        /// <inheritdoc />
        public override void CalculateLayoutInputVertical()
        {
            CalcAlongAxis(1, false);
        }

        /// <inheritdoc />
        public override void SetLayoutHorizontal()
        {
            SetChildrenAlongAxis(0, false);
        }

        /// <inheritdoc />
        public override void SetLayoutVertical()
        {
            SetChildrenAlongAxis(1, false);
        }
    }

    /// <summary>
    /// Lays the children out in a column.
    /// </summary>
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        /// <inheritdoc />
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            CalcAlongAxis(0, true);
        }

        /// <inheritdoc />
        public override void CalculateLayoutInputVertical()
        {
            CalcAlongAxis(1, true);
        }

        /// <inheritdoc />
        public override void SetLayoutHorizontal()
        {
            SetChildrenAlongAxis(0, true);
        }

        /// <inheritdoc />
        public override void SetLayoutVertical()
        {
            SetChildrenAlongAxis(1, true);
        }
    }

    /// <summary>
    /// Lays the children out in a grid of equal cells.
    /// </summary>
    public class GridLayoutGroup : LayoutGroup
    {
        /// <summary>Corner of the first cell.</summary>
        public enum Corner
        {
            /// <summary>Upper left.</summary>
            UpperLeft = 0,
            /// <summary>Upper right.</summary>
            UpperRight = 1,
            /// <summary>Lower left.</summary>
            LowerLeft = 2,
            /// <summary>Lower right.</summary>
            LowerRight = 3
        }

        /// <summary>Axis filled first.</summary>
        public enum Axis
        {
            /// <summary>Rows first.</summary>
            Horizontal = 0,
            /// <summary>Columns first.</summary>
            Vertical = 1
        }

        /// <summary>Limit on columns or rows.</summary>
        public enum Constraint
        {
            /// <summary>As many as fit.</summary>
            Flexible = 0,
            /// <summary>A fixed number of columns.</summary>
            FixedColumnCount = 1,
            /// <summary>A fixed number of rows.</summary>
            FixedRowCount = 2
        }

        [SerializeField] protected Corner m_StartCorner = Corner.UpperLeft;
        [SerializeField] protected Axis m_StartAxis = Axis.Horizontal;
        [SerializeField] protected Vector2 m_CellSize = new Vector2(100, 100);
        [SerializeField] protected Vector2 m_Spacing = Vector2.zero;
        [SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
        [SerializeField] protected int m_ConstraintCount = 2;

        /// <summary>Corner of the first cell.</summary>
        public Corner startCorner { get => m_StartCorner; set => SetProperty(ref m_StartCorner, value); }

        /// <summary>Axis filled first.</summary>
        public Axis startAxis { get => m_StartAxis; set => SetProperty(ref m_StartAxis, value); }

        /// <summary>Cell size.</summary>
        public Vector2 cellSize { get => m_CellSize; set => SetProperty(ref m_CellSize, value); }

        /// <summary>Space between cells.</summary>
        public Vector2 spacing { get => m_Spacing; set => SetProperty(ref m_Spacing, value); }

        /// <summary>Limit on columns or rows.</summary>
        public Constraint constraint { get => m_Constraint; set => SetProperty(ref m_Constraint, value); }

        /// <summary>Number of columns or rows of the constraint.</summary>
        public int constraintCount { get => m_ConstraintCount; set => SetProperty(ref m_ConstraintCount, Mathf.Max(1, value)); }

        /// <inheritdoc />
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            int minColumns;
            int preferredColumns;
            if (m_Constraint == Constraint.FixedColumnCount)
            {
                minColumns = preferredColumns = m_ConstraintCount;
            }
            else if (m_Constraint == Constraint.FixedRowCount)
            {
                minColumns = preferredColumns = Mathf.CeilToInt(rectChildren.Count / (float)m_ConstraintCount - 0.001f);
            }
            else
            {
                minColumns = 1;
                preferredColumns = Mathf.CeilToInt(Mathf.Sqrt(rectChildren.Count));
            }

            SetLayoutInputForAxis(
                padding.horizontal + (cellSize.x + spacing.x) * minColumns - spacing.x,
                padding.horizontal + (cellSize.x + spacing.x) * preferredColumns - spacing.x,
                -1, 0);
        }

        /// <inheritdoc />
        public override void CalculateLayoutInputVertical()
        {
            int minRows;
            if (m_Constraint == Constraint.FixedColumnCount)
            {
                minRows = Mathf.CeilToInt(rectChildren.Count / (float)m_ConstraintCount - 0.001f);
            }
            else if (m_Constraint == Constraint.FixedRowCount)
            {
                minRows = m_ConstraintCount;
            }
            else
            {
                float width = rectTransform.rect.width;
                int cellCountX = Mathf.Max(1, Mathf.FloorToInt((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
                minRows = Mathf.CeilToInt(rectChildren.Count / (float)cellCountX);
            }

            float minSpace = padding.vertical + (cellSize.y + spacing.y) * minRows - spacing.y;
            SetLayoutInputForAxis(minSpace, minSpace, -1, 1);
        }

        /// <inheritdoc />
        public override void SetLayoutHorizontal()
        {
            SetCellsAlongAxis(0);
        }

        /// <inheritdoc />
        public override void SetLayoutVertical()
        {
            SetCellsAlongAxis(1);
        }

        private void SetCellsAlongAxis(int axis)
        {
            int count = rectChildren.Count;
            if (axis == 0)
            {
                for (int i = 0; i < count; i++)
                {
                    RectTransform rect = rectChildren[i];
                    rect.anchorMin = Vector2.up;
                    rect.anchorMax = Vector2.up;
                    rect.sizeDelta = cellSize;
                }

                return;
            }

            float width = rectTransform.rect.size.x;
            float height = rectTransform.rect.size.y;
            int cellCountX = 1;
            int cellCountY = 1;
            if (m_Constraint == Constraint.FixedColumnCount)
            {
                cellCountX = m_ConstraintCount;
                if (count > cellCountX)
                {
                    cellCountY = count / cellCountX + (count % cellCountX > 0 ? 1 : 0);
                }
            }
            else if (m_Constraint == Constraint.FixedRowCount)
            {
                cellCountY = m_ConstraintCount;
                if (count > cellCountY)
                {
                    cellCountX = count / cellCountY + (count % cellCountY > 0 ? 1 : 0);
                }
            }
            else
            {
                cellCountX = cellSize.x + spacing.x <= 0
                    ? int.MaxValue
                    : Mathf.Max(1, Mathf.FloorToInt((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
                cellCountY = cellSize.y + spacing.y <= 0
                    ? int.MaxValue
                    : Mathf.Max(1, Mathf.FloorToInt((height - padding.vertical + spacing.y + 0.001f) / (cellSize.y + spacing.y)));
            }

            int cornerX = (int)startCorner % 2;
            int cornerY = (int)startCorner / 2;
            int cellsPerMainAxis;
            int actualCellCountX;
            int actualCellCountY;
            if (startAxis == Axis.Horizontal)
            {
                cellsPerMainAxis = cellCountX;
                actualCellCountX = Mathf.Clamp(cellCountX, 1, Mathf.Max(1, count));
                actualCellCountY = Mathf.Clamp(cellCountY, 1, Mathf.Max(1, Mathf.CeilToInt(count / (float)cellsPerMainAxis)));
            }
            else
            {
                cellsPerMainAxis = cellCountY;
                actualCellCountY = Mathf.Clamp(cellCountY, 1, Mathf.Max(1, count));
                actualCellCountX = Mathf.Clamp(cellCountX, 1, Mathf.Max(1, Mathf.CeilToInt(count / (float)cellsPerMainAxis)));
            }

            var requiredSpace = new Vector2(
                actualCellCountX * cellSize.x + (actualCellCountX - 1) * spacing.x,
                actualCellCountY * cellSize.y + (actualCellCountY - 1) * spacing.y);
            var startOffset = new Vector2(GetStartOffset(0, requiredSpace.x), GetStartOffset(1, requiredSpace.y));
            for (int i = 0; i < count; i++)
            {
                int positionX;
                int positionY;
                if (startAxis == Axis.Horizontal)
                {
                    positionX = i % cellsPerMainAxis;
                    positionY = i / cellsPerMainAxis;
                }
                else
                {
                    positionX = i / cellsPerMainAxis;
                    positionY = i % cellsPerMainAxis;
                }

                if (cornerX == 1)
                {
                    positionX = actualCellCountX - 1 - positionX;
                }

                if (cornerY == 1)
                {
                    positionY = actualCellCountY - 1 - positionY;
                }

                SetChildAlongAxis(rectChildren[i], 0, startOffset.x + (cellSize[0] + spacing[0]) * positionX, cellSize[0]);
                SetChildAlongAxis(rectChildren[i], 1, startOffset.y + (cellSize[1] + spacing[1]) * positionY, cellSize[1]);
            }
        }
    }
}
