/*
 * A source button that shows either a logo or a text label, never both, with its background styled
 * to match whichever one is shown.
 */
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.Layers
{
    public class SourceButton : MonoBehaviour
    {
        [SerializeField] private Image _bg;
        [SerializeField] private ImageFitter _logo;
        [SerializeField] private TMP_Text _sourceLabel;

        public void Init(string source, Sprite logo = null)
        {
            _logo.Sprite = logo;
            _sourceLabel.text = source;
            // Shows the logo when one is given and the label otherwise.
            _logo.gameObject.SetActive(logo != null);
            _sourceLabel.gameObject.SetActive(logo == null);
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        public void SetTheme(IUiStyle style)
        {
            // SetTheme reads the logo's active state, so it must run after Init has set that
            // state. A visible logo gives the light color at 20% alpha, and a visible label gives
            // the full light color.
            _bg.color = _logo.gameObject.activeSelf ? style.UiLight.Alpha(0.2f) : style.UiLight;
            _sourceLabel.StyleText(TextType.Regular);
        }
    }
}
