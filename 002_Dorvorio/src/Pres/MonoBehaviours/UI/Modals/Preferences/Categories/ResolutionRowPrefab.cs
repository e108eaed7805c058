/*
 * Displays one screenshot resolution as a clickable row that flips its m_Active flag and shows the
 * on or off state through the button's selectable colours. Init must run first: it stores the
 * resolution that the toggle and the visuals read, fills the labels, sizes a preview rectangle to
 * the aspect ratio and applies the current theme.
 */
using AlmostEngine.Screenshot;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Preferences.Categories
{
    public class ResolutionRowPrefab : MonoBehaviour
    {
        private int _index;
        private ScreenshotResolution _res;
        private ScreenshotManager _manager;

        [SerializeField] private Button _toggleActiveButton;
        [SerializeField] private Image _outline;

        [SerializeField] public RectTransform _aspectPreview;

        [Space]
        [SerializeField] public TMP_Text _nameText;
        [SerializeField] public TMP_Text _resolutionText;
        [SerializeField] public TMP_Text _aspectText;

        public void Init(ScreenshotResolution res, int index, ScreenshotManager screenshotManager)
        {
            _index = index;
            _res = res;
            _manager = screenshotManager;

            name = res.m_ResolutionName;

            _nameText.text = res.m_ResolutionName;
            _resolutionText.text = $"{res.m_Height} x {res.m_Width}";
            _aspectText.text = res.m_Ratio ?? "";

            _toggleActiveButton.onClick.AddListener(ToggleResolutionOn);

            RefreshIsOnVisuals();
            SetAspectPreview(res);
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        public void SetTheme(Pres.Theme.IUiStyle style)
        {
            _nameText.StyleText(Pres.Theme.TextType.Regular);
            _resolutionText.StyleText(Pres.Theme.TextType.Regular);
            _aspectText.StyleText(Pres.Theme.TextType.Regular);

            _outline.color = style.UiBorderColor;

            RefreshIsOnVisuals();
        }

        const float MaxSize = 100f;
        /// <summary>
        /// Fits the preview into a MaxSize square: the longer side gets 100 and the shorter side is
        /// scaled by the ratio, so 1920 x 1080 gives 100 x 56.25 and 1080 x 1920 gives 56.25 x 100.
        /// The float cast keeps the division from truncating to 0.
        /// </summary>
        private void SetAspectPreview(ScreenshotResolution res)
        {
            var width = res.m_Width;
            var height = res.m_Height;

            if (width >= height)
            {
                //width / height = 1 / x (the aspect ratio)
                //x = 1 / (width / height)
                var relativeHeight = MaxSize * (height / (float)width);
                _aspectPreview.sizeDelta = new Vector2(MaxSize, relativeHeight);
            }
            else
            {
                _aspectPreview.sizeDelta = new Vector2(MaxSize * (width / (float)height), MaxSize);
            }
        }

        public void ToggleResolutionOn()
        {

            SetResolutionOn(!_res.m_Active);
        }

        public void SetResolutionOn(bool on)
        {
            // The flag is written onto the ScreenshotResolution object given to Init, and the row
            // is then redrawn to match.
            _res.m_Active = on;
            RefreshIsOnVisuals();
        }

        private void RefreshIsOnVisuals()
        {
            var graphics = new Graphic[] { _nameText, _resolutionText, _aspectText };
            // Active rows use the Clicked style and inactive rows the Normal style across all
            // three labels. The two secondary labels are then dimmed to 75% alpha after the
            // colours are applied.
            _toggleActiveButton.SetSelectableColors(_res.m_Active ? SelectableStyle.Clicked : SelectableStyle.Normal, graphics);

            _resolutionText.SetAlpha(0.75f);
            _aspectText.SetAlpha(0.75f);
        }

        private string TryGetResolutionName(ScreenshotResolution res)
        {
            // Matches either orientation, so 1080 x 1920 is named HD just like 1920 x 1080; sizes
            // that are not listed give an empty string.
            bool Match(int w, int h)
            {
                return (res.m_Width == w && res.m_Height == h) || (res.m_Width == h && res.m_Height == w);
            }

            if(Match(1920, 1080))
            {
                return "HD";
            }
            if(Match(2048, 1080))
            {
                return "2K";
            }
            if(Match(3840, 2160))
            {
                return "4K";
            }
            return string.Empty;
        }
    }
}
