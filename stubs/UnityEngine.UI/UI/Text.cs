// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.EventSystems), written from this project's calls.
using UnityEngine;

namespace UnityEngine.UI
{
    /// <summary>
    /// Legacy UI text: keeps the text and its font settings; its preferred size comes from a plain
    /// character-count measure (half the font size per character, 1.2 font sizes per line).
    /// </summary>
    public class Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField]
        protected string m_Text = string.Empty;

        [SerializeField]
        private Font m_Font;

        [SerializeField]
        private int m_FontSize = 14;

        [SerializeField]
        private FontStyle m_FontStyle = FontStyle.Normal;

        [SerializeField]
        private TextAnchor m_Alignment = TextAnchor.UpperLeft;

        [SerializeField]
        private bool m_RichText = true;

        [SerializeField]
        private bool m_BestFit;

        [SerializeField]
        private int m_MinSize = 10;

        [SerializeField]
        private int m_MaxSize = 40;

        [SerializeField]
        private float m_LineSpacing = 1f;

        [SerializeField]
        private HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;

        [SerializeField]
        private VerticalWrapMode m_VerticalOverflow = VerticalWrapMode.Truncate;

        /// <summary>The text shown.</summary>
        public virtual string text
        {
            get => m_Text;
            set
            {
                string v = value ?? string.Empty;
                if (m_Text == v)
                {
                    return;
                }

                m_Text = v;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        /// <summary>The font.</summary>
        public Font font
        {
            get => m_Font;
            set
            {
                if (m_Font == value)
                {
                    return;
                }

                m_Font = value;
                SetAllDirty();
            }
        }

        /// <summary>Font size.</summary>
        public int fontSize
        {
            get => m_FontSize;
            set
            {
                if (m_FontSize == value)
                {
                    return;
                }

                m_FontSize = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        /// <summary>Font style.</summary>
        public FontStyle fontStyle
        {
            get => m_FontStyle;
            set
            {
                m_FontStyle = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        /// <summary>Alignment in the rect.</summary>
        public TextAnchor alignment
        {
            get => m_Alignment;
            set
            {
                m_Alignment = value;
                SetVerticesDirty();
            }
        }

        /// <summary>Whether rich-text tags are read.</summary>
        public bool supportRichText
        {
            get => m_RichText;
            set
            {
                m_RichText = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        /// <summary>Whether the size is fitted between resizeTextMinSize and resizeTextMaxSize.</summary>
        public bool resizeTextForBestFit
        {
            get => m_BestFit;
            set
            {
                m_BestFit = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        /// <summary>Smallest best-fit size.</summary>
        public int resizeTextMinSize
        {
            get => m_MinSize;
            // Unity's setter also marks the vertices dirty, and so does its resizeTextMaxSize
            // setter; this stub's setters for both only store the value.
            set => m_MinSize = value;
        }

        /// <summary>Largest best-fit size.</summary>
        public int resizeTextMaxSize
        {
            get => m_MaxSize;
            set => m_MaxSize = value;
        }

        /// <summary>Line spacing factor.</summary>
        public float lineSpacing
        {
            get => m_LineSpacing;
            set
            {
                m_LineSpacing = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        /// <summary>Horizontal overflow.</summary>
        public HorizontalWrapMode horizontalOverflow
        {
            get => m_HorizontalOverflow;
            set
            {
                m_HorizontalOverflow = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        /// <summary>Vertical overflow.</summary>
        public VerticalWrapMode verticalOverflow
        {
            get => m_VerticalOverflow;
            set
            {
                m_VerticalOverflow = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        /// <inheritdoc />
        public override Texture mainTexture => null;

        private string PlainText => m_RichText ? RichText.Strip(m_Text) : m_Text;

        /// <inheritdoc />
        public virtual void CalculateLayoutInputHorizontal() { }

        /// <inheritdoc />
        public virtual void CalculateLayoutInputVertical() { }

        /// <inheritdoc />
        public virtual float minWidth => 0;

        /// <inheritdoc />
        public virtual float preferredWidth => PlainTextMeasure.Width(PlainText, m_FontSize);

        /// <inheritdoc />
        public virtual float flexibleWidth => -1;

        /// <inheritdoc />
        public virtual float minHeight => 0;

        /// <inheritdoc />
        public virtual float preferredHeight
        {
            get
            {
                // Unity measures with a TextGenerator and the font's glyph metrics, so font, style
                // and best fit all change the result; here they are ignored, and only the stripped
                // text, font size, line spacing and, when wrapping, the rect width count.
                float width = m_HorizontalOverflow == HorizontalWrapMode.Wrap ? rectTransform.rect.width : -1f;
                return PlainTextMeasure.Height(PlainText, m_FontSize, width, m_LineSpacing);
            }
        }

        /// <inheritdoc />
        public virtual float flexibleHeight => -1;

        /// <inheritdoc />
        public virtual int layoutPriority => 0;

        /// <inheritdoc />
        public override string ToString()
        {
            return name + " (Text): " + m_Text;
        }
    }
}
