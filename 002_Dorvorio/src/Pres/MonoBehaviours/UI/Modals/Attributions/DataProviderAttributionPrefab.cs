/*
 * One data provider entry in the attributions dialog. Init makes its button open the public Url
 * field through Unity's Application.OpenURL and applies the current theme. SetTheme only styles
 * the name as a small label; the logo and button keep their prefab look.
 */
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;

using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Attributions
{
    public class DataProviderAttributionPrefab : MonoBehaviour
    {
        [SerializeField] private Image _logo;
        [SerializeField] private TMPro.TMP_Text _name;
        [SerializeField] private Button _btn;
        public string Url;

        public void Init()
        {
            _btn.onClick.AddListener(() =>
            {
                Application.OpenURL(Url);
            });
            
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        public void SetTheme(IUiStyle style)
        {
            _name.StyleText(TextType.SmallLabel);
        }
    }
}
