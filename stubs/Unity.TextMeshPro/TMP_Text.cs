// Stand-in for TextMesh Pro (TMPro), written from this project's calls.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Base of the TextMesh Pro texts: keeps the text and its settings; the preferred size comes from
    /// a plain character-count measure (half the font size per character, 1.2 font sizes per line,
    /// plus margins; wrapped at the rect width when word wrapping is on).
    /// </summary>
    public abstract class TMP_Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected float m_fontSize = 36;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected FontWeight m_fontWeight = FontWeight.Regular;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected bool m_enableWordWrapping = true;
        [SerializeField] protected TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
        [SerializeField] protected bool m_isRichText = true;
        [SerializeField] protected Vector4 m_margin = Vector4.zero;
        [SerializeField] protected float m_characterSpacing;
        [SerializeField] protected float m_wordSpacing;
        [SerializeField] protected float m_lineSpacing;
        [SerializeField] protected float m_lineSpacingMax;
        [SerializeField] protected float m_paragraphSpacing;
        [SerializeField] protected Color32 m_outlineColor = new Color32(0, 0, 0, 255);
        [SerializeField] protected float m_outlineWidth;

        /// <summary>The text.</summary>
        public virtual string text
        {
            get => m_text;
            set
            {
                if (m_text == value)
                {
                    return;
                }

                m_text = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        /// <summary>Sets the text.</summary>
        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        /// <summary>Sets the text (the flag is about an input field's box and changes nothing here).</summary>
        public void SetText(string sourceText, bool syncTextInputBox)
        {
            text = sourceText;
        }

        /// <summary>The font.</summary>
        public TMP_FontAsset font
        {
            get => m_fontAsset;
            set
            {
                if (m_fontAsset == value)
                {
                    return;
                }

                m_fontAsset = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        /// <summary>Font size in points.</summary>
        public float fontSize
        {
            get => m_fontSize;
            set
            {
                if (m_fontSize == value)
                {
                    return;
                }

                m_fontSize = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        /// <summary>Font style flags.</summary>
        public FontStyles fontStyle
        {
            get => m_fontStyle;
            set
            {
                if (m_fontStyle == value)
                {
                    return;
                }

                m_fontStyle = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        /// <summary>Font weight.</summary>
        public FontWeight fontWeight
        {
            get => m_fontWeight;
            set
            {
                if (m_fontWeight == value)
                {
                    return;
                }

                m_fontWeight = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        /// <summary>Alpha of the colour.</summary>
        public float alpha
        {
            get => color.a;
            set
            {
                var c = color;
                c.a = value;
                color = c;
            }
        }

        /// <summary>Alignment.</summary>
        public virtual TextAlignmentOptions alignment
        {
            get => m_textAlignment;
            set
            {
                if (m_textAlignment == value)
                {
                    return;
                }

                m_textAlignment = value;
                SetVerticesDirty();
            }
        }

        /// <summary>Whether lines wrap at the rect's width.</summary>
        public bool enableWordWrapping
        {
            get => m_enableWordWrapping;
            set
            {
                if (m_enableWordWrapping == value)
                {
                    return;
                }

                m_enableWordWrapping = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        /// <summary>What happens to text that does not fit.</summary>
        public TextOverflowModes overflowMode
        {
            get => m_overflowMode;
            set
            {
                if (m_overflowMode == value)
                {
                    return;
                }

                m_overflowMode = value;
                SetVerticesDirty();
            }
        }

        /// <summary>Whether rich-text tags are read.</summary>
        public bool richText
        {
            get => m_isRichText;
            set
            {
                if (m_isRichText == value)
                {
                    return;
                }

                m_isRichText = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        /// <summary>Margins (left, top, right, bottom).</summary>
        public virtual Vector4 margin
        {
            get => m_margin;
            set
            {
                if (m_margin == value)
                {
                    return;
                }

                m_margin = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        /// <summary>Extra space between characters.</summary>
        public float characterSpacing
        {
            get => m_characterSpacing;
            set
            {
                m_characterSpacing = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        /// <summary>Extra space between words.</summary>
        public float wordSpacing
        {
            get => m_wordSpacing;
            set
            {
                m_wordSpacing = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        /// <summary>Extra space between lines (in hundredths of the font size).</summary>
        public float lineSpacing
        {
            get => m_lineSpacing;
            set
            {
                m_lineSpacing = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        /// <summary>Largest line spacing adjustment of auto-sizing.</summary>
        public float lineSpacingAdjustment
        {
            get => m_lineSpacingMax;
            set
            {
                m_lineSpacingMax = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        /// <summary>Extra space between paragraphs.</summary>
        public float paragraphSpacing
        {
            get => m_paragraphSpacing;
            set
            {
                m_paragraphSpacing = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        /// <summary>Outline colour.</summary>
        public Color32 outlineColor
        {
            get => m_outlineColor;
            set
            {
                m_outlineColor = value;
                SetVerticesDirty();
            }
        }

        /// <summary>Outline width.</summary>
        public float outlineWidth
        {
            get => m_outlineWidth;
            set
            {
                m_outlineWidth = value;
                SetVerticesDirty();
            }
        }

        private string MeasuredText
        {
            get
            {
                string t = m_isRichText ? RichText.Strip(m_text) : (m_text ?? string.Empty);
                if ((m_fontStyle & FontStyles.UpperCase) != 0)
                {
                    t = t.ToUpperInvariant();
                }

                return t;
            }
        }

        private float LineSpacingFactor => 1f + m_lineSpacing / 100f / PlainTextMeasure.LineHeightFactor;

        /// <summary>Width the text needs on one line per paragraph, with the margins.</summary>
        public virtual float preferredWidth
        {
            get
            {
                string t = MeasuredText;
                if (t.Length == 0)
                {
                    return 0;
                }

                return PlainTextMeasure.Width(t, m_fontSize) + m_margin.x + m_margin.z;
            }
        }

        /// <summary>Height the text needs, wrapped at the rect width when word wrapping is on, with the margins.</summary>
        public virtual float preferredHeight
        {
            get
            {
                string t = MeasuredText;
                if (t.Length == 0)
                {
                    return 0;
                }

                float width = m_enableWordWrapping && rectTransform != null ? rectTransform.rect.width - m_margin.x - m_margin.z : -1f;
                return PlainTextMeasure.Height(t, m_fontSize, width, LineSpacingFactor) + m_margin.y + m_margin.w;
            }
        }

        /// <inheritdoc />
        public virtual void CalculateLayoutInputHorizontal() { }

        /// <inheritdoc />
        public virtual void CalculateLayoutInputVertical() { }

        /// <inheritdoc />
        public virtual float minWidth => 0;

        /// <inheritdoc />
        public virtual float flexibleWidth => -1;

        /// <inheritdoc />
        public virtual float minHeight => 0;

        /// <inheritdoc />
        public virtual float flexibleHeight => -1;

        /// <inheritdoc />
        public virtual int layoutPriority => 0;
    }

    /// <summary>
    /// TextMesh Pro text on a Canvas.
    /// </summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }

    /// <summary>
    /// TextMesh Pro text in the world (drawn by a renderer, sorted by its sorting layer and order).
    /// </summary>
    public class TextMeshPro : TMP_Text
    {
        [SerializeField] private int m_sortingLayerID;
        [SerializeField] private int m_sortingOrder;

        /// <summary>Sorting layer of the renderer.</summary>
        public int sortingLayerID
        {
            get => m_sortingLayerID;
            set => m_sortingLayerID = value;
        }

        /// <summary>Sorting order of the renderer.</summary>
        public int sortingOrder
        {
            get => m_sortingOrder;
            set => m_sortingOrder = value;
        }
    }
}
