// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.EventSystems), written from this project's calls.
using UnityEngine;

namespace UnityEngine.UI
{
    /// <summary>
    /// Shows a texture with a UV rect.
    /// </summary>
    public class RawImage : MaskableGraphic
    {
        [SerializeField]
        private Texture m_Texture;

        [SerializeField]
        private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        /// <inheritdoc />
        public override Texture mainTexture => m_Texture;

        /// <summary>The texture.</summary>
        public Texture texture
        {
            get => m_Texture;
            set
            {
                if (m_Texture == value)
                {
                    return;
                }

                m_Texture = value;
                SetVerticesDirty();
                SetMaterialDirty();
            }
        }

        /// <summary>Part of the texture shown (0..1).</summary>
        public Rect uvRect
        {
            get => m_UVRect;
            set
            {
                if (m_UVRect == value)
                {
                    return;
                }

                m_UVRect = value;
                SetVerticesDirty();
            }
        }

        /// <summary>Sizes the RectTransform to the shown part of the texture.</summary>
        public override void SetNativeSize()
        {
            if (m_Texture == null)
            {
                return;
            }

            int w = Mathf.RoundToInt(m_Texture.width * uvRect.width);
            int h = Mathf.RoundToInt(m_Texture.height * uvRect.height);
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(w, h);
        }
    }
}
