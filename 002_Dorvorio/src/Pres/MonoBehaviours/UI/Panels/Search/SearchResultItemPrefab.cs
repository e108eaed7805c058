/*
 * One row in the search result list. Init stores the result, applies a fixed style, connects the
 * button to moving the camera to the result's coordinate, and shows the label with a sprite picked
 * from the result type. SetStyle can be called again later to restyle the row.
 */
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Widgets;
using SearchWidget = Dorvorio.Pres.MonoBehaviours.UI.Widgets.SearchWidget;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Search
{
    public class SearchResultItemPrefab : MonoBehaviour
    {
        public Button Btn;
        public Image BtnImage;
        public Image TypeIcon;
        public TMP_Text Text;

        private SearchWidget.SearchResult _result;

        public void Init(IUiStyle style, SearchWidget.SearchResult result)
        {
            _result = result;

            SetStyle(style);
            // A listener is added each time Init is called.
            Btn.onClick.AddListener(Activate);

            // A null label is shown as empty text.
            SetText(_result.Label ?? "");
            TypeIcon.sprite = result.Type.Sprite();
        }

        public void SetStyle(IUiStyle style)
        {
            // Only the font comes from the style. The size, the colours and the invisible idle
            // selectable colours are fixed values.
            Text.font = style.RegularUiFontTmp;
            Text.fontSize = 12;
            Text.color = Color.white;
            TypeIcon.color = Color.white;
            // With no sprite, the button image draws as a plain white rectangle.
            BtnImage.sprite = null;
            BtnImage.color = Color.white;
            Btn.SetSelectableColors(SelectableStyle.InvisibleIdle);
        }

        private void SetText(string inputText)
        {
            Text.text = inputText;
        }

        private void Activate()
        {
            // The camera target is the coordinate kept by Init.
            CameraManager.Instance.MoveToRect(_result.Coordinate);
        }
    }
}
