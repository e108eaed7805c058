// Stand-in for UnityEngine (the Unity engine), written from this project's calls.
using System;

namespace UnityEngine
{
    /// <summary>A Transform for UI: a rectangle placed by anchors, pivot, anchored position and size delta in its parent's rectangle.</summary>
    public class RectTransform : Transform
    {
        /// <summary>An axis of a rectangle.</summary>
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        /// <summary>An edge of a rectangle.</summary>
        public enum Edge
        {
            Left,
            Right,
            Top,
            Bottom
        }

        [SerializeField] private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_AnchoredPosition = Vector2.zero;
        [SerializeField] private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [SerializeField] private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        /// <summary>Raised when a RectTransform's dimensions change.</summary>
        public static event ReapplyDrivenProperties reapplyDrivenProperties;
        public delegate void ReapplyDrivenProperties(RectTransform driven);

        internal RectTransform() { }

        public Vector2 anchorMin { get => m_AnchorMin; set { m_AnchorMin = value; hasChanged = true; } }
        public Vector2 anchorMax { get => m_AnchorMax; set { m_AnchorMax = value; hasChanged = true; } }
        public Vector2 pivot { get => m_Pivot; set { m_Pivot = value; hasChanged = true; } }
        public Vector2 anchoredPosition { get => m_AnchoredPosition; set { m_AnchoredPosition = value; hasChanged = true; } }
        public Vector3 anchoredPosition3D
        {
            get => new Vector3(m_AnchoredPosition.x, m_AnchoredPosition.y, m_LocalPosition.z);
            set { m_AnchoredPosition = new Vector2(value.x, value.y); m_LocalPosition.z = value.z; hasChanged = true; }
        }
        public Vector2 sizeDelta { get => m_SizeDelta; set { m_SizeDelta = value; hasChanged = true; } }

        public Vector2 offsetMin
        {
            get => m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
            set
            {
                Vector2 offset = value - offsetMin;
                m_SizeDelta -= offset;
                m_AnchoredPosition += Vector2.Scale(offset, Vector2.one - m_Pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                m_SizeDelta += offset;
                m_AnchoredPosition += Vector2.Scale(offset, m_Pivot);
            }
        }

        /// <summary>The parent's rectangle in its local space (the screen for a root canvas).</summary>
        internal Rect ParentRect()
        {
            if (m_Parent is RectTransform p) return p.rect;
            return new Rect(0f, 0f, 0f, 0f);
        }

        /// <summary>The rectangle in local space, from anchors, size delta and pivot.</summary>
        public Rect rect
        {
            get
            {
                Vector2 size = RectSize();
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        /// <summary>The canvas on this root (no RectTransform parent), which sets its size, and in screen space overlay its place and scale; else null.</summary>
        private Canvas RootCanvas() => !(m_Parent is RectTransform) && m_GameObject != null && m_GameObject.GetComponent<Canvas>() is Canvas canvas && canvas.isRootCanvas ? canvas : null;

        internal Vector2 RectSize()
        {
            if (RootCanvas() is Canvas canvas)
                return canvas.RootSize();
            Rect pr = ParentRect();
            return Vector2.Scale(pr.size, m_AnchorMax - m_AnchorMin) + m_SizeDelta;
        }

        private Vector2 AnchorReference()
        {
            Rect pr = ParentRect();
            Vector2 amin = pr.min + Vector2.Scale(pr.size, m_AnchorMin);
            Vector2 amax = pr.min + Vector2.Scale(pr.size, m_AnchorMax);
            return new Vector2(Mathf.LerpUnclamped(amin.x, amax.x, m_Pivot.x), Mathf.LerpUnclamped(amin.y, amax.y, m_Pivot.y));
        }

        internal override Vector3 GetLocalPosition()
        {
            // As in Unity, a root screen space overlay canvas has its pivot at that point of the screen: its corners are the screen's pixels.
            if (RootCanvas() is Canvas canvas && canvas.renderMode == RenderMode.ScreenSpaceOverlay)
                return new Vector3(m_Pivot.x * Screen.width, m_Pivot.y * Screen.height, 0f);
            Vector2 p = AnchorReference() + m_AnchoredPosition;
            return new Vector3(p.x, p.y, m_LocalPosition.z);
        }

        internal override void SetLocalPosition(Vector3 value)
        {
            m_AnchoredPosition = new Vector2(value.x, value.y) - AnchorReference();
            m_LocalPosition.z = value.z;
        }

        /// <summary>The four corners in local space: bottom-left, top-left, top-right, bottom-right.</summary>
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements.");
                return;
            }
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        /// <summary>The four corners in world space.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            if (fourCornersArray == null || fourCornersArray.Length < 4) return;
            Matrix4x4 m = localToWorldMatrix;
            for (int i = 0; i < 4; i++) fourCornersArray[i] = m.MultiplyPoint(fourCornersArray[i]);
        }

        /// <summary>Sets the size along an axis, keeping the anchors.</summary>
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Vector2 sd = m_SizeDelta;
            Vector2 parentSize = ParentRect().size;
            sd[i] = size - parentSize[i] * (m_AnchorMax[i] - m_AnchorMin[i]);
            sizeDelta = sd;
        }

        /// <summary>Anchors to an edge of the parent, at an inset, with a size.</summary>
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            float anchorValue = end ? 1f : 0f;
            Vector2 amin = m_AnchorMin, amax = m_AnchorMax, sd = m_SizeDelta, ap = m_AnchoredPosition;
            amin[axis] = anchorValue;
            amax[axis] = anchorValue;
            sd[axis] = size;
            ap[axis] = end ? -inset - size * (1f - m_Pivot[axis]) : inset + size * m_Pivot[axis];
            m_AnchorMin = amin;
            m_AnchorMax = amax;
            m_SizeDelta = sd;
            m_AnchoredPosition = ap;
            hasChanged = true;
        }

        /// <summary>Nothing is pending here: positions are computed when read.</summary>
        public void ForceUpdateRectTransforms() { }

        internal override void CopyFrom(Transform other)
        {
            Vector3 lp = other.localPosition;
            base.CopyFrom(other);
            SetLocalPosition(lp);
        }
    }
}
