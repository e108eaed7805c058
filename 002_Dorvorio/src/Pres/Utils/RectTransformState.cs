using UnityEngine;

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// Parent, pivot, anchors, offsets and anchored position of a RectTransform, taken so the
    /// element can be put back later.
    /// </summary>
    public struct RectTransformState
    {
        public Transform Parent;
        public Vector2 Pivot;
        public Vector2 AnchorMin;
        public Vector2 AnchorMax;
        public Vector2 OffsetMin;
        public Vector2 OffsetMax;
        public Vector2 AnchoredPosition;
    }
}
