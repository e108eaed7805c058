/*
 * Edits one participant in an ownership split: a company dropdown, a share input and a remove
 * button. Init clears earlier listeners and wires them again, so a row can be re-initialised.
 * Every selection change, finished share edit and removal fires the data-changed callback. In edit
 * mode the options begin with a "-- company --" placeholder; in read-only mode an unknown value is
 * shown as a single gray option. The share text is parsed in the current culture and becomes 0
 * when it cannot be parsed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MonoBehaviours.UI.Components.SearchableList;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Generic.Assets.Ownership;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Ownership
{
    public class ParticipantsOwnership : MonoBehaviour
    {
        public SearchableDropdown ParticipantDropdown;
        public TextMeshProUGUI ParticipantName;
        public TMP_InputField ParticipantShare;
        public Button ButtonRemoveParticipant;
        [SerializeField] private TextMeshProUGUI _sharePercentLabel;
        [SerializeField] private GameObject _arrow;

        public string ParticipantCompanyName => ParticipantDropdown.ValueText;
        public double Share => ParseShareInput(ParticipantShare.text);

        private Action _onDataChanged;
        private bool _isInEditMode;

        /// <summary>
        /// Subscribed here rather than in Init so that re-initialising does not add duplicate theme
        /// handlers; OnDestroy removes it.
        /// </summary>
        private void Start()
        {
            ApplicationSettings.OnSetTheme += OnThemeChanged;
        }

        public void Init(string selectedValue, string[] options,  Action onDataChanged, Action<ParticipantsOwnership> _onRemoved, bool isInEditMode = false)
        {
            // Unsubscribe first.
            ButtonRemoveParticipant.onClick.RemoveAllListeners();
            // Assigning null drops every handler on the delegate, not just the one added by an
            // earlier Init.
            ParticipantDropdown.OnValueChanged = null;
            ParticipantShare.onEndEdit.RemoveAllListeners();
            
            _onDataChanged = onDataChanged;
            // Must be set before PopulateParticipantOptions, which reads the field to choose
            // between the read-only and edit-mode cases.
            _isInEditMode = isInEditMode;
            
            PopulateParticipantOptions(selectedValue, options, isInEditMode);
            ButtonRemoveParticipant.gameObject.SetActive(isInEditMode);
            SetEditable(isInEditMode);
            
            // The data-changed callback runs before the removed callback, and Destroy only takes
            // effect at the end of the frame.
            ButtonRemoveParticipant.onClick.AddListener(() =>
            {
                _onDataChanged?.Invoke();
                _onRemoved?.Invoke(this);
                Destroy(gameObject);
            });

            ParticipantDropdown.OnValueChanged += _ =>
            {
                
                ParticipantName.text = ParticipantDropdown.ValueText;
                _onDataChanged?.Invoke();
            };
            // Fires once when editing ends, not on every keystroke.
            ParticipantShare.onEndEdit.AddListener((input) =>
            {
                _onDataChanged?.Invoke();
            });
            
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        /// <summary>
        /// Only the company choice is checked: an empty value or the placeholder is invalid, and
        /// the share is not considered.
        /// </summary>
        public bool IsValid()
        {
            return !string.IsNullOrEmpty(ParticipantDropdown.ValueText) && ParticipantDropdown.ValueText != "-- company --";
        }

        /// <summary>
        /// When the value is among the options, its index is looked up in the built list, which is
        /// shifted by one in edit mode because of the placeholder. Otherwise, read-only mode shows
        /// only the value in gray, and edit mode selects the placeholder for an empty value. Any
        /// other value is merged in sorted order; for example, options B and D with the value C
        /// give placeholder, B, C, D, and index 2 is selected.
        /// </summary>
        private void PopulateParticipantOptions(string selectedValue, string[] options, bool addEmptyFirstOption)
        {
            ILabelPair[] labelPair = GetCompanyColorPairs(options, addEmptyFirstOption);
            ParticipantDropdown.SetOptions(labelPair);

            if (options.Length > 0 && options.Contains(selectedValue))
            {
                int index = Array.FindIndex(labelPair, o =>  o.Label == selectedValue);
                ParticipantDropdown.SetValue(index);
                return;
            }

            
            if (!_isInEditMode)
            {
                ILabelPair newPair =  new ColorLabelPair(selectedValue, AppManagers.ColorManager.FallbackGrayColor.ToUnityColor());
                ParticipantDropdown.SetOptions(new []{ newPair});
                return;
            }
            
            if (string.IsNullOrEmpty(selectedValue))
            {
                ParticipantDropdown.SetValue(0);
                return;
            }
            
            ILabelPair newLabelPair =  new ColorLabelPair(selectedValue, AppManagers.Singleton<ColorManager>.Instance.GetCompanyColor(selectedValue));
            // The placeholder is filtered out before sorting so it stays first once it is inserted
            // again below.
            var sortedList = labelPair.Where(o => o.Label != "-- company --").Append(newLabelPair).OrderBy(o => o.Label).ToList();
            if (addEmptyFirstOption) sortedList.Insert(0, new IconLabelPair("-- company --", null));
            
            ParticipantDropdown.SetOptions(sortedList.ToArray());
            int newIndex = Array.FindIndex(sortedList.ToArray(), o =>  o.Label == selectedValue);
            ParticipantDropdown.SetValue(newIndex);
        }

        private ILabelPair[] GetCompanyColorPairs(string[] companies, bool addEmptyFirstOption)
        {
            // Empty input gives an empty array, with no placeholder even in edit mode.
            if (!companies.HasContent()) return Array.Empty<ILabelPair>();
            
            ColorManager colorManager = AppManagers.Singleton<ColorManager>.Instance;
            IEnumerable<ILabelPair> labelPair = companies.Select(c => (ILabelPair)new ColorLabelPair(c, colorManager.GetCompanyColor(c)));
            return addEmptyFirstOption ? new IconLabelPair[] { new("-- company --", null) }.Union(labelPair).ToArray() : labelPair.ToArray();
        }

        /// <summary>
        /// Also shows or hides the remove button and the arrow, so read-only rows offer no way to
        /// change or remove a participant.
        /// </summary>
        public void SetEditable(bool isEditable)
        {
            ParticipantDropdown.SetDropdownButtonInteractable(isEditable);
            ParticipantShare.readOnly = !isEditable;
            ButtonRemoveParticipant.gameObject.SetActive(isEditable);
            _arrow.SetActive(isEditable);
        }
        
        private void SetTheme(IUiStyle style)
        {
            ParticipantDropdown.SetTheme(style, DropdownStyle.Regular);
            ParticipantName.StyleText();
            ParticipantShare.StyleInputField(style);
            ButtonRemoveParticipant.StyleButton(style, SelectableStyle.Icon, true);
            _sharePercentLabel.StyleText();
        }
        
        private void OnThemeChanged(ITheme theme)
        {
            SetTheme(theme.UiStyle);
        }
        
        private void OnDestroy()
        {
            ApplicationSettings.OnSetTheme -= OnThemeChanged;
        }
        
        /// <summary>
        /// NumberStyles.Any allows group separators and currency symbols, so in en-US "12,5" parses
        /// as 125 while a comma-decimal culture gives 12.5; unparsable text leaves the out value at
        /// 0.
        /// </summary>
        private double ParseShareInput(string input)
        {
            double.TryParse(input, NumberStyles.Any, CultureInfo.CurrentCulture, out double doubleValue);
            return doubleValue;
        }

        /// <summary>
        /// Builds the licensee from the current dropdown text and the parsed share, with no
        /// validation; call IsValid first if the placeholder must be rejected.
        /// </summary>
        public GenericLicensee GetLicenseeData()
        {
            return new GenericLicensee(ParticipantDropdown.ValueText, ParseShareInput(ParticipantShare.text));
        }
    }
}
