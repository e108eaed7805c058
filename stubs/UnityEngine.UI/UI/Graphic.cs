// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.EventSystems), written from this project's calls.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Base of the UI elements that show something: colour, material, raycast target, dirty flags.
    /// Nothing is drawn; the state is kept for the callers and the raycaster.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private static readonly List<Graphic> s_ActiveGraphics = new List<Graphic>();

        /// <summary>Material used where none is set.</summary>
        protected static Material s_DefaultUI;

        [SerializeField]
        protected Material m_Material;

        [SerializeField]
        private Color m_Color = Color.white;

        [SerializeField]
        private bool m_RaycastTarget = true;

        [SerializeField]
        private Vector4 m_RaycastPadding;

        private RectTransform m_RectTransform;
        private Color m_CrossFadeColor = Color.white;
        private bool m_VertsDirty;
        private bool m_MaterialDirty;

        /// <summary>The enabled graphics (the raycaster walks them).</summary>
        internal static List<Graphic> activeGraphics => s_ActiveGraphics;

        /// <summary>Base colour.</summary>
        public virtual Color color
        {
            get => m_Color;
            set
            {
                if (m_Color == value)
                {
                    return;
                }

                m_Color = value;
                SetVerticesDirty();
            }
        }

        /// <summary>Whether the graphic takes pointer raycasts.</summary>
        public virtual bool raycastTarget
        {
            get => m_RaycastTarget;
            set => m_RaycastTarget = value;
        }

        /// <summary>Padding of the raycast area (left, bottom, right, top); positive shrinks it.</summary>
        public Vector4 raycastPadding
        {
            get => m_RaycastPadding;
            set => m_RaycastPadding = value;
        }

        /// <summary>The RectTransform.</summary>
        public RectTransform rectTransform => m_RectTransform != null ? m_RectTransform : (m_RectTransform = GetComponent<RectTransform>());

        /// <summary>The Canvas the graphic is under (looked up each time, as the hierarchy may change).</summary>
        public Canvas canvas => GetComponentInParent<Canvas>();

        /// <summary>Material used where no material is set.</summary>
        public virtual Material defaultMaterial => s_DefaultUI;

        /// <summary>Material of the graphic.</summary>
        public virtual Material material
        {
            get => m_Material != null ? m_Material : defaultMaterial;
            set
            {
                if (m_Material == value)
                {
                    return;
                }

                m_Material = value;
                SetMaterialDirty();
            }
        }

        /// <summary>Material after the modifiers (masks).</summary>
        public virtual Material materialForRendering => material;

        /// <summary>Texture shown.</summary>
        public virtual Texture mainTexture => null;

        /// <summary>Depth of the graphic in its canvas (hierarchy order).</summary>
        public int depth => canvas == null ? -1 : HierarchyOrder.Index(canvas.transform, transform);

        /// <summary>Colour set by CrossFadeColor/CrossFadeAlpha (the renderer's tint, not the base colour).</summary>
        internal Color crossFadeColor => m_CrossFadeColor;

        /// <summary>Whether the vertices are to be rebuilt.</summary>
        protected bool verticesDirty => m_VertsDirty;

        /// <summary>Marks layout, vertices and material dirty.</summary>
        public virtual void SetAllDirty()
        {
            SetLayoutDirty();
            SetVerticesDirty();
            SetMaterialDirty();
        }

        /// <summary>Asks the layout to be rebuilt.</summary>
        public virtual void SetLayoutDirty()
        {
            if (!IsActive())
            {
                return;
            }

            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }

        /// <summary>Asks the mesh to be rebuilt (nothing is drawn here).</summary>
        public virtual void SetVerticesDirty()
        {
            m_VertsDirty = true;
        }

        /// <summary>Asks the material to be updated (nothing is drawn here).</summary>
        public virtual void SetMaterialDirty()
        {
            m_MaterialDirty = true;
        }

        /// <summary>Tints the graphic's renderer colour (at once: there is no rendering to animate).</summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        }

        /// <summary>Tints the graphic's renderer colour, with or without the RGB part.</summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            if (!useRGB && !useAlpha)
            {
                return;
            }

            var c = m_CrossFadeColor;
            if (useRGB)
            {
                c.r = targetColor.r;
                c.g = targetColor.g;
                c.b = targetColor.b;
            }

            if (useAlpha)
            {
                c.a = targetColor.a;
            }

            m_CrossFadeColor = c;
        }

        /// <summary>Sets the renderer's alpha.</summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            CrossFadeColor(new Color(1f, 1f, 1f, alpha), duration, ignoreTimeScale, true, false);
        }

        /// <summary>Fills the mesh with the rect as a quad in the graphic's colour.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = GetPixelAdjustedRect();
            var v = new Vector4(r.x, r.y, r.x + r.width, r.y + r.height);
            Color32 color32 = color;
            vh.Clear();
            vh.AddVert(new Vector3(v.x, v.y), color32, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(v.x, v.w), color32, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(v.z, v.w), color32, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(v.z, v.y), color32, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        /// <summary>Sizes the RectTransform to the content's own size (overridden where there is one).</summary>
        public virtual void SetNativeSize()
        {
        }

        /// <summary>The rect of the graphic in local space.</summary>
        public Rect GetPixelAdjustedRect()
        {
            return rectTransform != null ? rectTransform.rect : new Rect();
        }

        /// <summary>
        /// Whether the screen point hits this graphic: inside its padded rect, under every Mask and
        /// RectMask2D above it, and not under a CanvasGroup that blocks raycasts.
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled)
            {
                return false;
            }

            if (!UIGeometry.RectangleContainsScreenPoint(rectTransform, sp, eventCamera, m_RaycastPadding))
            {
                return false;
            }

            Transform t = transform;
            bool ignoreParentGroups = false;
            bool first = true;
            while (t != null)
            {
                if (!first)
                {
                    var rectMask = t.GetComponent<RectMask2D>();
                    if (rectMask != null && rectMask.isActiveAndEnabled && !rectMask.IsRaycastLocationValid(sp, eventCamera))
                    {
                        return false;
                    }
                }

                var mask = t.GetComponent<Mask>();
                if (mask != null && mask.isActiveAndEnabled && !mask.IsRaycastLocationValid(sp, eventCamera))
                {
                    return false;
                }

                if (!ignoreParentGroups)
                {
                    var group = t.GetComponent<CanvasGroup>();
                    if (group != null && group.enabled)
                    {
                        if (!group.blocksRaycasts)
                        {
                            return false;
                        }

                        ignoreParentGroups = group.ignoreParentGroups;
                    }
                }

                first = false;
                t = t.parent;
            }

            return true;
        }

        /// <inheritdoc />
        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_ActiveGraphics.Contains(this))
            {
                s_ActiveGraphics.Add(this);
            }

            SetAllDirty();
        }

        /// <inheritdoc />
        protected override void OnDisable()
        {
            s_ActiveGraphics.Remove(this);
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            base.OnDisable();
        }

        /// <inheritdoc />
        protected override void OnDestroy()
        {
            s_ActiveGraphics.Remove(this);
            base.OnDestroy();
        }

        /// <inheritdoc />
        protected override void OnTransformParentChanged()
        {
            base.OnTransformParentChanged();
            SetAllDirty();
        }

        /// <inheritdoc />
        protected override void OnCanvasHierarchyChanged()
        {
            base.OnCanvasHierarchyChanged();
        }

        /// <inheritdoc />
        protected override void OnRectTransformDimensionsChange()
        {
            if (gameObject.activeInHierarchy)
            {
                SetVerticesDirty();
            }
        }
    }

    /// <summary>
    /// A graphic that masks can clip.
    /// </summary>
    public abstract class MaskableGraphic : Graphic
    {
        [SerializeField]
        private bool m_Maskable = true;

        /// <summary>Whether masks above clip this graphic.</summary>
        public bool maskable
        {
            get => m_Maskable;
            set => m_Maskable = value;
        }

        /// <summary>Whether this graphic is the graphic of a Mask.</summary>
        public bool isMaskingGraphic { get; set; }
    }
}
