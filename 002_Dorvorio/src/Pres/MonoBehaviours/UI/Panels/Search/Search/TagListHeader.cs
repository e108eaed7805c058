using Dorvorio.Pres.MonoBehaviours.UI.Panels.Search.Search.Extensions;
using TMPro;
using Tacticsoft;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Search.Search
{
    /// <summary>
    /// Renders a grouping header within the TagListView.
    /// This is required to be a TableViewCell and not a regular GameObject due to the limitations of the apps UI optimisation.
    /// </summary>
    public class TagListHeader : TableViewCell
    {
        [SerializeField]
        private Image _iconRenderer = null;
        [SerializeField]
        private TextMeshProUGUI _textField = null;

        private Image IconRenderer => _iconRenderer;
        public Sprite Icon
        {
            get => _iconRenderer.sprite;
            set => _iconRenderer.sprite = value;
        }

        private TextMeshProUGUI TextField => _textField;
        public string Text
        {
            get => _textField.text;
            set => _textField.text = value;
        }
    }
}
