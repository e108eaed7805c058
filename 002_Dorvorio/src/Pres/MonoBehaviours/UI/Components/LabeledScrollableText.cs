using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    /// <summary>
    /// A label above a text in a scroll view, for values that may be longer than the field.
    /// </summary>
    public class LabeledScrollableText : MonoBehaviour
    {
        [SerializeField] private TMP_Text _label;
        [SerializeField] private TMP_Text _text;
        [SerializeField] private ScrollRect _scrollRect;

        /// <summary>The label text component.</summary>
        public TMP_Text LabelElement => _label;

        /// <summary>The content text component.</summary>
        public TMP_Text TextElement => _text;

        /// <summary>The content; setting it scrolls back to the start.</summary>
        public string ContentText
        {
            get => _text != null ? _text.text : string.Empty;
            set
            {
                if (_text != null)
                {
                    _text.text = value ?? string.Empty;
                }
                if (_scrollRect != null)
                {
                    _scrollRect.normalizedPosition = new Vector2(0, 1);
                }
            }
        }

        /// <summary>
        /// Styles the label and the content text.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            if (_label != null)
            {
                _label.StyleText(TextType.SmallLabel, style.UiSecondaryFontColor);
            }
            if (_text != null)
            {
                _text.StyleText(TextType.Regular);
            }
        }
    }
}
