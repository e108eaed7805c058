/*
 * Modal form for entering a new project's name, description, type and sharing option, shown at 400
 * by 300 under the header "New Project". Init fills both dropdowns with fixed option lists and
 * sets the tab order. The create button runs a non-empty check on the name text.
 */
using Dorvorio.Core.Managers;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals
{
    public class NewProjectModal : ModalBase
    {
        [SerializeField] private Button _cancelButton;
        [SerializeField] private Button _createButton;

        [SerializeField] private InputField _nameInputField;
        [SerializeField] private InputField _descriptionInputField;

        [SerializeField] private Dropdown _projectTypeDropdown;
        [SerializeField] private Dropdown _projectShareSettingsDropdown;

        [Header("Stylables")]
        [SerializeField] private TextMeshProUGUI[] _textElements;
        [SerializeField] private Dropdown[] _dropdownElements;
        [SerializeField] private InputField[] _inputFields;
        [SerializeField] private ScrollRect _usersScrollRect;

        public override string ModalHeader => "New Project";
        public override Vector2 ModalSize => new Vector2(400, 300);

        /// <summary>
        /// The container calls this once, right after creating the instance in GetModal. The tab
        /// order runs name, description, type, sharing, cancel, create.
        /// </summary>
        public override void Init()
        {
            _createButton.onClick.AddListener(AddProject);
  
            var types = new[] { "Standard", "APA", "Farm in", "Farm out" };
            var sharingOptions = new[] { "Private", "Organization", "Public" };
            
            _projectTypeDropdown.SetOptions(types);
            _projectShareSettingsDropdown.SetOptions(sharingOptions);
            
            GetComponent<SelectableTabber>().InitTabbing(new Selectable[]
            {
                _nameInputField.GetComponent<Selectable>(), 
                _descriptionInputField, 
                _projectTypeDropdown, 
                _projectShareSettingsDropdown,
                _cancelButton,
                _createButton,
            });
        }

        /// <summary>
        /// Runs right after Init and again whenever the container's SetTheme is called. Each text
        /// element keeps its prefab font size, truncated to int, as its custom size.
        /// </summary>
        public override void SetTheme(IUiStyle style)
        {
            foreach (var textElement in _textElements) textElement.StyleTextCustomSize((int)textElement.fontSize);
            foreach (var dropdown in _dropdownElements) dropdown.StyleDropdown(style, DropdownStyle.Regular);
            foreach (var field in _inputFields) field.StyleInputField(style);
            _usersScrollRect.StyleScrollRect(style, false);
            _cancelButton.StyleSelectable(style, DropdownStyle.Regular);
            _createButton.StyleSelectable(style, DropdownStyle.Regular);
        }

        private void AddProject()
        {
            IsValidated(_nameInputField.text);
        }

        /// <summary>
        /// Only the exact empty string fails; whitespace-only text and null both pass.
        /// </summary>
        private bool IsValidated(string input)
        {
            return input != "";
        }
    }
}
