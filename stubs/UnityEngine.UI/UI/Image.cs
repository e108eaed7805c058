// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.EventSystems), written from this project's calls.
using UnityEngine;

namespace UnityEngine.UI
{
    /// <summary>
    /// Shows a sprite: keeps sprite, type, fill and aspect settings; its preferred size is the sprite's.
    /// </summary>
    public class Image : MaskableGraphic, ILayoutElement
    {
        /// <summary>How the sprite is laid out.</summary>
        public enum Type
        {
            /// <summary>Stretched.</summary>
            Simple,
            /// <summary>Nine-sliced by the sprite's border.</summary>
            Sliced,
            /// <summary>Repeated.</summary>
            Tiled,
            /// <summary>Partly filled (fillAmount).</summary>
            Filled
        }

        /// <summary>Fill direction of a filled image.</summary>
        public enum FillMethod
        {
            /// <summary>Left to right.</summary>
            Horizontal,
            /// <summary>Bottom to top.</summary>
            Vertical,
            /// <summary>Quarter circle.</summary>
            Radial90,
            /// <summary>Half circle.</summary>
            Radial180,
            /// <summary>Full circle.</summary>
            Radial360
        }

        /// <summary>Origin of a horizontal fill.</summary>
        public enum OriginHorizontal
        {
            /// <summary>Left.</summary>
            Left,
            /// <summary>Right.</summary>
            Right
        }

        /// <summary>Origin of a vertical fill.</summary>
        public enum OriginVertical
        {
            /// <summary>Bottom.</summary>
            Bottom,
            /// <summary>Top.</summary>
            Top
        }

        /// <summary>Origin of a radial fill.</summary>
        public enum Origin360
        {
            /// <summary>Bottom.</summary>
            Bottom,
            /// <summary>Right.</summary>
            Right,
            /// <summary>Top.</summary>
            Top,
            /// <summary>Left.</summary>
            Left
        }

        [SerializeField]
        private Sprite m_Sprite;

        [System.NonSerialized]
        private Sprite m_OverrideSprite;

        [SerializeField]
        private Type m_Type = Type.Simple;

        [SerializeField]
        private bool m_PreserveAspect;

        [SerializeField]
        private bool m_FillCenter = true;

        [SerializeField]
        private FillMethod m_FillMethod = FillMethod.Radial360;

        [SerializeField]
        private float m_FillAmount = 1f;

        [SerializeField]
        private bool m_FillClockwise = true;

        [SerializeField]
        private int m_FillOrigin;

        [SerializeField]
        private bool m_UseSpriteMesh;

        [SerializeField]
        private float m_PixelsPerUnitMultiplier = 1f;

        private float m_AlphaHitTestMinimumThreshold;

        /// <summary>The sprite.</summary>
        public Sprite sprite
        {
            get => m_Sprite;
            set
            {
                if (m_Sprite == value)
                {
                    return;
                }

                m_Sprite = value;
                SetAllDirty();
            }
        }

        /// <summary>A sprite shown instead of sprite while set.</summary>
        public Sprite overrideSprite
        {
            get => activeSprite;
            set
            {
                if (m_OverrideSprite == value)
                {
                    return;
                }

                m_OverrideSprite = value;
                SetAllDirty();
            }
        }

        private Sprite activeSprite => m_OverrideSprite != null ? m_OverrideSprite : sprite;

        /// <summary>Layout type.</summary>
        public Type type
        {
            get => m_Type;
            set
            {
                if (m_Type == value)
                {
                    return;
                }

                m_Type = value;
                SetVerticesDirty();
            }
        }

        /// <summary>Whether the sprite keeps its aspect ratio.</summary>
        public bool preserveAspect
        {
            get => m_PreserveAspect;
            set
            {
                m_PreserveAspect = value;
                SetVerticesDirty();
            }
        }

        /// <summary>Whether a sliced image fills its centre.</summary>
        public bool fillCenter
        {
            get => m_FillCenter;
            set
            {
                m_FillCenter = value;
                SetVerticesDirty();
            }
        }

        /// <summary>Fill method of a filled image.</summary>
        public FillMethod fillMethod
        {
            get => m_FillMethod;
            set
            {
                if (m_FillMethod == value)
                {
                    return;
                }

                m_FillMethod = value;
                m_FillOrigin = 0;
                SetVerticesDirty();
            }
        }

