/*
 * Table row for one search result. Its checkbox mirrors whether the row's SearchTag has a
 * ToggleTag chip, and clicking it adds or removes that chip through TagAssistedSearch. Hovering
 * recolours the label and swaps the toggle's sprite.
 */
using TMPro;
using Tacticsoft;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Search.Search
{
    /// <summary>
    /// Renders a single tag with a checkbox within the TagListView.
    /// This is required to be a TableViewCell and not a regular GameObject due to the limitations of the apps UI optimisation.
    /// </summary>
    [RequireComponent(typeof(Toggle))]
    public class TagListItem : TableViewCell, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Set again each time the pooled cell is reused for another row.
        /// </summary>
        private SearchTag _tag;
        private Toggle _toggle;

        [SerializeField]
        private Color _hoverColor = Color.black;
        [SerializeField]
        private Color _unHoveredColor = Color.white;

        [SerializeField]
        private TextMeshProUGUI _textField = null;
        private TextMeshProUGUI TextField => _textField;

        public string Name
        {
            get => TextField.text;
            set => TextField.text = value;
        }

        public SearchTag Tag
        {
            get => _tag;
            set
            {
                _tag = value;
                // Setting isOn can raise onValueChanged. Because isOn now matches ToggleTag, the
                // guards in AddTag and RemoveTag make that call do nothing, so filling a reused
                // cell never adds or removes a chip.
                _toggle.isOn = Tag.ToggleTag != null;
            }
        }

        public TagAssitedSearch TagAssistedSearch { get; set; }

        public void Awake()
        {
            _toggle = GetComponent<Toggle>();
        }

        public void OnEnable()
        {
            // The listener exists only while the cell is enabled, so disabled pooled cells ignore
            // changes and re-enabling does not stack listeners.
            _toggle.onValueChanged.AddListener(OnToggleValueChanged);
        }

        public void OnDisable()
        {
            _toggle.onValueChanged.RemoveListener(OnToggleValueChanged);
        }

        public void AddTag()
        {
            // Guards against a second chip for the same tag.
            if (Tag.ToggleTag == null)
            {
                TagAssistedSearch.AddActiveTag(Tag);
            }
        }

        public void RemoveTag()
        {
            if (Tag.ToggleTag != null)
            {
                TagAssistedSearch.RemoveActiveTag(Tag);
            }
        }

        public void OnToggleValueChanged(bool isOn)
        {
            if (isOn)
            {
                AddTag();
            }
            else
            {
                RemoveTag();
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            TextField.color = _hoverColor;
            // GetComponent runs on each pointer event, so this object must carry a
            // ToggleButtonSpriteSwap.
            GetComponent<ToggleButtonSpriteSwap>().SetHoverSprite();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            TextField.color = _unHoveredColor;
            GetComponent<ToggleButtonSpriteSwap>().UpdateSprite();
        }
    }
}
