/*
 * Backs one editable prospect case in a data modal: it shows a saved case, tracks edits and builds
 * a new case from what is on screen. Init caches the child controls, hooks every field and
 * dropdown to InvokeInputChange and sets per-field decimal limits. InitValidation then registers a
 * validator per value; each one reads the saved value through a GetSaved accessor, the live value
 * through a property and writes back through a Set method. SetInput stores the case, fills the
 * controls with change events held back by _pauseChange, and raises OnEdited once at the end.
 * GetCurrent reads every control again to produce the edited case.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.NOD.Prospect;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ProspectData
{
    public class ProspectCaseInput : MonoBehaviour
    {
        private RectTransform _rectTr;
        /// <summary>
        /// Looks up the RectTransform on first use and reuses it after that.
        /// </summary>
        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());

        [SerializeField] private Button _deleteCaseButton;

        [SerializeField] private LabeledElement _hydrocarbonCaseInput;
        /// <summary>
        /// Read from the dropdown index on each access, so it always reflects what is shown. Index
        /// 0 gives Oil and index 4 ("Not set") gives NotSet.
        /// </summary>
        private Dorvorio.Shared.Models.NOD.Prospect.HydrocarbonCase HydrocarbonCase =>
            ParsePrettyHcCaseName(_hydrocarbonCaseInput.DropdownTmp.value);

        private Dorvorio.Shared.Models.NOD.Prospect.HydrocarbonCase GetSavedHydrocarbonCase()
        {
            // Reads _lastSavedCase directly, so a case must have been stored by SetInput before
            // this is called.
            return _lastSavedCase.HcCase;
        }

        private void SetHydrocarbonCase(Dorvorio.Shared.Models.NOD.Prospect.HydrocarbonCase input)
        {
            // Writes the enum's numeric value straight into the dropdown index, while reading goes
            // through ParsePrettyHcCaseName. The round trip only holds while the enum values line
            // up with the option order in GetPrettyHcCaseNames.
            _hydrocarbonCaseInput.DropdownTmp.value = (int) input;
        }
        private bool ValidateHydrocarbonCase(Dorvorio.Shared.Models.NOD.Prospect.HydrocarbonCase value)
        {
            // Every case except NotSet passes. This includes the "Not set" option and any dropdown
            // index outside 0 to 3, because ParsePrettyHcCaseName maps all of those to NotSet.
            return value != Dorvorio.Shared.Models.NOD.Prospect.HydrocarbonCase.NotSet;
        }

        [SerializeField] private LabeledElement _prospectCaseInput;

        /// <summary>
        /// Decoded from the dropdown index. An index outside 0 to 5 falls back to OneOfOne, so this
        /// value always names a case slot.
        /// </summary>
        private Dorvorio.Shared.Models.NOD.Prospect.Case.ProspectCaseNumber CaseNo1Of =>
            ParsePrettyCaseNumber(_prospectCaseInput.DropdownTmp.value);


        [Header("Resources")]
        [SerializeField] private ProspectDataResourcesInput _inPlaceResourcesInput;
        /// <summary>
        /// Asks the child component for its current values on every access; nothing is cached here.
        /// </summary>
        private Dorvorio.Shared.Models.NOD.Prospect.Resources InPlaceResources => _inPlaceResourcesInput.GetResources();

        [SerializeField] private ProspectDataResourcesInput _recoverableResourcesInput;
        private Dorvorio.Shared.Models.NOD.Prospect.Resources RecoverableResources => _recoverableResourcesInput.GetResources();


        [Space]
        [Header("Parameters")]
        [SerializeField] private ProspectDataParameterInput _paramDepthTopInput;
        [SerializeField] private ProspectDataParameterInput _paramAreaOfClosureInput;
        [SerializeField] private ProspectDataParameterInput _paramReservoirThicknessInput;
        [SerializeField] private ProspectDataParameterInput _paramHcColInput;
        [SerializeField] private ProspectDataParameterInput _paramGrossRockVolInput;
        [SerializeField] private ProspectDataParameterInput _paramNetGrossInput;
        [SerializeField] private ProspectDataParameterInput _paramPorosityInput;
        [SerializeField] private ProspectDataParameterInput _paramPermeabilityInput;
        [SerializeField] private ProspectDataParameterInput _paramWaterSatInput;

        [SerializeField] private ProspectDataParameterInput _paramBgInput;
        [SerializeField] private ProspectDataParameterInput _param1BoInput;
        [SerializeField] private ProspectDataParameterInput _paramGorFreeGasInput;
        [SerializeField] private ProspectDataParameterInput _paramGorOilInput;

        [SerializeField] private ProspectDataParameterInput _paramRecFacOilMainPhaseInput;
        [SerializeField] private ProspectDataParameterInput _paramRecFacGasAssPhaseInput;
        [SerializeField] private ProspectDataParameterInput _paramRecFacGasMainPhaseInput;
        [SerializeField] private ProspectDataParameterInput _paramRecFacLiquidAssPhaseInput;

        /// <summary>
        /// Builds a new ProspectParameters on every read from the live state of the parameter
        /// inputs. The object it returns is a snapshot and does not follow later edits.
        /// </summary>
        private Dorvorio.Shared.Models.NOD.Prospect.ProspectParameters Parameters =>
            new Dorvorio.Shared.Models.NOD.Prospect.ProspectParameters
            {
                DepthToTopOfProspect = _paramDepthTopInput.GetCurrentPhase(),
                AreaOfClosure = _paramAreaOfClosureInput.GetCurrentPhase(),
                ReservoirThickness = _paramReservoirThicknessInput.GetCurrentPhase(),
                HcColumnInProspect = _paramHcColInput.GetCurrentPhase(),
                GrossRockVol = _paramGrossRockVolInput.GetCurrentPhase(),
                NetGross = _paramNetGrossInput.GetCurrentPhase(),
                Porosity = _paramPorosityInput.GetCurrentPhase(),
                Permeability = _paramPermeabilityInput.GetCurrentPhase(),
                WaterSaturation = _paramWaterSatInput.GetCurrentPhase(),
                Bg = _paramBgInput.GetCurrentPhase(),
                Bo = _param1BoInput.GetCurrentPhase(),
                GorFreeGas = _paramGorFreeGasInput.GetCurrentPhase(),
                GorOil = _paramGorOilInput.GetCurrentPhase(),
                RecovOilMain = _paramRecFacOilMainPhaseInput.GetCurrentPhase(),
                RecovGasAss = _paramRecFacGasAssPhaseInput.GetCurrentPhase(),
                RecovGasMain = _paramRecFacGasMainPhaseInput.GetCurrentPhase(),
                RecovLiquidAss = _paramRecFacLiquidAssPhaseInput.GetCurrentPhase()
            };

        [Space]
        [SerializeField] private TMP_InputField _paramTempTopResInput;
        /// <summary>
        /// Parsed again from the field text on every read by ProspectDataModal.ParseInput, with
        /// float.NaN passed as the alternative value.
        /// </summary>
        private double TemperatureTopRes => ProspectDataModal.ParseInput(_paramTempTopResInput, float.NaN);

        private double GetSavedTemperatureTopRes()
        {
            return _lastSavedCase.TemperatureTopRes;
        }

        public void SetTemperatureTopRes(double input)
        {
            // Shown with two decimals, the same precision as the pressure field and the
            // infrastructure distance.
            _paramTempTopResInput.text = input.FormatComma(2);
        }

        [SerializeField] private TMP_InputField _paramsPressureTopResInput;
        /// <summary>
        /// Parsed the same way as the temperature field, again with float.NaN passed as the
        /// alternative value.
        /// </summary>
        private double PressureTopRes => ProspectDataModal.ParseInput(_paramsPressureTopResInput, float.NaN);

        private double GetSavedPressureTopRes()
        {
            return _lastSavedCase.PressureTopRes;
        }

        public void SetPressureTopRes(double input)
        {
            _paramsPressureTopResInput.text = input.FormatComma(2);
        }

        [Space]
        [SerializeField] private TMP_InputField _paramCutOffLowInput;
        /// <summary>
        /// Kept as free text and never parsed. Its only check is the non-empty rule set up in
        /// InitValidation.
        /// </summary>
        private string CutOffLow => _paramCutOffLowInput.text;

        private string GetSavedCutOffLow()
        {
            return _lastSavedCase.CutoffCriteria1;
        }

        private void SetCutOffLow(string input)
        {
            _paramCutOffLowInput.text = input;
        }

        [SerializeField] private TMP_InputField _paramCutOffBaseInput;
        private string CutOffBase => _paramCutOffBaseInput.text;

        private string GetSavedCutOffBase()
        {
            return _lastSavedCase.CutoffCriteria2;
        }

        private void SetCutOffBase(string input)
        {
            _paramCutOffBaseInput.text = input;
        }

        [SerializeField] private TMP_InputField _paramCutOffHighInput;
        private string CutOffHigh => _paramCutOffHighInput.text;

        private string GetSavedCutOffHigh()
        {
            return _lastSavedCase.CutoffCriteria3;
        }

        private void SetCutOffHigh(string input)
        {
            _paramCutOffHighInput.text = input;
        }

        [Space]
        [SerializeField] private LabeledElement _licenceReferenceInput;
        [SerializeField] private MapObjectReferenceSelectionUi _nearestRelevantInfraUi;
        /// <summary>
        /// Comes from the selection component and not from a text field, so its validator is
        /// refreshed through OnReferenceChanged and is not tied to an input field.
        /// </summary>
        public ContentIdentifier NearestRelevantInfrastructure => _nearestRelevantInfraUi.ContentIdentifier;

        private ContentIdentifier GetSavedNearestRelevantInfrastructure()
        {
            return _lastSavedCase.NearestRelevantInfrastructure;
        }

        private void SetNearestRelevantInfrastructure(ContentIdentifier input)
        {
            // Passes no map object identifier, so only the content identifier drives the
            // selection.
            _nearestRelevantInfraUi.SetSelected(input, (MapObjectIdentifier) null);
        }

        [SerializeField] private LabeledElement _nearestRelevantInfraKmInput;
        /// <summary>
        /// Parsed from the field inside the labeled element, with float.NaN passed as the
        /// alternative value.
        /// </summary>
        public double NearestRelevantInfraKm => ProspectDataModal.ParseInput(_nearestRelevantInfraKmInput.InputFieldTmp, float.NaN);

        private double GetSavedNearestRelevantInfraKm()
        {
            return _lastSavedCase.NearestRelevantInfraKm;
        }

        private void SetNearestRelevantInfraKm(double input)
        {
            _nearestRelevantInfraKmInput.InputFieldTmp.text = input.FormatComma(2);
        }

        /// <summary>
        /// Accepts zero and any positive distance. For example 0 and 12.5 pass and -0.5 fails. NaN
        /// also fails, because every comparison with NaN is false.
        /// </summary>
        private bool ValidateNearestRelevantInfraKm(double value) => value >= 0;

        /// <summary>
        /// Replaced as a whole by SetNearestRelevantInfrastructureOptions; the list is not merged
        /// with the old one.
        /// </summary>
        private List<ContentIdentifier> _possibleInfrastructureContentIdentifiers = new List<ContentIdentifier>();

        [Header("NOD")]
        [SerializeField] private LabeledElement _commentsInput;
        private string Comments => _commentsInput.InputFieldTmp.text;

        private string GetSavedComments()
        {
            return _lastSavedCase.Comments;
        }

        private void SetComments(string input)
        {
            _commentsInput.InputFieldTmp.text = input;
        }

        /// <summary>
        /// Raised when a field or dropdown changes, unless _pauseChange is holding change events
        /// back during SetInput.
        /// </summary>
        public Action OnEdited;
        /// <summary>
        /// The argument is the case slot to remove, 2 or 3, as chosen in DeleteCase.
        /// </summary>
        public Action<int> OnDeleteCase;

        [Header("Formatting")]
        [SerializeField] private TMP_InputField[] _3Decimals;
        [SerializeField] private TMP_InputField[] _4Decimals;
        [SerializeField] private TMP_InputField[] _5Decimals;

        [Header("Stylables")]
        [SerializeField] private TMP_Text[] _h2Headers;
        

        /// <summary>
        /// Every control below this object, inactive ones included, collected by Init. SetTheme and
        /// ClearAllInput loop over these arrays, so Init has to run first.
        /// </summary>
        private TMP_Text[] _textTmp;
        private TMP_InputField[] _inputFields;
        private TMP_Dropdown[] _dropdowns;
        private LabeledElement[] _labeledElements;

        /// <summary>
        /// The case last passed to SetInput, possibly null. The GetSaved accessors read from it,
        /// and it supplies the preselected infrastructure in
        /// SetNearestRelevantInfrastructureOptions.
        /// </summary>
        private Dorvorio.Shared.Models.NOD.Prospect.Case _lastSavedCase;
        /// <summary>
        /// Set by SetInput; it decides whether the delete button may show at all.
        /// </summary>
        private bool _allowEditing;
        /// <summary>
        /// While true, field changes do not raise OnEdited. SetInput sets it first and clears it at
        /// its end. When SetInput gets a null case it returns early and the flag stays true.
        /// </summary>
        private bool _pauseChange;

        /// <summary>
        /// Must run once before the other methods, since it fills the control caches and attaches
        /// the listeners.
        /// </summary>
        public void Init()
        {
            // The true argument includes inactive children, so controls that are hidden now are
            // still styled, cleared and listened to.
            _textTmp = transform.GetComponentsInChildren<TMP_Text>(true);
            _inputFields = transform.GetComponentsInChildren<TMP_InputField>(true);
            _dropdowns = transform.GetComponentsInChildren<TMP_Dropdown>(true);
            _labeledElements = transform.GetComponentsInChildren<LabeledElement>(true);

            _deleteCaseButton.onClick.AddListener(DeleteCase);
            // If SetInput has not run yet, _allowEditing is still false, so this hides the button
            // until a case is loaded with editing allowed.
            ToggleDeleteCaseButtonActive();

            var decimalInputValidation2 = new DecimalInputValidation(2);
            var decimalInputValidation3 = new DecimalInputValidation(3);
            var decimalInputValidation4 = new DecimalInputValidation(4);
            var decimalInputValidation5 = new DecimalInputValidation(5);

            foreach (var inputField in _inputFields)
            {
                // Every field below this object reports a change, including the fields inside the
                // nested resource and parameter components.
                inputField.onValueChanged.AddListener(_ => { InvokeInputChange(); });

                // Fields set up as DecimalNumber move to Custom so that the 2-decimal validator is
                // used in place of the built-in filter.
                if (inputField.contentType == TMP_InputField.ContentType.DecimalNumber)
                {
                    inputField.contentType = TMP_InputField.ContentType.Custom;
                    inputField.onValidateInput = decimalInputValidation2.ValidateInput;
                }
            }

            // Options are filled here, before the dropdown loop at the end attaches its change
            // listeners.
            _hydrocarbonCaseInput.DropdownTmp.SetOptions(GetPrettyHcCaseNames());
            _prospectCaseInput.DropdownTmp.SetOptions(GetPrettyCaseNumberNames());

            foreach (var inputField in _3Decimals)
            {
                inputField.contentType = TMP_InputField.ContentType.Custom;
                inputField.onValidateInput = decimalInputValidation3.ValidateInput;
            }

            foreach (var inputField in _4Decimals)
            {
                inputField.contentType = TMP_InputField.ContentType.Custom;
                inputField.onValidateInput = decimalInputValidation4.ValidateInput;
            }

            foreach (var inputField in _5Decimals)
            {
                inputField.contentType = TMP_InputField.ContentType.Custom;
                inputField.onValidateInput = decimalInputValidation5.ValidateInput;
            }

            // Attached last, so option changes made earlier in Init do not reach these listeners.
            foreach (var dropdown in _dropdowns)
            {
                dropdown.onValueChanged.AddListener(_ => { InvokeInputChange(); });
            }
        }

        /// <summary>
        /// The first case of any group (1 of 1, 1 of 2, 1 of 3) can never be deleted. Only 2 of 2,
        /// 2 of 3 and 3 of 3 show the button, and only when editing is allowed.
        /// </summary>
        private void ToggleDeleteCaseButtonActive()
        {
            if (!_allowEditing)
            {
                _deleteCaseButton.gameObject.SetActive(false);
                return;
            }

            if (CaseNo1Of == Shared.Models.NOD.Prospect.Case.ProspectCaseNumber.OneOfOne ||
                CaseNo1Of == Shared.Models.NOD.Prospect.Case.ProspectCaseNumber.OneOfTwo ||
                CaseNo1Of == Shared.Models.NOD.Prospect.Case.ProspectCaseNumber.OneOfThree)
            {
                _deleteCaseButton.gameObject.SetActive(false);
            }
            else
            {
                _deleteCaseButton.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Turns the shown case number into a slot: for example "2 of 3" sends 2 and "3 of 3" sends
        /// 3. For a first case nothing is sent, which matches the hidden button.
        /// </summary>
        private void DeleteCase()
        {
            if (CaseNo1Of == Shared.Models.NOD.Prospect.Case.ProspectCaseNumber.TwoOfTwo ||
                CaseNo1Of == Shared.Models.NOD.Prospect.Case.ProspectCaseNumber.TwoOfThree)
            {
                OnDeleteCase?.Invoke(2);
            }
            else if (CaseNo1Of == Shared.Models.NOD.Prospect.Case.ProspectCaseNumber.ThreeOfThree)
            {
                OnDeleteCase?.Invoke(3);
            }
        }

        /// <summary>
        /// Adds one validation element per value to validatorsList. Every element shares isLoading
        /// and _hasData. The resource and parameter components add their own elements through their
        /// InitValidation calls.
        /// </summary>
        public void InitValidation(List<IInputValidationElement> validatorsList, BoolWatchable isLoading)
        {
            // Created once and shared by the three cutoff fields below.
            var requiredStringValidation = new ValidationData<string>(
                "This can't be empty",
                string.Empty,
                ValidationUtility.RequiredNonEmptyText);

            var hydroCarbonCaseValidation = new ValidationData<Dorvorio.Shared.Models.NOD.Prospect.HydrocarbonCase>(
                "Expects hydrocarbon case",
                string.Empty,
                ValidateHydrocarbonCase);

            // Its indicators attach to the dropdown's RectTransform. Subscribing to the dropdown
            // re-runs the check whenever the selection changes.
            var hydroCarbonCaseInputValidationElement = new InputValidationElement<Dorvorio.Shared.Models.NOD.Prospect.HydrocarbonCase>(
                _hydrocarbonCaseInput.RectTr(), isLoading, _hasData, hydroCarbonCaseValidation,
                GetSavedHydrocarbonCase, () => HydrocarbonCase, SetHydrocarbonCase).SubscribeDropdown(_hydrocarbonCaseInput.DropdownTmp);

            validatorsList.Add(hydroCarbonCaseInputValidationElement);

            _inPlaceResourcesInput.InitValidation(validatorsList, isLoading, _hasData);
            _recoverableResourcesInput.InitValidation(validatorsList, isLoading, _hasData);

            // Shared by every fraction-valued input: net to gross, porosity, water saturation and
            // the four recovery factors.
            var fractionValidation = new ValidationData<double>("[ fraction ] (0.00 - 1.00)", string.Empty,
                v => ValidationUtility.ValidateWhenValidNumber(v, ValidationUtility.ValidateFraction));

            var depthValidation = new ValidationData<double>("[ m MSL ] (> 0)", string.Empty,
                v => ValidationUtility.ValidateWhenValidNumber(v, ValidationUtility.ValidateLargerThanZero));
            _paramDepthTopInput.InitValidation(validatorsList, depthValidation, isLoading, _hasData);

            var areaValidation = new ValidationData<double>("[ km<sup><size=15>2</size></sup> ] (> 0.0)", string.Empty,
                v => ValidationUtility.ValidateWhenValidNumber(v, ValidationUtility.ValidateLargerThanZero));
            _paramAreaOfClosureInput.InitValidation(validatorsList, areaValidation, isLoading, _hasData);

            // One validator serves both the reservoir thickness and the hydrocarbon column, since
            // both are in metres and must be above zero.
            var meterValidation = new ValidationData<double>("[ m ] (> 0)", string.Empty,
                v => ValidationUtility.ValidateWhenValidNumber(v, ValidationUtility.ValidateLargerThanZero));
            _paramReservoirThicknessInput.InitValidation(validatorsList, meterValidation, isLoading, _hasData);
            _paramHcColInput.InitValidation(validatorsList, meterValidation, isLoading, _hasData);

            var grossRockVolValidation = new ValidationData<double>("[ 10<sup><size=15>9</size></sup> m<sup><size=15>3</size></sup> ] (> 0.000)", string.Empty,
                v => ValidationUtility.ValidateWhenValidNumber(v, ValidationUtility.ValidateLargerThanZero));
            _paramGrossRockVolInput.InitValidation(validatorsList, grossRockVolValidation, isLoading, _hasData);

            _paramNetGrossInput.InitValidation(validatorsList, fractionValidation, isLoading, _hasData);
            _paramPorosityInput.InitValidation(validatorsList, fractionValidation, isLoading, _hasData);

            var mdValidation = new ValidationData<double>("[ mD ] (> 0.00000)", string.Empty,
                v => ValidationUtility.ValidateWhenValidNumber(v, ValidationUtility.ValidateLargerThanZero));
            _paramPermeabilityInput.InitValidation(validatorsList, mdValidation, isLoading, _hasData);

            _paramWaterSatInput.InitValidation(validatorsList, fractionValidation, isLoading, _hasData);

            // The numeric check here is ValidateLessThanOne, so only the upper bound is enforced.
            var volByVolValidation = new ValidationData<double>("[ Rm<sup><size=15>3</size></sup>/Sm<sup><size=15>3</size></sup> ] (< 1.0000)", string.Empty,
                v => ValidationUtility.ValidateWhenValidNumber(v, ValidationUtility.ValidateLessThanOne));
            _paramBgInput.InitValidation(validatorsList, volByVolValidation, isLoading, _hasData);

            var volByVolBoValidation = new ValidationData<double>("[ Sm<sup><size=15>3</size></sup>/Rm<sup><size=15>3</size></sup> ]  (< 1.00)", string.Empty,
                v => ValidationUtility.ValidateWhenValidNumber(v, ValidationUtility.ValidateLessThanOne));
            _param1BoInput.InitValidation(validatorsList, volByVolBoValidation, isLoading, _hasData);

            var gorFreeGasValidation = new ValidationData<double>("[ Sm<sup><size=15>3</size></sup>/Sm<sup><size=15>3</size></sup> ] (> 0)", string.Empty,
                v => ValidationUtility.ValidateWhenValidNumber(v, ValidationUtility.ValidateLargerOrEqualToZero));
            _paramGorFreeGasInput.InitValidation(validatorsList, gorFreeGasValidation, isLoading, _hasData);
            
            var gorOilValidation = new ValidationData<double>("[ Sm<sup><size=15>3</size></sup>/Sm<sup><size=15>3</size></sup> ] (> 0)", string.Empty,
                v => ValidationUtility.ValidateWhenValidNumber(v, ValidationUtility.ValidateLargerOrEqualToZero));
            _paramGorOilInput.InitValidation(validatorsList, gorOilValidation, isLoading, _hasData);

            _paramRecFacOilMainPhaseInput.InitValidation(validatorsList, fractionValidation, isLoading, _hasData);
            _paramRecFacGasAssPhaseInput.InitValidation(validatorsList, fractionValidation, isLoading, _hasData);
            _paramRecFacGasMainPhaseInput.InitValidation(validatorsList, fractionValidation, isLoading, _hasData);
            _paramRecFacLiquidAssPhaseInput.InitValidation(validatorsList, fractionValidation, isLoading, _hasData);

            var temperatureTopResValidation = new ValidationData<double>("[ oC ] (>0)", string.Empty,
                v => ValidationUtility.ValidateWhenValidNumber(v, ValidationUtility.ValidateLargerThanZero));

            // Built from the three Temperature members: the saved getter, a lambda that parses the
            // field, and the setter.
            var temperatureInput = new InputValidationElement<double>(_paramTempTopResInput.RectTr(), isLoading, _hasData,
                temperatureTopResValidation, GetSavedTemperatureTopRes, () => TemperatureTopRes, SetTemperatureTopRes).SubscribeInputField(_paramTempTopResInput);

            validatorsList.Add(temperatureInput);

            var pressureTopResValidation = new ValidationData<double>("[ bar ] (>0)", string.Empty,
                v => ValidationUtility.ValidateWhenValidNumber(v, ValidationUtility.ValidateLargerThanZero));

            var pressureTopResInput = new InputValidationElement<double>(_paramsPressureTopResInput.RectTr(), isLoading, _hasData,
                pressureTopResValidation, GetSavedPressureTopRes, () => PressureTopRes, SetPressureTopRes).SubscribeInputField(_paramsPressureTopResInput);

            validatorsList.Add(pressureTopResInput);

            var cutOffLowValidation = new InputValidationElement<string>(_paramCutOffLowInput.RectTr(), isLoading, _hasData,
                requiredStringValidation, GetSavedCutOffLow, () => CutOffLow, SetCutOffLow).SubscribeInputField(_paramCutOffLowInput);

            validatorsList.Add(cutOffLowValidation);

            var cutOffBaseValidation = new InputValidationElement<string>(_paramCutOffBaseInput.RectTr(), isLoading, _hasData,
                requiredStringValidation, GetSavedCutOffBase, () => CutOffBase, SetCutOffBase).SubscribeInputField(_paramCutOffBaseInput);

            validatorsList.Add(cutOffBaseValidation);

            var cutOffHighValidation = new InputValidationElement<string>(_paramCutOffHighInput.RectTr(), isLoading, _hasData,
                requiredStringValidation, GetSavedCutOffHigh, () => CutOffHigh, SetCutOffHigh).SubscribeInputField(_paramCutOffHighInput);

            validatorsList.Add(cutOffHighValidation);

            // Uses ProspectDataModal's reference check and comparison, and its string conversion
            // to show the value.
            var nearestRelevantInfraValidation =
                new ValidationData<ContentIdentifier>("Expects a infrastructure reference", string.Empty,
                    ProspectDataModal.ValidateLicenseReference, ProspectDataModal.CompareContentIdentifiers)
                {
                    ValueToString = ProspectDataModal.ContentIdentifierToString
                };

            // Its indicators are placed on the licence reference element and not on the selection
            // component. It is not tied to an input field.
            var nearestRelevantInfraValidationElement = new InputValidationElement<ContentIdentifier>(_licenceReferenceInput.RectTr, isLoading, _hasData,
                nearestRelevantInfraValidation,
                GetSavedNearestRelevantInfrastructure, () => NearestRelevantInfrastructure,
                SetNearestRelevantInfrastructure);

            // The selection component has no text field to subscribe to, so its change event is
            // what triggers a new check.
            _nearestRelevantInfraUi.OnReferenceChanged += nearestRelevantInfraValidationElement.RefreshIndicators;

            validatorsList.Add(nearestRelevantInfraValidationElement);

            var nearestRelevantInfraKmValidation =
                new ValidationData<double>("Expecting a number larger or equal to zero", string.Empty,
                    ValidateNearestRelevantInfraKm);
            var nearestRelevantInfraKmInput = new InputValidationElement<double>(_nearestRelevantInfraKmInput.RectTr(),
                isLoading,
                _hasData,
                nearestRelevantInfraKmValidation,
                GetSavedNearestRelevantInfraKm,
                () => NearestRelevantInfraKm,
                SetNearestRelevantInfraKm).SubscribeInputField(_nearestRelevantInfraKmInput.InputFieldTmp);

            validatorsList.Add(nearestRelevantInfraKmInput);

            // Always valid, so comments never block. The element is still registered with the
            // saved value, the live value and the setter like the other fields.
            var commentsValidationElement = new InputValidationElement<string>(_commentsInput.RectTr, isLoading, _hasData,
                ValidationData<string>.AlwaysValidWithDefaultCompare(),
                GetSavedComments, () => Comments, SetComments).SubscribeInputField(_commentsInput.InputFieldTmp);

            validatorsList.Add(commentsValidationElement);
        }

        /// <summary>
        /// Styles the delete button, every cached text, input field and dropdown, each labeled
        /// element, and the infrastructure selector.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            _deleteCaseButton.StyleButton(style, SelectableStyle.Dark, true);

            foreach (var text in _textTmp)
            {
                // StyleText may set the alpha, so the alpha from before is saved and put back, and
                // each text keeps the transparency it had.
                var prevAlpha = text.alpha;
                text.StyleText(TextType.Regular);
                text.SetAlpha(prevAlpha);
            }

            foreach (var text in _h2Headers)
            {
                // Headers are styled without restoring their alpha.
                text.StyleText(TextType.Regular);
            }

            foreach (var inputField in _inputFields)
            {
                inputField.StyleInputField(style, false);
            }

            foreach (var dropdown in _dropdowns)
            {
                dropdown.StyleDropdown(style, DropdownStyle.Regular);
            }

            foreach (var labeledElement in _labeledElements)
            {
                labeledElement.SetTheme(style);
            }

            _nearestRelevantInfraUi.SetTheme(style);
        }

        /// <summary>
        /// Field and dropdown changes made here raise OnEdited unless _pauseChange is still set.
        /// The method does not touch _lastSavedCase or _hasData.
        /// </summary>
        public void ClearAllInput()
        {
            foreach (var inputField in _inputFields)
            {
                inputField.text = "";
            }

            foreach (var dropdown in _dropdowns)
            {
                // Index 0 selects Oil in the hydrocarbon dropdown and "1 of 1" in the case
                // dropdown.
                dropdown.value = 0;
            }

            // Sets the case number again through its enum value, the same path SetInput uses.
            SetProspectCase(Dorvorio.Shared.Models.NOD.Prospect.Case.ProspectCaseNumber.OneOfOne);
        }

        /// <summary>
        /// Reads every control again, so the result reflects unsaved edits. The case number goes to
        /// the constructor and the rest are set as properties.
        /// </summary>
        public Dorvorio.Shared.Models.NOD.Prospect.Case GetCurrent()
        {
            var newProspectCase = new Dorvorio.Shared.Models.NOD.Prospect.Case(CaseNo1Of)
            {
                HcCase = HydrocarbonCase,
                InPlaceResources = InPlaceResources,
                RecoverableResources = RecoverableResources,
                Parameters = Parameters,
                TemperatureTopRes = TemperatureTopRes,
                PressureTopRes = PressureTopRes,
                CutoffCriteria1 = CutOffLow,
                CutoffCriteria2 = CutOffBase,
                CutoffCriteria3 = CutOffHigh,
                NearestRelevantInfrastructure = NearestRelevantInfrastructure,
                NearestRelevantInfraKm = NearestRelevantInfraKm
            };

            // Comments are added through AppendComment and are not assigned as a property like the
            // other fields.
            newProspectCase.AppendComment(Comments);
            return newProspectCase;
        }

        /// <summary>
        /// Pauses change events first, so filling the fields does not send one OnEdited per field.
        /// The case is stored before any field is written, so the GetSaved accessors see it at
        /// once.
        /// </summary>
        public void SetInput(Dorvorio.Shared.Models.NOD.Prospect.Case prospectCase, bool allowEditing)
        {
            _pauseChange = true;
            _allowEditing = allowEditing;

            _lastSavedCase = prospectCase;

            // Validators share this flag, so a null case also tells them there is no data.
            _hasData.Value = prospectCase != null;

            if (!_hasData)
            {
                // Leaves the fields as they were and keeps _pauseChange set, so later edits raise
                // no OnEdited until a non-null case is loaded.
                return;
            }

            // The case number is written before the delete button is updated at the end, because
            // ToggleDeleteCaseButtonActive reads it back from the dropdown.
            SetProspectCase(prospectCase.CaseNumber);
            SetHcCase(prospectCase.HcCase);

            // Resource blocks that are null are skipped, so those fields keep whatever they showed
            // before.
            if (prospectCase.InPlaceResources != null)
            {
                _inPlaceResourcesInput.SetInputValues(prospectCase.InPlaceResources);
            }

            if (prospectCase.RecoverableResources != null)
            {
                _recoverableResourcesInput.SetInputValues(prospectCase.RecoverableResources);
            }

            if (prospectCase.Parameters != null)
            {
                // The decimal counts match SetProspectParameters: gross rock volume uses 3, Bg 4,
                // permeability 5 and the rest 2.
                _paramDepthTopInput.SetInputValues(prospectCase.Parameters.DepthToTopOfProspect, 2);
                _paramAreaOfClosureInput.SetInputValues(prospectCase.Parameters.AreaOfClosure, 2);
                _paramReservoirThicknessInput.SetInputValues(prospectCase.Parameters.ReservoirThickness, 2);
                _paramHcColInput.SetInputValues(prospectCase.Parameters.HcColumnInProspect, 2);
                _paramGrossRockVolInput.SetInputValues(prospectCase.Parameters.GrossRockVol, 3);
                _paramNetGrossInput.SetInputValues(prospectCase.Parameters.NetGross, 2);
                _paramPorosityInput.SetInputValues(prospectCase.Parameters.Porosity, 2);
                _paramPermeabilityInput.SetInputValues(prospectCase.Parameters.Permeability, 5);
                _paramWaterSatInput.SetInputValues(prospectCase.Parameters.WaterSaturation, 2);
                _paramBgInput.SetInputValues(prospectCase.Parameters.Bg, 4);
                _param1BoInput.SetInputValues(prospectCase.Parameters.Bo, 2);
                _paramGorFreeGasInput.SetInputValues(prospectCase.Parameters.GorFreeGas, 2);
                _paramGorOilInput.SetInputValues(prospectCase.Parameters.GorOil, 2);
                _paramRecFacOilMainPhaseInput.SetInputValues(prospectCase.Parameters.RecovOilMain, 2);
                _paramRecFacGasAssPhaseInput.SetInputValues(prospectCase.Parameters.RecovGasAss, 2);
                _paramRecFacGasMainPhaseInput.SetInputValues(prospectCase.Parameters.RecovGasMain, 2);
                _paramRecFacLiquidAssPhaseInput.SetInputValues(prospectCase.Parameters.RecovLiquidAss, 2);
            }

            SetTemperatureTopRes(prospectCase.TemperatureTopRes);
            SetPressureTopRes(prospectCase.PressureTopRes);

            SetCutOffLow(prospectCase.CutoffCriteria1);
            SetCutOffBase(prospectCase.CutoffCriteria2);
            SetCutOffHigh(prospectCase.CutoffCriteria3);

            SetNearestRelevantInfrastructure(prospectCase.NearestRelevantInfrastructure);

            if (!string.IsNullOrEmpty(prospectCase.NearestRelevantInfraKm.ToString(CultureInfo.InvariantCulture)))
            {
                SetNearestRelevantInfraKm(prospectCase.NearestRelevantInfraKm);
            }

            SetComments(prospectCase.Comments);

            // Runs after _allowEditing and the case number have both been set, which is what it
            // reads.
            ToggleDeleteCaseButtonActive();

            // Clears the pause and sends a single OnEdited for the whole load.
            InvokeInputChange(true);
        }

        /// <summary>
        /// A public entry to the same dropdown write that SetInput uses.
        /// </summary>
        public void SetHcCase(Dorvorio.Shared.Models.NOD.Prospect.HydrocarbonCase hcCase)
        {
            SetHydrocarbonCase(hcCase);
        }

        public void SetProspectCase(Dorvorio.Shared.Models.NOD.Prospect.Case.ProspectCaseNumber prospectCase)
        {
            _prospectCaseInput.DropdownTmp.value = (int) prospectCase;
        }

        public void SetInPlaceResources(Dorvorio.Shared.Models.NOD.Prospect.Resources resources)
        {
            _inPlaceResourcesInput.SetInputValues(resources);
        }

        public void SetRecoverableResources(Dorvorio.Shared.Models.NOD.Prospect.Resources resources)
        {
            _recoverableResourcesInput.SetInputValues(resources);
        }

        /// <summary>
        /// Writes each phase unless all three of its values are NaN. Unlike SetInput this does not
        /// set _pauseChange, so any change events the writes cause reach OnEdited.
        /// </summary>
        public void SetProspectParameters(Dorvorio.Shared.Models.NOD.Prospect.ProspectParameters parameters)
        {
            if (!PhaseHasInvalidValues(parameters.DepthToTopOfProspect))
            {
                _paramDepthTopInput.SetInputValues(parameters.DepthToTopOfProspect, 2);
            }

            if (!PhaseHasInvalidValues(parameters.AreaOfClosure))
            {
                _paramAreaOfClosureInput.SetInputValues(parameters.AreaOfClosure, 2);
            }

            if (!PhaseHasInvalidValues(parameters.ReservoirThickness))
            {
                _paramReservoirThicknessInput.SetInputValues(parameters.ReservoirThickness, 2);
            }

            if (!PhaseHasInvalidValues(parameters.HcColumnInProspect))
            {
                _paramHcColInput.SetInputValues(parameters.HcColumnInProspect, 2);
            }

            if (!PhaseHasInvalidValues(parameters.GrossRockVol))
            {
                _paramGrossRockVolInput.SetInputValues(parameters.GrossRockVol, 3);
            }

            if (!PhaseHasInvalidValues(parameters.NetGross))
            {
                _paramNetGrossInput.SetInputValues(parameters.NetGross, 2);
            }

            if (!PhaseHasInvalidValues(parameters.Porosity))
            {
                _paramPorosityInput.SetInputValues(parameters.Porosity, 2);
            }

            if (!PhaseHasInvalidValues(parameters.Permeability))
            {
                _paramPermeabilityInput.SetInputValues(parameters.Permeability, 5);
            }

            if (!PhaseHasInvalidValues(parameters.WaterSaturation))
            {
                _paramWaterSatInput.SetInputValues(parameters.WaterSaturation, 2);
            }

            if (!PhaseHasInvalidValues(parameters.Bg))
            {
                _paramBgInput.SetInputValues(parameters.Bg, 4);
            }

            if (!PhaseHasInvalidValues(parameters.Bo))
            {
                _param1BoInput.SetInputValues(parameters.Bo, 2);
            }

            if (!PhaseHasInvalidValues(parameters.GorFreeGas))
            {
                _paramGorFreeGasInput.SetInputValues(parameters.GorFreeGas, 2);
            }

            if (!PhaseHasInvalidValues(parameters.GorOil))
            {
                _paramGorOilInput.SetInputValues(parameters.GorOil, 2);
            }

            if (!PhaseHasInvalidValues(parameters.RecovOilMain))
            {
                _paramRecFacOilMainPhaseInput.SetInputValues(parameters.RecovOilMain, 2);
            }

            if (!PhaseHasInvalidValues(parameters.RecovGasAss))
            {
                _paramRecFacGasAssPhaseInput.SetInputValues(parameters.RecovGasAss, 2);
            }

            if (!PhaseHasInvalidValues(parameters.RecovGasMain))
            {
                _paramRecFacGasMainPhaseInput.SetInputValues(parameters.RecovGasMain, 2);
            }

            if (!PhaseHasInvalidValues(parameters.RecovLiquidAss))
            {
                _paramRecFacLiquidAssPhaseInput.SetInputValues(parameters.RecovLiquidAss, 2);
            }
        }

        /// <summary>
        /// True only when Low, Base and High are all NaN. A phase like (NaN, 2.5, NaN) counts as
        /// valid and is written.
        /// </summary>
        private bool PhaseHasInvalidValues(ProspectParameters.Phase phase)
        {
            return double.IsNaN(phase.Low) && double.IsNaN(phase.Base) && double.IsNaN(phase.High);
        }

        /// <summary>
        /// The order here sets the dropdown indices that ParsePrettyHcCaseName decodes. Changing
        /// one means changing the other.
        /// </summary>
        private string[] GetPrettyHcCaseNames()
        {
            return new[] {
                "Oil",
                "Gas",
                "Oil&Gas",
                "Other",
                "Not set"
            };
        }

        /// <summary>
        /// Maps index 0 to 3 to a case. Index 4 ("Not set") and any other value give NotSet.
        /// </summary>
        private Dorvorio.Shared.Models.NOD.Prospect.HydrocarbonCase ParsePrettyHcCaseName(int value)
        {
            switch (value)
            {
                case 0:
                    return Dorvorio.Shared.Models.NOD.Prospect.HydrocarbonCase.Oil;
                case 1:
                    return Dorvorio.Shared.Models.NOD.Prospect.HydrocarbonCase.Gas;
                case 2:
                    return Dorvorio.Shared.Models.NOD.Prospect.HydrocarbonCase.OilAndGas;
                case 3:
                    return Dorvorio.Shared.Models.NOD.Prospect.HydrocarbonCase.Other;
                default:
                    return Dorvorio.Shared.Models.NOD.Prospect.HydrocarbonCase.NotSet;
            }
        }

        /// <summary>
        /// The index order must match ParsePrettyCaseNumber; the same order also drives the delete
        /// rules.
        /// </summary>
        private string[] GetPrettyCaseNumberNames()
        {
            return new[] {
                "1 of 1",
                "1 of 2",
                "1 of 3",
                "2 of 2",
                "2 of 3",
                "3 of 3"
            };
        }

        /// <summary>
        /// Any index outside 0 to 5 becomes OneOfOne, the same as the first option.
        /// </summary>
        private Dorvorio.Shared.Models.NOD.Prospect.Case.ProspectCaseNumber ParsePrettyCaseNumber(int value)
        {
            switch (value)
            {
                case 0:
                    return Dorvorio.Shared.Models.NOD.Prospect.Case.ProspectCaseNumber.OneOfOne;
                case 1:
                    return Dorvorio.Shared.Models.NOD.Prospect.Case.ProspectCaseNumber.OneOfTwo;
                case 2:
                    return Dorvorio.Shared.Models.NOD.Prospect.Case.ProspectCaseNumber.OneOfThree;
                case 3:
                    return Dorvorio.Shared.Models.NOD.Prospect.Case.ProspectCaseNumber.TwoOfTwo;
                case 4:
                    return Dorvorio.Shared.Models.NOD.Prospect.Case.ProspectCaseNumber.TwoOfThree;
                case 5:
                    return Dorvorio.Shared.Models.NOD.Prospect.Case.ProspectCaseNumber.ThreeOfThree;
                default:
                    return Dorvorio.Shared.Models.NOD.Prospect.Case.ProspectCaseNumber.OneOfOne;
            }
        }

        /// <summary>
        /// Stores the list and passes an array built from it to the selector. The saved
        /// infrastructure is preselected; before any case has been stored, null is passed.
        /// </summary>
        public void SetNearestRelevantInfrastructureOptions(List<ContentIdentifier> possibleInfrastructureContentIdentifiers)
        {
            _possibleInfrastructureContentIdentifiers = possibleInfrastructureContentIdentifiers;

            _nearestRelevantInfraUi.Init(_possibleInfrastructureContentIdentifiers.ToArray(), _lastSavedCase?.NearestRelevantInfrastructure);
        }

        /// <summary>
        /// This overload matches the listener lambdas and never clears the pause.
        /// </summary>
        private void InvokeInputChange()
        {
            InvokeInputChange(false);
        }

        /// <summary>
        /// With resetPause true the pause is cleared first, so this call itself raises OnEdited.
        /// With false it only raises OnEdited when no pause is active.
        /// </summary>
        private void InvokeInputChange(bool resetPause)
        {
            if (resetPause)
            {
                _pauseChange = false;
            }


            if (!_pauseChange)
            {
                OnEdited?.Invoke();
            }
        }

        /// <summary>
        /// Writes a phase into four legacy UI input fields. Each value is shown with the "n2"
        /// format in invariant culture, so 12345.678 becomes "12,345.68".
        /// </summary>
        [Serializable]
        public struct Volume
        {
            public InputField Low;
            public InputField BaseMode;
            public InputField BaseMean;
            public InputField High;

            public void SetInputValues(Dorvorio.Shared.Models.NOD.Prospect.Phase phase)
            {

                Low.text = phase.LowP90.ToString("n2", CultureInfo.InvariantCulture);
                BaseMode.text = phase.BaseMode.ToString("n2", CultureInfo.InvariantCulture);
                BaseMean.text = phase.BaseMean.ToString("n2", CultureInfo.InvariantCulture);
                High.text = phase.HighP10.ToString("n2", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Rebuilds the layout at once on activation, then InputHandler queues a second rebuild
        /// with the argument 1, so sizes that change after enabling are picked up.
        /// </summary>
        [UsedImplicitly]
        private void OnEnable()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr);
            InputHandler.Instance.CallNextFrame(() =>
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr);
            }, 1);
        }

        /// <summary>
        /// Created with the instance, so it already exists when InitValidation hands it to every
        /// validation element. Only SetInput changes its value.
        /// </summary>
        private readonly BoolWatchable _hasData = new BoolWatchable();
    }
}
