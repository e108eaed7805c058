// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.EventSystems), written from this project's calls.
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Clips the children to the graphic of its object; raycasts outside it miss the children.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour
    {
        [SerializeField]
        private bool m_ShowMaskGraphic = true;

        private RectTransform m_RectTransform;
        private Graphic m_Graphic;

        /// <summary>The RectTransform.</summary>
        public RectTransform rectTransform => m_RectTransform != null ? m_RectTransform : (m_RectTransform = GetComponent<RectTransform>());

        /// <summary>Whether the mask's own graphic is shown.</summary>
        public bool showMaskGraphic
        {
            get => m_ShowMaskGraphic;
            set
            {
                m_ShowMaskGraphic = value;
                if (graphic != null)
                {
                    graphic.SetMaterialDirty();
                }
            }
        }

        /// <summary>The graphic that gives the mask its shape.</summary>
        public Graphic graphic => m_Graphic != null ? m_Graphic : (m_Graphic = GetComponent<Graphic>());

        /// <summary>Whether the mask clips (active with a graphic).</summary>
        public virtual bool MaskEnabled()
        {
            return IsActive() && graphic != null;
        }

        /// <summary>Whether the screen point is inside the mask.</summary>
        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled)
            {
                return true;
            }

            return UIGeometry.RectangleContainsScreenPoint(rectTransform, sp, eventCamera, Vector4.zero);
        }
    }

    /// <summary>
    /// Clips the children to its rect; raycasts outside it miss the children.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour
    {
        [SerializeField]
        private Vector4 m_Padding;

        [SerializeField]
        private Vector2Int m_Softness;

        private RectTransform m_RectTransform;

        /// <summary>Padding of the clip rect (left, bottom, right, top).</summary>
        public Vector4 padding
        {
            get => m_Padding;
            set => m_Padding = value;
        }

        /// <summary>Softness of the edges.</summary>
        public Vector2Int softness
        {
            get => m_Softness;
            set
            {
                m_Softness.x = Mathf.Max(0, value.x);
                m_Softness.y = Mathf.Max(0, value.y);
            }
        }

        /// <summary>The RectTransform.</summary>
        public RectTransform rectTransform => m_RectTransform != null ? m_RectTransform : (m_RectTransform = GetComponent<RectTransform>());

        /// <summary>Whether the screen point is inside the clip rect.</summary>
        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled)
            {
                return true;
            }

            return UIGeometry.RectangleContainsScreenPoint(rectTransform, sp, eventCamera, m_Padding);
        }
    }
}
