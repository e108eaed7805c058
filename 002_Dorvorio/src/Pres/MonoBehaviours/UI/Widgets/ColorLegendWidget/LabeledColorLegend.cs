using DG.Tweening;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;

namespace Dorvorio.Pres.MonoBehaviours.UI.Widgets.ColorLegendWidget
{
    /// <summary>
    /// Labeled colored Color Legend widget for specific color.
    /// </summary>
    public class LabeledColorLegend : MonoBehaviour
    {
        [SerializeField]
        private Image[] _legendColor;

        [SerializeField]
        private TMP_Text _legendText;

        /// <summary>
        /// Always two colours: striped colours fill both slots, a plain colour is copied into both.
        /// </summary>
        private Color[] _baseColor = new Color[2];

        public void Init(NamedColor color)
        {
            if (color.StrippedColor.Length > 1)
            { 
                // The striped array is used directly, so SetTint reads only its first two entries.
                _baseColor = color.StrippedColor;
            }
            else
            {
                _baseColor = new Color[2];
                _baseColor[0] = color.Color;
                _baseColor[1] = color.Color;
            }
            
            // Starts at full saturation and opacity with no tween, so a reused entry shows its
            // colour at once.
            SetTint(1, 1, false);
            SetLabelText(color.Name);
        }

        private void SetLabelText(string inputText)
        {
            // An empty name shows "N/A"; other names are shown in upper case.
            _legendText.text = inputText != "" ? inputText.ToUpper() : "N/A";
        }

        public void SetTint(float saturation, float opacity, bool tween = true)
        {
            // Get the gray scale of the main color
            float grayscale1 = _baseColor[0].grayscale; // Formula: 0.299f * R + 0.587f * G + 0.114f * B
            float grayscale2 = _baseColor[1].grayscale;

            // Create a color out of the gray scale
            Color grayscale1Col = new Color(grayscale1, grayscale1, grayscale1);
            Color grayscale2Col = new Color(grayscale2, grayscale2, grayscale2);

            // Lerp between the gray scale of the main color, and the actual color to get a saturation
            _legendColor[0].DOColor(Color.Lerp(grayscale1Col, _baseColor[0], saturation).Alpha(opacity), tween ? 0.5f : 0f);

            // Lerp between the gray scale of the main color, and the actual color to get a saturation
            _legendColor[1].DOColor(Color.Lerp(grayscale2Col, _baseColor[1], saturation).Alpha(opacity), tween ? 0.5f : 0f);
        }

        public void SetTheme(IUiStyle style)
        {
            _legendText.StyleText(TextType.Regular, style.UiMainFontColor);
        }
    }
}
