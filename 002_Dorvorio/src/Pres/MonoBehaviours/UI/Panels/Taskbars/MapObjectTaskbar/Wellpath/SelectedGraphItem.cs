/*
 * A list entry showing a selected graph item's label and color swatch, with a clear button that
 * fades in on pointer enter and out on pointer exit. Init fills the entry and hides the button.
 * Deactivate hides the entry and drops its click listeners, so whoever reuses it attaches a fresh
 * ClearButton handler.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars.MapObjectTaskbar.Wellpath
{
    public class SelectedGraphItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private Image _colorPreviewImage;
        [SerializeField] private TMP_Text _label;
        public Button ClearButton;

        [SerializeField] private FadeableElement _buttonFader;

        public void Init(string label, Color color)
        {
            _label.text = label;
            _colorPreviewImage.color = color;
            // Hidden at once rather than faded, so a reinitialised entry never briefly shows the
            // button.
            _buttonFader.HideImmediate();
        }

        public void SetTheme(IUiStyle style)
        {
            _label.StyleTextKeepSize();
            ClearButton.SetSelectableColors(SelectableStyle.Icon);
        }

        public void Deactivate()
        {
            gameObject.SetActive(false);
            // Dropping listeners means a later reuse cannot trigger the previous item's clear
            // action.
            ClearButton.onClick.RemoveAllListeners();
            _buttonFader.HideImmediate();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _buttonFader.Show();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _buttonFader.Hide();
        }
    }
}
