// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.EventSystems), written from this project's calls.
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Sets its Canvas's scale factor from the screen size each frame.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    [DisallowMultipleComponent]
    public class CanvasScaler : UIBehaviour
    {
        /// <summary>How the scale is found.</summary>
        public enum ScaleMode
        {
            /// <summary>A fixed scale factor.</summary>
            ConstantPixelSize,
            /// <summary>Scaled with the screen against a reference resolution.</summary>
            ScaleWithScreenSize,
            /// <summary>A fixed physical size.</summary>
            ConstantPhysicalSize
        }

        /// <summary>How width and height are weighed against the reference resolution.</summary>
        public enum ScreenMatchMode
        {
            /// <summary>Blend of width and height (matchWidthOrHeight).</summary>
            MatchWidthOrHeight = 0,
            /// <summary>The canvas is never smaller than the reference.</summary>
            Expand = 1,
            /// <summary>The canvas is never larger than the reference.</summary>
            Shrink = 2
        }

        [SerializeField]
        private ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;

        [SerializeField]
        protected float m_ReferencePixelsPerUnit = 100;

        [SerializeField]
        protected float m_ScaleFactor = 1;

        [SerializeField]
        protected Vector2 m_ReferenceResolution = new Vector2(800, 600);

        [SerializeField]
        protected ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;

        [SerializeField]
        protected float m_MatchWidthOrHeight;

        private Canvas m_Canvas;

        /// <summary>Scale mode.</summary>
        public ScaleMode uiScaleMode
        {
            get => m_UiScaleMode;
            set => m_UiScaleMode = value;
        }

        /// <summary>Pixels per unit of sprites that have the reference size.</summary>
        public float referencePixelsPerUnit
        {
            get => m_ReferencePixelsPerUnit;
            set => m_ReferencePixelsPerUnit = value;
        }

        /// <summary>Scale of the ConstantPixelSize mode.</summary>
        public float scaleFactor
        {
            get => m_ScaleFactor;
            set
            {
                m_ScaleFactor = Mathf.Max(0.01f, value);
                Handle();
            }
        }

        /// <summary>Reference resolution of the ScaleWithScreenSize mode.</summary>
        public Vector2 referenceResolution
        {
            get => m_ReferenceResolution;
            set => m_ReferenceResolution = value;
        }

        /// <summary>Match mode of the ScaleWithScreenSize mode.</summary>
        public ScreenMatchMode screenMatchMode
        {
            get => m_ScreenMatchMode;
            set => m_ScreenMatchMode = value;
        }

        /// <summary>0 matches the width, 1 the height.</summary>
        public float matchWidthOrHeight
        {
            get => m_MatchWidthOrHeight;
            set => m_MatchWidthOrHeight = value;
        }

        /// <inheritdoc />
        protected override void OnEnable()
        {
            base.OnEnable();
            m_Canvas = GetComponent<Canvas>();
            Handle();
        }

        /// <summary>Updates the scale each frame.</summary>
        protected virtual void Update()
        {
            Handle();
        }

        /// <summary>Applies the scale factor to the canvas.</summary>
        protected virtual void Handle()
        {
            if (m_Canvas == null)
            {
                m_Canvas = GetComponent<Canvas>();
            }

            if (m_Canvas == null || !m_Canvas.isRootCanvas)
            {
                return;
            }

            float scale = m_ScaleFactor;
            if (m_UiScaleMode == ScaleMode.ScaleWithScreenSize)
            {
                scale = ScaleWithScreenSize(new Vector2(Screen.width, Screen.height));
            }

            if (m_Canvas.scaleFactor != scale)
            {
                m_Canvas.scaleFactor = scale;
            }

            m_Canvas.referencePixelsPerUnit = m_ReferencePixelsPerUnit;
        }

        private float ScaleWithScreenSize(Vector2 screenSize)
        {
            if (m_ReferenceResolution.x <= 0 || m_ReferenceResolution.y <= 0 || screenSize.x <= 0 || screenSize.y <= 0)
            {
                return m_ScaleFactor;
            }

            switch (m_ScreenMatchMode)
            {
                case ScreenMatchMode.Expand:
                    return Mathf.Min(screenSize.x / m_ReferenceResolution.x, screenSize.y / m_ReferenceResolution.y);
                case ScreenMatchMode.Shrink:
                    return Mathf.Max(screenSize.x / m_ReferenceResolution.x, screenSize.y / m_ReferenceResolution.y);
                default:
                    float logWidth = Mathf.Log(screenSize.x / m_ReferenceResolution.x, 2);
                    float logHeight = Mathf.Log(screenSize.y / m_ReferenceResolution.y, 2);
                    float logWeightedAverage = Mathf.Lerp(logWidth, logHeight, m_MatchWidthOrHeight);
                    return Mathf.Pow(2, logWeightedAverage);
            }
        }
    }
}