        /// <summary>Filled part, 0 to 1.</summary>
        public float fillAmount
        {
            get => m_FillAmount;
            set
            {
                m_FillAmount = Mathf.Clamp01(value);
                SetVerticesDirty();
            }
        }

        /// <summary>Whether a radial fill goes clockwise.</summary>
        public bool fillClockwise
        {
            get => m_FillClockwise;
            set
            {
                m_FillClockwise = value;
                SetVerticesDirty();
            }
        }

        /// <summary>Origin of the fill (an Origin... enum value).</summary>
        public int fillOrigin
        {
            get => m_FillOrigin;
            set
            {
                m_FillOrigin = value;
                SetVerticesDirty();
            }
        }

        /// <summary>Whether the sprite's own mesh is used.</summary>
        public bool useSpriteMesh
        {
            get => m_UseSpriteMesh;
            set
            {
                m_UseSpriteMesh = value;
                SetVerticesDirty();
            }
        }

        /// <summary>Multiplier of the sprite's pixels per unit (sliced and tiled).</summary>
        public float pixelsPerUnitMultiplier
        {
            get => m_PixelsPerUnitMultiplier;
            set
            {
                m_PixelsPerUnitMultiplier = Mathf.Max(0.01f, value);
                SetVerticesDirty();
            }
        }

        /// <summary>Alpha below which a pixel does not take raycasts.</summary>
        public float alphaHitTestMinimumThreshold
        {
            get => m_AlphaHitTestMinimumThreshold;
            set => m_AlphaHitTestMinimumThreshold = value;
        }

        /// <summary>Whether the sprite has a border.</summary>
        public bool hasBorder => activeSprite != null && activeSprite.border.sqrMagnitude > 0f;

        /// <summary>Sprite pixels per UI unit.</summary>
        public float pixelsPerUnit
        {
            get
            {
                float spritePixelsPerUnit = 100;
                if (activeSprite)
                {
                    spritePixelsPerUnit = activeSprite.pixelsPerUnit;
                }

                float referencePixelsPerUnit = 100;
                if (canvas)
                {
                    referencePixelsPerUnit = canvas.referencePixelsPerUnit;
                }

                return spritePixelsPerUnit / referencePixelsPerUnit;
            }
        }

        /// <inheritdoc />
        public override Texture mainTexture => activeSprite != null ? activeSprite.texture : null;

        /// <summary>Sizes the RectTransform to the sprite's pixel size.</summary>
        public override void SetNativeSize()
        {
            if (activeSprite == null)
            {
                return;
            }

            float w = activeSprite.rect.width / pixelsPerUnit;
            float h = activeSprite.rect.height / pixelsPerUnit;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(w, h);
            SetAllDirty();
        }

        /// <inheritdoc />
        public virtual void CalculateLayoutInputHorizontal() { }

        /// <inheritdoc />
        public virtual void CalculateLayoutInputVertical() { }

        /// <inheritdoc />
        public virtual float minWidth => 0;

        /// <inheritdoc />
        public virtual float preferredWidth
        {
            get
            {
                if (activeSprite == null)
                {
                    return 0;
                }

                if (type == Type.Sliced || type == Type.Tiled)
                {
                    return (activeSprite.border.x + activeSprite.border.z) / pixelsPerUnit;
                }

                return activeSprite.rect.size.x / pixelsPerUnit;
            }
        }

        /// <inheritdoc />
        public virtual float flexibleWidth => -1;

        /// <inheritdoc />
        public virtual float minHeight => 0;

        /// <inheritdoc />
        public virtual float preferredHeight
        {
            get
            {
                if (activeSprite == null)
                {
                    return 0;
                }

                if (type == Type.Sliced || type == Type.Tiled)
                {
                    return (activeSprite.border.y + activeSprite.border.w) / pixelsPerUnit;
                }

                return activeSprite.rect.size.y / pixelsPerUnit;
            }
        }

        /// <inheritdoc />
        public virtual float flexibleHeight => -1;

        /// <inheritdoc />
        public virtual int layoutPriority => 0;
    }
}
