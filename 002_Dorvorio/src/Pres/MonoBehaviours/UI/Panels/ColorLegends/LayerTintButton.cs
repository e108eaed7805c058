/*
 * A pooled button that shows an icon and a label; Init rewires its click handler and content, and
 * SetTheme applies the UI style.
 */
using System;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.ColorLegends
{
    /// <summary>
    /// A button marking layer tinting.
    /// </summary>
    public class LayerTintButton : MonoBehaviour
    {
        public Button Button => _button;

        [SerializeField] private Button _button;
        [SerializeField] private Image _icon;
        [SerializeField] private TMP_Text _text;

        public LayerTintButton Init(Action onClick, Sprite icon, string text)
        {
            // Earlier listeners are removed first, because a reused button would otherwise also
            // fire its previous handlers.
            _button.onClick.RemoveAllListeners();
            _button.onClick.AddListener(() => onClick());
            _icon.sprite = icon;
            _text.text = text;
            SetTheme(ApplicationSettings.Theme.UiStyle);

            return this;
        }

        public void SetTheme(Theme.IUiStyle style)
        {
            _button.StyleSelectable(style, DropdownStyle.Regular);
        }
    }
}
