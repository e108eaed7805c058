/*
 * Exposes a tag row's icon, color, name and button callbacks as properties that read and write
 * straight through to its serialized image, text and buttons, and applies text and icon-button
 * styling to them.
 */
using System;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.TagsPanel {
    public class EditableTagListItem : MonoBehaviour {
        #region Editor fields
        [SerializeField]
        private Image    _image;
        [SerializeField]
        private TMP_Text _text;
        [SerializeField]
        private Button   _editButton;
        [SerializeField]
        private Button _deleteButton;
        #endregion

        /// <summary>
        /// Icon and Color act on the same Image, so setting Color tints whatever sprite was
        /// assigned through Icon.
        /// </summary>
        public Sprite Icon {
            get => _image.sprite;
            set => _image.sprite = value;
        }

        public Color Color {
            get => _image.color;
            set => _image.color = value;
        }

        public string Name {
            get => _text.text;
            set => _text.text = value;
        }

        /// <summary>
        /// Each assignment adds another listener instead of replacing the previous one, so setting
        /// it twice makes a single click run both actions.
        /// </summary>
        public Action OnDeleteClicked {
            set => _deleteButton.onClick.AddListener(() => value());
        }

        public Action OnEditClicked {
            set => _editButton.onClick.AddListener(() => value());
        }

        public void SetTheme(IUiStyle style) {
            ComponentStyling.StyleText(_text, TextType.Regular);
            ComponentStyling.SetSelectableColors(_editButton,   SelectableStyle.Icon);
            ComponentStyling.SetSelectableColors(_deleteButton, SelectableStyle.Icon);
        }
    }
}
