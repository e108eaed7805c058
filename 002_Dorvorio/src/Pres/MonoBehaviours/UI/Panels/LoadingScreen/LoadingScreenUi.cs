/*
 * Draws the loading screen's progress bar, status text and header. Init applies the current theme,
 * shows an initial status at 0 and subscribes to SceneInitBase.OnStepStarted. That handler only
 * caches the text and value, and Update copies the cached pair to the widgets once per frame. The
 * UI is therefore written on Unity's frame loop, not when the event fires. The header is set
 * directly through UpdateLoadingHeaderText.
 */
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.LoadingScreen
{
    public class LoadingScreenUi : MonoBehaviour
    {
        [SerializeField] private Image _backgroundImage;
        [SerializeField] private Image _logo;
        [SerializeField] private TextMeshProUGUI _header;
        [SerializeField] private Slider _loadingSlider;
        [SerializeField] private Image _loadingSliderBackgroundImage;
        [SerializeField] private TextMeshProUGUI _loadingText;

        /// <summary>
        /// Pending status text, written by the step handler and read by Update each frame.
        /// </summary>
        private string _loadingTextToBeApplied;

        /// <summary>
        /// Pending slider value, paired with the text above.
        /// </summary>
        private float _valueToBeApplied;

        //----------------------------------------
        // Inits
        //----------------------------------------

        public void Init()
        {
            SetTheme(ApplicationSettings.Theme.UiStyle);
            UpdateLoadingScreen("Starting..", 0);
            SceneInitBase.OnStepStarted += RequestUpdateLoadingScreen;
        }

        //----------------------------------------
        // Theming
        //----------------------------------------

        public void SetTheme(IUiStyle style)
        {
            // The background is made fully transparent whatever the style says.
            _backgroundImage.color = Color.clear;
            _logo.sprite = style.Logo;
            _header.StyleText(TextType.Menu);

            _loadingSliderBackgroundImage.color = style.UiDark;
            _loadingSlider.fillRect.GetComponent<Image>().color = style.UiActivePrimary;
            // The slider only displays progress, so user interaction is turned off.
            _loadingSlider.interactable = false;

            _loadingText.StyleText(TextType.SmallLabel);
            _loadingText.color = style.UiMainFontColor;
        }

        /// <summary>
        /// Only the last call before a frame is shown: if two steps start in one frame, only the
        /// second text and value appear.
        /// </summary>
        private void RequestUpdateLoadingScreen(string loadingText, float value)
        {
            _loadingTextToBeApplied = loadingText;
            _valueToBeApplied = value;
        }

        //----------------------------------------
        // Interface
        //----------------------------------------

        private void UpdateLoadingScreen(string loadingText, float value)
        {
            _loadingText.text = loadingText;
            // Slider.value clamps to the slider's min/max range, so out-of-range values show as
            // empty or full.
            _loadingSlider.value = value;
        }

        public void UpdateLoadingHeaderText(string headerText)
        {
            _header.text = headerText;
        }

        public void Update()
        {
            // Rewrites both widgets every frame, even when nothing changed.
            UpdateLoadingScreen(_loadingTextToBeApplied, _valueToBeApplied);
        }
    }
}
