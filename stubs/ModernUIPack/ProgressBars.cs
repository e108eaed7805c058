// Stand-in for Modern UI Pack (Michsky.UI.ModernUIPack, UI components), written from this project's calls.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Michsky.UI.ModernUIPack
{
    /// <summary>
    /// A progress bar from 0 to 100. While isOn, currentPercent grows by speed per second; at 100
    /// it starts again from 0 when restart is set, else it stays at 100. The fill image shows it.
    /// </summary>
    public class ProgressBar : MonoBehaviour
    {
        /// <summary>The fill image (fillAmount = currentPercent / 100).</summary>
        public Image loadingBar;

        /// <summary>Current value, 0 to 100.</summary>
        public float currentPercent;

        /// <summary>Percent per second while isOn.</summary>
        public int speed;

        /// <summary>Whether the bar runs by itself.</summary>
        public bool isOn;

        /// <summary>Whether the bar starts again from 0 after reaching 100.</summary>
        public bool restart;

        private void Update()
        {
            if (isOn)
            {
                if (currentPercent < 100)
                {
                    currentPercent = Mathf.Min(100, currentPercent + speed * Time.deltaTime);
                }
                else if (restart)
                {
                    currentPercent = 0;
                }
            }
            if (loadingBar != null) loadingBar.fillAmount = currentPercent / 100f;
        }
    }

    /// <summary>The styling part of a ProgressBar: its bar, background and label.</summary>
    public class UIManagerProgressBar : MonoBehaviour
    {
        /// <summary>The bar image.</summary>
        public Image bar;

        /// <summary>The background image.</summary>
        public Image background;

        /// <summary>The percent label.</summary>
        public TextMeshProUGUI label;
    }

    /// <summary>The styling part of a looping (indeterminate) loading bar: its bar and background.</summary>
    public class UIManagerProgressBarLoop : MonoBehaviour
    {
        /// <summary>The bar image.</summary>
        public Image bar;

        /// <summary>The background image.</summary>
        public Image background;
    }

    /// <summary>The pack's theme settings (a ScriptableObject the theme points at).</summary>
    public class UIManager : ScriptableObject
    {
        /// <summary>Whether styled components follow changes to these settings every frame.</summary>
        public bool enableDynamicUpdate = true;

        /// <summary>Input field text colour.</summary>
        public Color inputFieldColor = Color.white;

        /// <summary>Input field font.</summary>
        public TMP_FontAsset inputFieldFont;

        /// <summary>Input field font size.</summary>
        public float inputFieldFontSize = 28;
    }
}
