/*
 * Drives one editable row of a reorderable work-program list: a phase number taken from the row's
 * position, plus duration, work-program and decision inputs with template pickers and a remove
 * button. BaseInit runs once per instance to wire listeners and popups and, when the form
 * validation system is on, one validation element per field. Init then binds a WorkProgramData and
 * runs again as pooled rows are reused. Edits raise OnChanged, and the validation elements compare
 * live values with the saved WorkProgramInfo to feed HasUnsavedChanged. GetCurrentData reads a
 * snapshot back from the UI.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.NOD.Applications;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ListSelectionInput = Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ApplicationAreas
{
    public class WorkProgramLinePrefab : MonoBehaviour, IRearrangableItem
    {
        private readonly List<IInputValidationElement> _inputValidators = new();
        /// <summary>
        /// Stays at its default when validation is off, because then no elements are added to feed
        /// it.
        /// </summary>
        public readonly BoolWatchable HasUnsavedChanged = new();

        // Data status
        private readonly BoolWatchable _hasData = new();

        [SerializeField] private TMP_Text _phaseText;

        private RectTransform _rectTr;
        [SerializeField] private UnityEngine.UI.Button _moveUpButton;
        [SerializeField] private UnityEngine.UI.Button _moveDownButton;
        [SerializeField] private TMP_InputField _durationInput;
        [SerializeField] private TMP_InputField _workProgramInput;
        [SerializeField] private UnityEngine.UI.Button _workProgramTemplatesButton;
        [SerializeField] private TMP_InputField _decisionInput;
        [SerializeField] private UnityEngine.UI.Button _decisionTemplatesButton;
        [SerializeField] private DragHandler _dragHandler;
        [SerializeField] private UnityEngine.UI.Button _removeButton;

        public Action OnChanged;
        public Action OnRemove;
        private bool _baseInited;

        /// <summary>
        /// Static, so every row shares it; the property below looks the popup up whenever this
        /// field is null.
        /// </summary>
        private static ListSelectionPopup _listSelectionPopup;

        public readonly string[] WorkProgramTemplates = new[]
        {
            "G&G studies",
            "Acquire 3D seismic",
            "Reprocess 3D",
            "Acquire new 3D seismic",
            "Acquire and reprocess 3D seismic",
            "EM feasibility study",
            "Acquire EM data",
            "Drill (one) firm wildcat well",
            "Drill wildcat well",
            "Drill appraisal well",
            "Conceptual studies",
            "Prepare development plan"
        };

        public readonly string[] DecisionTemplates = new[]
        {
            "Acquire 3D seismic or Drop",
            "Acquire new 3D seismic or Drop",
            "Drill or Drop",
            "Concretize (BoK) or Drop",
            "Continuation (BoV) or Drop",
            "Submit PDO or Drop"
        };

        /// <summary>
        /// _data is the bound item, handed back to the layout when the phase changes; _savedData is
        /// the stored info that the validators treat as the unchanged baseline.
        /// </summary>
        private WorkProgramData _data;
        private WorkProgramInfo _savedData;
        private Action<WorkProgramData, int> _setOrder;
        /// <summary>
        /// Static and raised after any row refreshes its phase, so listeners hear it once per
        /// refreshed row.
        /// </summary>
        public static Action OnPhaseRefresh;

        public RectTransform RectTr => _rectTr ??= GetComponent<RectTransform>();
        public Button MoveUpButton => _moveUpButton;
        public Button MoveDownButton => _moveDownButton;
        public DragHandler DragHandler => _dragHandler;

        private void RefreshHasUnsavedChanged()
        {
            HasUnsavedChanged.Value = _inputValidators.HasAny(v => v.HasUnsavedChanged);
        }

        private static ListSelectionPopup ListSelectionPopup =>
            _listSelectionPopup ?? AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopup<ListSelectionPopup>();

        public WorkProgramLinePrefab BaseInit(BoolWatchable isLoadingData, Action<WorkProgramData, int> setOrder)
        {
            // The guard makes repeated calls do nothing, so a pooled row keeps the setOrder and
            // isLoadingData from its first call. Returning this lets Init be chained.
            if (_baseInited) return this;
            _baseInited = true;
            _setOrder = setOrder;

            _removeButton.onClick.AddListener(() =>
            {
                OnRemove?.Invoke();
            });

            foreach (var input in new[] { _durationInput, _workProgramInput, _decisionInput })
            {
                input.onValueChanged.AddListener(InputChanged);
            }

            // Both template buttons share the one popup; each callback reconfigures it for this
            // row's field and template list.
            ListSelectionPopup.AddTrigger(_workProgramTemplatesButton.EnsureComponent<EventTrigger>(), OnWorkProgramTemplatesOpened);
            ListSelectionPopup.AddTrigger(_decisionTemplatesButton.EnsureComponent<EventTrigger>(), OnDecisionTemplatesOpened);

            if (ApplicationAreaDataModal.UseFormValidationSystem) InitValidation(isLoadingData);

            return this;
        }

        private void InitValidation(BoolWatchable isLoadingData)
        {
            // Work program and decision both use this message with ValidateWorkProgram, a
            // non-empty check. Phase must be above 0.
            var validationDataInt = new ValidationData<int>("This needs to be larger than 0", string.Empty, ValidatePhase);
            var validationDataNonEmptyString = new ValidationData<string>("This can't be empty", string.Empty, ValidateWorkProgram);

            // Phase has no input field to subscribe because it is shown as text; setting it
            // reorders the row through SetPhase. The indicator sits 14 units left of the text.
            InputValidationElement<int> phaseElement = new InputValidationElement<int>(
                    _phaseText.rectTransform,
                    isLoadingData, _hasData,
                    validationDataInt,
                    GetSavedPhase,
                    () => Phase,
                    SetPhase)
                .SetIndicatorOffset(Vector2.left * 14);
            _inputValidators.Add(phaseElement);

            // Duration passes when it is at most 10. Empty or non-numeric text reads as 0 through
            // ParseInt.
            var callOutDuration = new ValidationData<int>("This can't exceed 10", string.Empty, v => v <= 10);
            InputValidationElement<int> durationElement = new InputValidationElement<int>(
                    _durationInput.RectTr(),
                    isLoadingData, _hasData,
                    callOutDuration,
                    GetSavedDuration,
                    () => Duration,
                    SetDuration)
                .SubscribeInputField(_durationInput);
            _inputValidators.Add(durationElement);

            InputValidationElement<string> workProgramElement = new InputValidationElement<string>(
                    _workProgramInput.RectTr(),
                    isLoadingData, _hasData,
                    validationDataNonEmptyString,
                    GetSavedWorkProgram,
                    () => WorkProgram,
                    SetWorkProgram)
                .SubscribeInputField(_workProgramInput);
            _inputValidators.Add(workProgramElement);

            InputValidationElement<string> decisionElement = new InputValidationElement<string>(
                    _decisionInput.RectTr(),
                    isLoadingData, _hasData,
                    validationDataNonEmptyString,
                    GetSavedDecision,
                    () => Decision,
                    SetDecision)
                .SubscribeInputField(_decisionInput);
            _inputValidators.Add(decisionElement);

            // A change in any element recomputes the row-wide flag from all elements.
            foreach (var validator in _inputValidators)
            {
                var hasUnsavedChanged = validator.HasUnsavedChanged;
                hasUnsavedChanged.OnValueChanged += RefreshHasUnsavedChanged;
            }
        }

        public void Init(WorkProgramData data, bool allowEditing)
        {
            this._data = data;
            this._savedData = data?.Data;
            // Null data still marks the row as having data and leaves the inputs' text untouched.
            // The saved baseline is then null, so saved phase and duration read as 0 and saved
            // text as null.
            _hasData.Value = true;

            if (data != null)
            {
                RefreshPhase();
                // SetTextWithoutNotify fills the fields without firing onValueChanged, so loading
                // does not raise OnChanged.
                _durationInput.SetTextWithoutNotify(data.Data.DurationYear.ToString());
                _workProgramInput.SetTextWithoutNotify(data.Data.WorkProgram);
                _decisionInput.SetTextWithoutNotify(data.Data.Decision);
            }

            // Indicators refresh after the text is set, so they compare the newly loaded values.
            RefreshInputValidators();

            _removeButton.gameObject.SetActive(allowEditing);

            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        public void SetTheme(IUiStyle style)
        {
            _phaseText.StyleText(TextType.Regular);
            _durationInput.StyleInputField(style, false);
            _workProgramInput.StyleInputField(style, false);
            _workProgramTemplatesButton.StyleButton(style, SelectableStyle.Icon);
            _decisionInput.StyleInputField(style, false);
            _decisionTemplatesButton.StyleButton(style, SelectableStyle.Icon);
            _moveUpButton.StyleButton(style, SelectableStyle.Dark, false);
            _moveDownButton.StyleButton(style, SelectableStyle.Dark, false);
            _removeButton.StyleButton(style, SelectableStyle.Icon);
        }

        public void RefreshPhase()
        {
            int GetPhase()
            {
                var phase = 1;
                // Counts active rows under the parent in hierarchy order, starting at 1, so the
                // third active row shows 3. Inactive pooled rows are skipped. If this row is not
                // found, the count of rows plus one is returned.
                foreach (var child in RectTr.parent.GetComponentsInChildren<WorkProgramLinePrefab>(false))
                {
                    if (child == this) return phase;
                    ++phase;
                }

                return phase;
            }

            _phaseText.text = $"{GetPhase()}";
            OnPhaseRefresh?.Invoke();
        }

        public void RefreshInputValidators()
        {
            foreach (var inputValidator in _inputValidators)
            {
                inputValidator.RefreshIndicators();
            }
        }

        private void OnWorkProgramTemplatesOpened()
        {
            InitTemplatesPopup(WorkProgramTemplates, _workProgramInput);
        }

        private void OnDecisionTemplatesOpened()
        {
            InitTemplatesPopup(DecisionTemplates, _decisionInput);
        }

        private void InitTemplatesPopup(string[] templates, TMP_InputField inputField)
        {
            // The popup is shared, so each opening resets width, alignment, events, selection mode
            // and items before this row's handler is attached.
            ListSelectionPopup.RectTr.SetDeltaWidth(142f);
            ListSelectionPopup.PreferredAlignment = Core.Utils.Alignment.Right;

            ListSelectionPopup.SelectionInput.ClearEvents();
            ListSelectionPopup.SelectionInput.SetSelectionType(Components.ListSelectionInput.SelectionType.SingleAndNone);
            ListSelectionPopup.SelectionInput.SetLayout(templates, Components.ListSelectionInput.LayoutSettings.VerticalDefault);
            // Choosing an item writes its label through text, which does fire onValueChanged and
            // so OnChanged. Deselecting changes nothing.
            ListSelectionPopup.SelectionInput.OnSelectedChanged = (item, isSelected) =>
            {
                if (isSelected && item != null)
                {
                    inputField.text = item.Label;
                }
            };
            // Preselects the template whose label matches the current text ignoring case, so
            // 'drill or drop' selects 'Drill or Drop'. With no match, nothing is selected here.
            if (!inputField.text.IsNullOrEmpty())
            {
                var inputText = inputField.text.ToLower();
                var target = ListSelectionPopup.SelectionInput.LayoutItems.FirstOrDefault(i => i.Label.ToLower() == inputText);
                if (target != null)
                {
                    ListSelectionPopup.SelectionInput.SetSelected(target);
                }
            }
        }

        private void InputChanged(string a)
        {
            OnChanged?.Invoke();
        }

        #region Input validation
        /// <summary>
        /// Position among all siblings, active or not, plus one. This is the phase that is
        /// validated and saved; the label uses RefreshPhase's count.
        /// </summary>
        private int Phase => RectTr.GetSiblingIndex() + 1;
        private int GetSavedPhase() => _savedData?.Phase ?? 0;
        /// <summary>
        /// Converts the 1-based phase to the zero-based index that the setOrder callback expects,
        /// so phase 2 moves the item to index 1.
        /// </summary>
        private void SetPhase(int input) => _setOrder(this._data, input - 1);
        private bool ValidatePhase(int value) => value > 0;


        private int Duration => ParseInt(_durationInput.text);
        private int GetSavedDuration() => _savedData?.DurationYear ?? 0;
        private void SetDuration(int input) => _durationInput.text = input.ToString();
        private bool ValidateDuration(int value) => value > 0;

        private string WorkProgram => _workProgramInput.text;
        private string GetSavedWorkProgram() => _savedData?.WorkProgram;
        private void SetWorkProgram(string input) => _workProgramInput.text = input;
        private bool ValidateWorkProgram(string value) => !value.IsNullOrEmpty();

        private string Decision => _decisionInput.text;
        private string GetSavedDecision() => _savedData?.Decision;
        private void SetDecision(string input) => _decisionInput.text = input;
        private bool ValidateDecision(string value) => !value.IsNullOrEmpty();

        /// <summary>
        /// Reads the live UI rather than _data, so unsaved edits and the current position are
        /// included.
        /// </summary>
        public WorkProgramInfo GetCurrentData()
        {
            return new WorkProgramInfo(Phase, Duration, WorkProgram, Decision);
        }
        #endregion

        public void SetIsGrabbedVisuals(bool isGrabbed)
        {
        }

        /// <summary>
        /// Clears the three fields silently for reuse; _data, _savedData and the validation
        /// elements stay until the next Init.
        /// </summary>
        public void OnReturnedToPool()
        {
            foreach (var input in new[] { _durationInput, _workProgramInput, _decisionInput })
                input.SetTextWithoutNotify(string.Empty);
        }

        /// <summary>
        /// Invariant culture with NumberStyles.Integer accepts an optional sign and surrounding
        /// spaces: ' 12 ' gives 12, while '1,000' or 'abc' gives the fallback 0.
        /// </summary>
        private int ParseInt(string text, int fallback = 0)
        {
            return !int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? fallback : result;
        }
    }
}
