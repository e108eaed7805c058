/*
 * Attaches red and yellow indicator dots to a UI container for one edited value and keeps them in
 * line with validation. The constructor stores the value callbacks, builds the indicator once
 * through BaseInit, and recomputes both flags when loading or data flags change. RefreshIndicators
 * sets HasError from Validate on the current value and HasUnsavedChanged from IsEqual on saved
 * against current, and keeps both false while loading or without data. The Subscribe methods make
 * control edits trigger that refresh. Flag changes show or hide the dots and resize their strip,
 * and the strip opens a shared popup initialized with this element.
 */
using System;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.SearchableList;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility
{
    public class InputValidationElement<TInputValue> : IInputValidationElement
    {
        private RectTransform _rectTr;
        
        private BoolWatchable _isLoading;
        private BoolWatchable _hasData;

        /// <summary>
        /// BoolWatchable is read here as a bool, so both flags are false until data is present and
        /// loading has finished.
        /// </summary>
        private bool CanRefresh => _hasData && !_isLoading;
        
        private void RefreshHasUnsavedChanges()
        {
            // An unsaved change is a current value that IsEqual says differs from the saved one.
            HasUnsavedChanged.Value = CanRefresh && !ValidationData.IsEqual(GetSavedValue(), GetCurrentValue());
        }

        private void RefreshHasError()
        {
            HasError.Value = CanRefresh && !ValidationData.Validate(GetCurrentValue());
        }

        public string ValidationText => ValidationData.ValidationRule;
        public string ExampleText => ValidationData.ValidationExample;
        public string PreviousSavedValueText => ValidationData.ValueToString(GetSavedValue());

        public ValidationData<TInputValue> ValidationData { get; private set; }
        public Func<TInputValue> GetSavedValue { get; private set; }
        public Func<TInputValue> GetCurrentValue { get; private set; }
        public Action<TInputValue> ApplyValue { get; private set; }

        public BoolWatchable HasUnsavedChanged { get; } = new BoolWatchable();
        public BoolWatchable HasError { get; } = new BoolWatchable();
        
        private RectTransform _indicatorLayout;
        private Button _validationButton;
        private RectTransform _errorIndicator;
        private RectTransform _unsavedChangesIndicator;
        private const float DotSize = 8f;
        private const int Margin = 2;
        
        private static InputValidationPopup _inputValidationPopup;
        /// <summary>
        /// While the static field is null, each access looks the popup up again through the main
        /// canvas popups container.
        /// </summary>
        private static InputValidationPopup InputValidationPopup => _inputValidationPopup ?? AppManagers
            .UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopup<InputValidationPopup>();
        /// <summary>
        /// True from InitPopup until the popup raises OnHide; used to force the popup shut when the
        /// container is disabled.
        /// </summary>
        private bool _isUsingPopup;
        
        private bool _baseInited;
        public InputValidationElement(
            RectTransform container,
            BoolWatchable isLoading, 
            BoolWatchable hasData, 
            ValidationData<TInputValue> validationData,
            Func<TInputValue> getSavedValue,
            Func<TInputValue> getCurrentValue,
            Action<TInputValue> applyValue)
        {
            _rectTr = container;
            _isLoading = isLoading;
            _hasData = hasData;
            ValidationData = validationData;
            GetSavedValue = getSavedValue;
            GetCurrentValue = getCurrentValue;
            ApplyValue = applyValue;
            
            BaseInit();
            // Loading and data changes refresh both the unsaved and the error flag.
            _isLoading.OnValueChanged += RefreshIndicators;
            _hasData.OnValueChanged += RefreshIndicators;
            // Computes the starting flags once, since no change event has fired yet.
            RefreshIndicators();
            
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        private void BaseInit()
        {
            if (_baseInited) return;
            _baseInited = true;
            
            // The strip ignores the parent's layout and is pinned to the container's top-right
            // corner with pivot (1,1); its height is 8 + 2*2 = 12.
            _indicatorLayout = UiSetupProvider.NewRectTransformObject("ValidationIndicatorLayout", _rectTr);
            _indicatorLayout.EnsureComponent<LayoutElement>().ignoreLayout = true;
            _indicatorLayout.pivot = new Vector2(1, 1);
            _indicatorLayout.SetAnchors(Vector2.one);
            _indicatorLayout.anchoredPosition = Vector2.zero;
            _indicatorLayout.SetDeltaHeight(DotSize + Margin * 2);
            // The whole strip is one button, with the rounded rect as its target graphic.
            _validationButton = _indicatorLayout.EnsureComponent<Button>();
            const float radius = 6f;
            var roundedRect = _indicatorLayout.EnsureComponent<RoundedRect>();
            roundedRect.CornerBoxRadius = new RoundedRect.BoxRadius(radius, radius, radius, radius);
            roundedRect.enableBorder = false;
            _validationButton.targetGraphic = roundedRect;

            var horizontalLayout = _indicatorLayout.EnsureComponent<HorizontalLayoutGroup>();
            // Width is not driven by the layout group; UpdateIndicatorDots sets it explicitly.
            horizontalLayout.childControlWidth = false;
            horizontalLayout.padding = new RectOffset(Margin, Margin, Margin, Margin);
            horizontalLayout.spacing = Margin;

            var circle = ApplicationSettings.Theme.UiStyle.UiElements.CircleFill;
            
            _errorIndicator = InitIndicator("ErrorIndicator");
            _unsavedChangesIndicator = InitIndicator("UnsavedIndicator");

            // Every element subscribes to the shared popup's OnHide, so any hide clears this
            // element's flag too.
            InputValidationPopup.AddTrigger(_indicatorLayout.EnsureComponent<EventTrigger>(), InitPopup);
            InputValidationPopup.OnHide += () => _isUsingPopup = false;
            // If the container is disabled while its popup is shown, the popup is force-hidden.
            _rectTr.EnsureComponent<OnEnableDisableWatcher>().OnDisabled += () =>
            {
                if (_isUsingPopup) InputValidationPopup.SetVisibleForced(false, true);
            };

            HasUnsavedChanged.OnValueChanged += UpdateIndicatorDots;
            HasError.OnValueChanged += UpdateIndicatorDots;
            UpdateIndicatorDots();
            // Ends BaseInit before the local functions defined below.
            return;

            RectTransform InitIndicator(string objName)
            {
                var obj = UiSetupProvider.NewImageObject(objName, _indicatorLayout, Color.white, circle)
                    .rectTransform;
                // Dots start hidden; UpdateIndicatorDots turns on those whose flag is set.
                obj.gameObject.SetActive(false);
                obj.sizeDelta = Vector2.one * DotSize;
                obj.SetLayoutElement(DotSize, DotSize, DotSize, DotSize);
                return obj;
            }

            void UpdateIndicatorDots()
            {
                _unsavedChangesIndicator.gameObject.SetActive(HasUnsavedChanged);
                _errorIndicator.gameObject.SetActive(HasError);
                // The strip is hidden when neither flag is set, and the width update is then
                // skipped.
                _indicatorLayout.gameObject.SetActive(HasUnsavedChanged || HasError);
                
                if (!_indicatorLayout.gameObject.activeSelf) return;
                int count = 0;
                if (HasUnsavedChanged) count++;
                if (HasError) count++;
                // Width comes from padding 4 in total, spacing 2, the number of visible dots and
                // the dot size 8.
                _indicatorLayout.SetDeltaWidth(
                    RectTransformExtensions.CalculateLayoutSize(Margin * 2, Margin, count, DotSize));
            }
        }

        public InputValidationElement<TInputValue> SetIndicatorOffset(Vector2 offset)
        {
            // Replaces the zero anchored position from BaseInit; the offset is measured from the
            // container's top-right corner.
            _indicatorLayout.anchoredPosition = offset;
            return this;
        }

        public InputValidationElement<TInputValue> SubscribeInputField(TMP_InputField inputField)
        {
            // Adds a listener on every call; none are removed here, so subscribing the same
            // control twice refreshes twice.
            inputField.onValueChanged.AddListener(_ => RefreshIndicators());
            return this;
        }

        public InputValidationElement<TInputValue> SubscribeToggle(Toggle toggle)
        {
            toggle.onValueChanged.AddListener(_ => RefreshIndicators());
            return this;
        }
        
        public InputValidationElement<TInputValue> SubscribeDropdown(TMP_Dropdown dropdown)
        {
            dropdown.onValueChanged.AddListener(_ => RefreshIndicators());
            return this;
        }
        
        public InputValidationElement<TInputValue> SubscribeSearchDropdown(SearchableDropdown dropdown)
        {
            dropdown.OnValueChanged += _ => RefreshIndicators();
            return this;
        }

        public InputValidationElement<TInputValue> SubscribeRadioGroup(RadioButtonGroup radioGroup)
        {
            radioGroup.OnValueChanged += _ => RefreshIndicators();
            return this;
        }

        public void SetTheme(IUiStyle style)
        {
            _validationButton.StyleButton(style, SelectableStyle.Dark, true);
            // Red marks an error and yellow marks unsaved changes.
            _errorIndicator.GetComponent<Image>().color = style.UiRed;
            _unsavedChangesIndicator.GetComponent<Image>().color = style.UiYellow;
        }

        public void RefreshIndicators()
        {
            RefreshHasError();
            RefreshHasUnsavedChanges();
        }

        public void ResetChanges()
        {
            // Writes the saved value back through ApplyValue, then recomputes both flags against
            // the restored value.
            ApplyValue(GetSavedValue());
            RefreshIndicators();
        }

        private void InitPopup()
        {
            _isUsingPopup = true;
            // Hands this element to the popup so it can read the rule, example and saved-value
            // texts.
            InputValidationPopup.InitValidation(this);
        }
    }
}
