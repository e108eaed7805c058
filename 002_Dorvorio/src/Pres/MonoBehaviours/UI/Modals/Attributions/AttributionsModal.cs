/*
 * Static attributions dialog. Init applies the current theme and initializes every provider entry.
 * SetTheme styles the headers, the sub-headers in the style's blue and the body text, then chooses
 * which logo backgrounds to show from the theme's brightness.
 */
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;

using UnityEngine;
using UnityEngine.UI;
namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Attributions
{
    public class AttributionsModal : ModalBase
    {
        [SerializeField] private DataProviderAttributionPrefab[] _attributionPrefabs;
        [SerializeField, Space(10)] private TMPro.TMP_Text[] _headers;
        [SerializeField] private TMPro.TMP_Text[] _subHeaders;
        [SerializeField] private TMPro.TMP_Text[] _text;
        [SerializeField] private Image[] _darkLogoBg, _whiteLogoBg;

        public override string ModalHeader => "Attributions";
        public override Vector2 ModalSize => new Vector2(820, 415);

        public override void Init()
        {
            // Themes itself with the current application style, so it looks right before any
            // outside SetTheme call.
            SetTheme(ApplicationSettings.Theme.UiStyle);

            foreach (var p in _attributionPrefabs)
                p.Init();
        }

        public override void SetTheme(IUiStyle style)
        {
            foreach (var p in _attributionPrefabs)
                p.SetTheme(style);
            
            foreach (var h in _headers)
                h.StyleText(TextType.Header3);
            
            foreach (var sh in _subHeaders)
            {
                sh.StyleText(TextType.Regular);
                sh.color = style.UiBlue;
            }
            
            foreach (var t in _text)
                t.StyleText(TextType.Regular);

            // A UiDark colour with grayscale below 0.4 counts as dark. A dark theme enables only
            // the white backgrounds; any other theme enables only the black ones.
            var isDark = style.UiDark.grayscale < .4f;
            foreach (var l in _darkLogoBg)
            {
                l.enabled = !isDark;
                l.color = Color.black;
            }
            
            foreach (var l in _whiteLogoBg)
            {
                l.enabled = isDark;
                l.color = Color.white;
            }
        }
    }
}
