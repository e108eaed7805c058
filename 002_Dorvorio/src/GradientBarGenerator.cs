using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio
{
    /// <summary>
    /// Fills the bar's Image with the part of <see cref="gradient"/> between
    /// <see cref="lowerValue"/> (bottom) and <see cref="upperValue"/> (top) when enabled.
    /// </summary>
    public class GradientBarGenerator : MonoBehaviour
    {
        private const int Steps = 64;

        public Gradient gradient;
        public float lowerValue;
        public float upperValue = 1f;

        private void OnEnable()
        {
            var image = GetComponent<Image>();
            if (gradient == null || image == null) return;

            var colors = new Color[Steps];
            for (var i = 0; i < Steps; i++)
            {
                var t = Mathf.Lerp(lowerValue, upperValue, i / (float)(Steps - 1));
                colors[i] = gradient.Evaluate(t);
            }

            var texture = new Texture2D(1, Steps);
            texture.SetPixels(colors);
            texture.Apply();
            image.sprite = Sprite.Create(texture, new Rect(0, 0, 1, Steps), new Vector2(0.5f, 0.5f));
            image.color = Color.white;
        }
    }
}
