/*
 * Shows one prospect or discovery name with an icon, as the last child of its parent, themed from
 * the application's current UI style at Init.
 */
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.QuanorenData
{
    public class ProspectOrDiscoveryItemUi : MonoBehaviour
    {
        private RectTransform _rectTr;
        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());

        [SerializeField] private Image _icon;
        [SerializeField] private TMP_Text _label;
        
        public ProspectOrDiscoveryItemUi Init(string objectName)
        {
            // The game object takes the same name as the label.
            gameObject.name = objectName;
            _label.text = objectName;

            RectTr.SetAsLastSibling();

            SetTheme(Startup.ApplicationSettings.Theme.UiStyle);
            
            return this;
        }

        public void SetTheme(IUiStyle style)
        {
            // The icon is drawn at 80% alpha of the style's icon color.
            _icon.color = style.IconColor.Alpha(0.8f);
            _label.StyleTextKeepSize();
        }
    }
}
