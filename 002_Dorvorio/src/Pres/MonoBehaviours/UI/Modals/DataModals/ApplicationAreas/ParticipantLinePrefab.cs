/*
 * Drives one editable participant row in a form: a company dropdown, a role dropdown, three share
 * percentage inputs, two flag toggles and a remove button. BaseInit wires the widgets so that
 * every edit, dropdown selection and toggle flip raises OnChanged. When the modal's validation
 * flag is on, BaseInit also builds one validator per field. Init then loads a Participant and the
 * selectable companies into the widgets. The validators compare live widget values with the saved
 * Participant and feed HasUnsavedChanged. GetCurrentData reads the widgets back into a new
 * Participant, while the toggle states are exposed through MarkedAsDelivers and MarkedAsFeePayer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.MonoBehaviours.UI.Components.SearchableList;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.NOD.Applications;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ApplicationAreas
{
    public class ParticipantLinePrefab : MonoBehaviour
    {
        /// <summary>
        /// Placeholder label put first in the company options; when it is selected, CompanyName
        /// reads as an empty string.
        /// </summary>
        private const string LEASE_EMPTY_OPTION = "-- company --";

        private RectTransform _rectTr;

        /// <summary>
        /// Looks the RectTransform up on first access and caches it for later calls.
        /// </summary>
        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());

        // -------- UIFields --------
        [SerializeField] private Image _companyColorImage;
        [SerializeField] private SearchableDropdown _companyDropdown;
        [SerializeField] private LabeledSymbol _notLoadedCompanyPreview;
        [SerializeField] private SearchableDropdown _roleDropdown;
        [SerializeField] private TMP_InputField _preferredShareInput;
        [SerializeField] private TMP_InputField _lowerShareInput;
        [SerializeField] private TMP_InputField _upperShareInput;
        [SerializeField] private Toggle _deliversToggle;
        [SerializeField] private Toggle _paysFeeToggle;
        [SerializeField] private Button _removeButton;

        [SerializeField] private TMP_Text[] _text;


        /// <summary>
        /// Raised for every field edit, dropdown selection or toggle click wired in BaseInit, but
        /// not for the silent toggle updates in SetDelivers and SetPaysFee.
        /// </summary>
        public Action OnChanged;
        /// <summary>
        /// Raised when the remove button is clicked.
        /// </summary>
        public Action OnRemove;

        /// <summary>
        /// Company dropdown options, led by the placeholder; empty when no companies were given,
        /// which disables the dropdown.
        /// </summary>
        private ILabelPair[] _licenseeOptions;

        /// <summary>
        /// Filled by InitValidation in the order company, role, preferred, lower, upper share;
        /// stays empty when form validation is off, so HasUnsavedChanged is then never refreshed.
        /// </summary>
        private readonly List<IInputValidationElement> _inputValidators = new List<IInputValidationElement>();
        public readonly BoolWatchable HasUnsavedChanged = new BoolWatchable();

        private void RefreshHasUnsavedChanged()
        {
            // True when any validator reports a difference between its field and the saved
            // Participant.
            HasUnsavedChanged.Value = _inputValidators.HasAny(v => v.HasUnsavedChanged);
        }


        // -------- Behavior --------
        /// <summary> Can be null if editing. </summary>
        public Participant Data { get; private set; }

        /// <summary>
        /// Mirrors the delivers toggle; a user click sets it with notification, which raises
        /// OnChanged through the handler added in BaseInit.
        /// </summary>
        public readonly BoolWatchable MarkedAsDelivers = new BoolWatchable();
        public readonly BoolWatchable MarkedAsFeePayer = new BoolWatchable();

        /// <summary>
        /// Set to true by Init and handed to every validator together with the loading flag.
        /// </summary>
        private readonly BoolWatchable _hasData = new BoolWatchable();

        /// <summary>
        /// Returns this so creation and setup can be chained. The remove button and share input
        /// listeners are cleared before being added, but the dropdown, toggle and watchable
        /// subscriptions are not, so each further call adds another set of handlers.
        /// </summary>
        public ParticipantLinePrefab BaseInit(BoolWatchable isLoadingData)
        {
            _removeButton.onClick.RemoveAllListeners();
            _removeButton.onClick.AddListener(() => OnRemove?.Invoke());

            // Role dropdown options
            _roleDropdown.SetOptions(new[] { "O", "P", "O/P" }.Select(GetDataToPrettyRole), 0);

            // Input recalculation listeners
            foreach (var input in new[] { _preferredShareInput, _lowerShareInput, _upperShareInput })
            {
                input.onValueChanged.RemoveAllListeners();
                // InputChanged takes an optional string, so it fits the input field's string event
                // directly.
                input.onValueChanged.AddListener(InputChanged);
            }

            // Setup Dropdown Changed actions
            _companyDropdown.OnValueChanged += _ => InputChanged();
            _roleDropdown.OnValueChanged += _ => InputChanged();

            // Setup toggle change actions
            _deliversToggle.onValueChanged.AddListener(MarkedAsDelivers.Set);
            _paysFeeToggle.onValueChanged.AddListener(MarkedAsFeePayer.Set);
            MarkedAsDelivers.OnValueChanged += () => InputChanged();
            MarkedAsFeePayer.OnValueChanged += () => InputChanged();

            // setup input validation system
            if (ApplicationAreaDataModal.UseFormValidationSystem)
            {
                InitValidation(isLoadingData);
            }

            return this;
        }

        /// <summary>
        /// Each validator gets the field's RectTransform, the loading and has-data flags, its value
        /// rule, a getter for the saved value, a getter for the live value and a setter for the
        /// widget.
        /// </summary>
        private void InitValidation(BoolWatchable isLoadingData)
        {
            // Accepts any text, so the company and role fields never fail validation.
            var basicString = new ValidationData<string>(string.Empty, string.Empty, _ => true);
            // Shares fail validation outside 0 to 100 inclusive; for example, 100 passes and 100.5
            // fails.
            var percentData = new ValidationData<double>("Expecting a percentage\n[ 0-100% ]", string.Empty, ValidatePercentage);

            // Form validation for Company name dropdown
            var companyNameValidator = new InputValidationElement<string>(_companyDropdown.RectTr,
                    isLoadingData, _hasData,
                    basicString, GetSavedCompanyName, () => CompanyName, SetCompanyName)
                .SubscribeSearchDropdown(_companyDropdown);
            _inputValidators.Add(companyNameValidator);

            // Form validation for Role dropdown
            var roleValidator = new InputValidationElement<string>(_roleDropdown.RectTr,
                    isLoadingData, _hasData, basicString,
                    GetSavedRole, () => Role, SetRole)
                .SubscribeSearchDropdown(_roleDropdown);
            _inputValidators.Add(roleValidator);

            // Form validation for Preferred share
            var prefShareValidator = new InputValidationElement<double>(_preferredShareInput.RectTr(),
                    isLoadingData, _hasData,
                    percentData, GetSavedPreferredShare,
                    () => PreferredShare, SetPreferredShare)
                .SubscribeInputField(_preferredShareInput);
            _inputValidators.Add(prefShareValidator);

            // Form validation for Lower share
            var lowerShareValidator = new InputValidationElement<double>(_lowerShareInput.RectTr(),
                    isLoadingData, _hasData,
                    percentData, GetSavedLowerShare,
                    () => LowerShare, SetLowerShare)
                .SubscribeInputField(_lowerShareInput);
            _inputValidators.Add(lowerShareValidator);

            // Form validation for upper share
            var upperShareValidator = new InputValidationElement<double>(_upperShareInput.RectTr(),
                    isLoadingData, _hasData,
                    percentData, GetSavedUpperShare,
                    () => UpperShare, SetUpperShare)
                .SubscribeInputField(_upperShareInput);
            _inputValidators.Add(upperShareValidator);

            // subscribe the validators to all handle unsaved changed
            foreach (var validator in _inputValidators)
            {
                // A change in any validator re-evaluates the row-wide HasUnsavedChanged.
                validator.HasUnsavedChanged.OnValueChanged += RefreshHasUnsavedChanged;
            }
        }

        /// <summary>
        /// Initialize the prefab with existing data. Pass <c>null</c> to clear data.
        /// </summary>
        public void Init(Participant data, bool delivers, bool paysFee, string[] availableCompanies, bool allowEditing)
        {
            // Data is assigned before the company options are built, because
            // RefreshLicenseeDropdown uses it to preselect the saved company and to fill the
            // fallback preview.
            Data = data;
            _hasData.Value = true;

            // Assign available companies.
            AssignAvailableCompanies(availableCompanies);

            // Only a non-null participant writes the role and share fields.
            if (data != null)
            {
                _roleDropdown.TrySetValue(GetDataToPrettyRole(data.OperatorPartner), false);
                // Shares are written with the invariant culture, so 12.5 becomes "12.5", which
                // ParseDouble reads back with the same culture.
                _preferredShareInput.text = data.SharePreferred.ToString(CultureInfo.InvariantCulture);
                _lowerShareInput.text = data.ShareLower.ToString(CultureInfo.InvariantCulture);
                _upperShareInput.text = data.ShareUpper.ToString(CultureInfo.InvariantCulture);
            }

            // Color refreshing
            TryRefreshCompanyColor(data?.CompanyName);

            // Dropdown options for licensees
            RefreshLicenseeDropdown();

            // Toggles
            SetDelivers(delivers);
            SetPaysFee(paysFee);

            // remove button 
            _removeButton.gameObject.SetActive(allowEditing);

            // Input validators
            RefreshInputValidators();
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        public void SetTheme(IUiStyle style)
        {
            _companyDropdown.SetTheme(style, DropdownStyle.Regular);
            _roleDropdown.SetTheme(style, DropdownStyle.Regular);
            _preferredShareInput.StyleInputField(style, false);
            _lowerShareInput.StyleInputField(style, false);
            _upperShareInput.StyleInputField(style, false);
            _deliversToggle.GetComponent<ToggleButtonSpriteSwap>().SetTheme(style);
            _paysFeeToggle.GetComponent<ToggleButtonSpriteSwap>().SetTheme(style);
            ComponentStyling.StyleButton(_removeButton, style, SelectableStyle.Icon, true);

            ComponentStyling.StyleText(_text, TextType.Regular);
        }

        public void AssignAvailableCompanies(string[] companies)
        {
            // Built with addEmptyFirstOption set to true, so a non-empty list starts with the
            // placeholder.
            _licenseeOptions = GetCompanyColorPairs(companies, true);
            RefreshLicenseeDropdown();
        }

        /// <summary>
        /// With no options, the dropdown is disabled, and a read-only preview shows the saved
        /// company and its color if a participant is loaded. With options, the dropdown receives
        /// them and the preview is hidden.
        /// </summary>
        private void RefreshLicenseeDropdown()
        {
            var hasLicensees = _licenseeOptions.HasContent();
            _companyDropdown.IsInteractable = hasLicensees;

            _notLoadedCompanyPreview.gameObject.SetActive(!hasLicensees && Data != null);
            if (_notLoadedCompanyPreview.gameObject.activeSelf)
            {
                var label = new ColorLabelPair(Data.CompanyName, Singleton<ColorManager>.Instance.GetCompanyColor(Data.CompanyName));
                _notLoadedCompanyPreview.Init(label);
                _notLoadedCompanyPreview.gameObject.SetActive(true);
            }

            if (hasLicensees)
            {
                // Preselects the option whose label equals the saved company name; with no match
                // or no participant, index 0 (the placeholder) is selected. For example, options
                // [placeholder, A, B] with saved company B select index 2.
                var initialOption = Data != null ? _licenseeOptions.FirstOrDefault(o => o.Label == Data.CompanyName) : null;
                _companyDropdown.SetOptions(_licenseeOptions, initialOption != null ? _licenseeOptions.IndexOf(initialOption) : 0);
                _notLoadedCompanyPreview.gameObject.SetActive(false);
            }
        }

        private void TryRefreshCompanyColor(string company)
        {
            var color = Singleton<ColorManager>.Instance.GetCompanyColor(company);
            _companyColorImage.color = color;
        }

        /// <summary>
        /// Updates the toggle, its sprites and the watchable without notifications, so loading a
        /// row does not raise OnChanged; the sprites are refreshed explicitly.
        /// </summary>
        public void SetDelivers(bool delivers)
        {
            _deliversToggle.SetIsOnWithoutNotify(delivers);
            _deliversToggle.GetComponent<ToggleButtonSpriteSwap>().RefreshSprites();
            MarkedAsDelivers.SetWithoutNotify(delivers);
        }

        public void SetPaysFee(bool paysFee)
        {
            _paysFeeToggle.SetIsOnWithoutNotify(paysFee);
            _paysFeeToggle.GetComponent<ToggleButtonSpriteSwap>().RefreshSprites();
            MarkedAsFeePayer.SetWithoutNotify(paysFee);
        }

        /// <summary>
        /// Does nothing when form validation is off, because the list is empty; Init calls it after
        /// all fields are filled.
        /// </summary>
        public void RefreshInputValidators()
        {
            foreach (var validator in _inputValidators)
            {
                validator.RefreshIndicators();
            }
        }

        // -------- Input Getters -------- //
        private void InputChanged(string _ = null)
        {
            OnChanged?.Invoke();
        }

        private string CompanyName
        {
            get
            {
                // Without options the dropdown is disabled, so the saved company name stands as
                // the value.
                if (!_licenseeOptions.HasContent())
                {
                    return GetSavedCompanyName();
                }

                // The placeholder maps to an empty name rather than to its label text.
                return _companyDropdown.ValueText == LEASE_EMPTY_OPTION
                    ? string.Empty
                    : _companyDropdown.ValueText;
            }
        }

        private string GetSavedCompanyName() => Data?.CompanyName;

        private void SetCompanyName(string input)
        {
            _companyDropdown.TrySetValue(input, true);
        }

        private bool ValidateCompanyName(string value)
        {
            return true;
        }

        // Role
        private string Role => GetPrettyToDataRole(_roleDropdown.ValueText);

        /// <summary>
        /// Saved roles are stored as codes such as "P"; SetRole turns them into the long label that
        /// the dropdown holds.
        /// </summary>
        private string GetSavedRole() => Data?.OperatorPartner;

        private void SetRole(string input)
        {
            _roleDropdown.TrySetValue(GetDataToPrettyRole(input), false);
        }

        private bool ValidateRole(string value)
        {
            return true;
        }

        // Preferred share
        private double PreferredShare => ParseDouble(_preferredShareInput.text);

        /// <summary>
        /// Without a participant, the saved share counts as 0.
        /// </summary>
        private double GetSavedPreferredShare() => Data?.SharePreferred ?? 0;

        private void SetPreferredShare(double input)
        {
            _preferredShareInput.text = input.ToString(CultureInfo.InvariantCulture);
        }

        // lower share
        private double LowerShare => ParseDouble(_lowerShareInput.text);

        private double GetSavedLowerShare() => Data?.ShareLower ?? 0;

        private void SetLowerShare(double input)
        {
            _lowerShareInput.text = input.ToString(CultureInfo.InvariantCulture);
        }

        // Upper share
        private double UpperShare => ParseDouble(_upperShareInput.text);

        private double GetSavedUpperShare() => Data?.ShareUpper ?? 0;

        private void SetUpperShare(double input)
        {
            _upperShareInput.text = input.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary> Can be used to validate any double that is expected to be a percentage value. </summary>
        private bool ValidatePercentage(double percentage)
        {
            return percentage >= 0 && percentage <= 100;
        }


        /// <summary>
        /// Constructs a <see cref="Participant"/> based on the data in the prefab.
        /// </summary>
        public Participant GetCurrentData()
        {
            // Built from live widget values only; the delivers and fee-payer flags are not part of
            // the result and are read from the two watchables instead.
            return new Participant(CompanyName, Role, PreferredShare, LowerShare, UpperShare);
        }

        private double ParseDouble(string text, double fallback = 0)
        {
            // Only a decimal point is allowed, so a sign, a thousands separator or surrounding
            // spaces make parsing fail. For example, "12.5" gives 12.5, while "-5", "1,000" and an
            // empty field all give the fallback 0.
            var success = double.TryParse(text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var result);
            return success ? result : fallback;
        }

        public static ILabelPair[] GetCompanyColorPairs(string[] companies, bool addEmptyFirstOption)
        {
            // Input without content gives an empty array, without the placeholder even when one
            // was requested.
            if (!companies.HasContent())
            {
                return Array.Empty<ILabelPair>();
            }

            var colorManager = Singleton<ColorManager>.Instance;

            var options = companies.Select(c => (ILabelPair)new ColorLabelPair(c, colorManager.GetCompanyColor(c)));
            if (addEmptyFirstOption)
            {
                // Union keeps the placeholder first but, unlike Concat, also drops elements equal
                // to earlier ones.
                return new ILabelPair[] { new IconLabelPair(LEASE_EMPTY_OPTION, null) }.Union(options).ToArray();
            }

            return options.ToArray();
        }

        /// <summary>
        /// Maps stored role codes to the labels shown in the role dropdown.
        /// </summary>
        private static readonly Dictionary<string, string> _rolePrettyNames = new Dictionary<string, string>
        {
            { "O", "Operator" },
            { "P", "Partner" },
            { "O/P", "Operator/Partner" }
        };

        /// <summary>
        /// Unknown codes pass through unchanged; for example, "X" stays "X".
        /// </summary>
        public static string GetDataToPrettyRole(string data) => _rolePrettyNames.GetValueOrDefault(data, data);
        /// <summary>
        /// Reverse lookup by scanning the values: "Partner" gives "P", and a label not in the table
        /// is returned as it is.
        /// </summary>
        public static string GetPrettyToDataRole(string pretty)
        {
            foreach (var pair in _rolePrettyNames)
            {
                if (pair.Value == pretty)
                {
                    return pair.Key;
                }
            }
            return pretty;
        }
    }
}
