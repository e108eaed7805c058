/*
 * Collects a feedback type, subject and message in a modal and passes them to the platform as a
 * mailto link for the user's mail client to compose. Init fills the dropdown, sets the tab order
 * and routes both submit paths to SubmitForm, while Cancel resets the fields and closes. Init must
 * run before any submit, because SubmitForm reads _typeOptions using the dropdown index.
 */
using System.Linq;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals
{
    public class ContactModal : ModalBase
    {
        [SerializeField] private TMP_Text _infoText;
        [SerializeField] private Dropdown _typeDropdown;
        [SerializeField] private InputField _subjectInputField;
        [SerializeField] private InputField _messageInputField;
        [SerializeField] private Button _cancelButton;
        [SerializeField] private Button _submitButton;
        [SerializeField] private LabeledElement[] _labeledInput;
        private string[] _typeOptions;
        public override string ModalHeader => "Contact us";
        public override Vector2 ModalSize => new Vector2(600, 450);

        public override void Init()
        {
            // The dropdown index is used directly as an index into this array in SubmitForm, so
            // these entries must stay in the same order and count as the options set from them
            // below.
            _typeOptions = new[]
            {
                "Feature Request", "Bug Report", "Other"
            };
            
            ComponentStyling.SetOptions(_typeDropdown, _typeOptions.ToList());

            var selectableTabber = GetComponent<SelectableTabber>();
            // Tab order ends on the submit button, and the tabber's OnSubmit also calls
            // SubmitForm, so pressing enter and clicking submit reach the same method.
            selectableTabber.InitTabbing(new Selectable[] { _typeDropdown, _subjectInputField, _messageInputField, _submitButton });
            selectableTabber.OnSubmit += SubmitForm;


            _submitButton.onClick.AddListener(SubmitForm);
            _cancelButton.onClick.AddListener(Cancel);
        }

        public override void SetTheme(IUiStyle style)
        {
            ComponentStyling.StyleTextCustomSize(_infoText, 10f);

            foreach (var element in _labeledInput)
            {
                element.SetTheme(style);
            }
            
            ComponentStyling.StyleSelectable(_submitButton, style, DropdownStyle.Regular);
            ComponentStyling.StyleSelectable(_cancelButton, style, DropdownStyle.Regular);
        }

        /// <summary>
        /// No field is checked: enter on the last tabbed field and the submit button both open the
        /// mail link straight away.
        /// </summary>
        private void SubmitForm()
        {
            string email = "support@company.example";
            string subject = MyEscapeURL(_subjectInputField.text);
            // Example: dropdown index 1 gives a body that starts with "Type: Bug Report", then a
            // blank line, then the message, escaped as one string so the line breaks survive in
            // the link.
            string body = MyEscapeURL($"Type: {_typeOptions[_typeDropdown.value]}\n\n{_messageInputField.text}");

            PlatformSpecificCodeSwitcher.OpenUrl($"mailto:{email}?subject={subject}&body={body}");
        }

        private void Cancel()
        {
            _typeDropdown.value = 0;
            // Sets the shown caption to match the reset index, so the next opening shows the first
            // type.
            _typeDropdown.RefreshShownValue();
            _subjectInputField.text = "";
            _messageInputField.text = "";
            Close();
        }

        private string MyEscapeURL(string url)
        {
            // EscapeURL form-encodes spaces as "+", which a mailto subject or body would show
            // literally. Example: "Hello world" becomes "Hello+world" and then "Hello%20world".
            return UnityEngine.Networking.UnityWebRequest.EscapeURL(url).Replace("+", "%20");
        }
    }
}
