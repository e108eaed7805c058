/*
 * Chip for an active tag. It shows the tag's token, keeps Tag.IsActive in step with its Toggle,
 * and tells the tag when the pointer hovers over it. It removes itself through TagAssistedSearch,
 * which clears the links, destroys the chip and refreshes the list.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Search.Search
{
    /// <summary>
    /// Renders an active tag with a toggle.
    /// </summary>
    [RequireComponent(typeof(Toggle))]
    public class ToggleTag : MonoBehaviour, IPointerEnterHandler
    {
        private SearchTag _tag;

        [SerializeField]
        private TextMeshProUGUI _nameField = null;

        public SearchTag Tag
        {
            get => _tag;
            set
            {
                _tag = value;
                NameField.text = _tag.Token;
            }
        }

        private TextMeshProUGUI NameField => _nameField;

        public TagAssitedSearch TagAssistedSearch { get; set; }

        public void Start()
        {
            var toggle = GetComponent<Toggle>();
            // isOn is set before the listener is added, so this first sync does not write IsActive
            // back. Tag must be assigned before Start, and AddActiveTag does this right after
            // Instantiate.
            toggle.isOn = Tag.IsActive;
            toggle.onValueChanged.AddListener(OnToggleValueChanged);
        }

        private void OnToggleValueChanged(bool isOn)
        {
            Tag.IsActive = isOn;
        }

        [JetBrains.Annotations.UsedImplicitly]
        public void RemoveTag()
        {
            // Goes through TagAssistedSearch rather than destroying the chip directly, so the
            // active list and the tag's back-link are updated too.
            TagAssistedSearch.RemoveActiveTag(this);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            Tag.OnHighlighted();
        }
    }
}
