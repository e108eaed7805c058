/*
 * Drives a two-handle range slider whose handles, fill bar, handle labels and optional pair of
 * input fields all show one min/max pair inside a fixed range. Init sets the range and value and
 * wires pointer and input-field listeners once. After that, Update moves the dragged handle to
 * follow the mouse, the value setters clamp into the range and raise OnValueChange, and a listener
 * added in InitComponents redraws the handles on each change. Typed input flows the other way,
 * from parsed field text into SetCurrentValue. OnEditEnd marks the end of an edit: a released drag
 * or a committed field change.
 */
using System;
using System.Globalization;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility
{
    public class RangeSlider : MonoBehaviour
    {
        /// <summary>
        /// Decimal places kept when rounding dragged values, handle labels and field text in float
        /// mode; integer mode rounds to whole numbers instead.
        /// </summary>
        public int FloatDecimals = 3;

        private bool _isInteractible = true;
        /// <summary>
        /// Text each field had at its last reported commit, so EndEditHandler only raises OnEditEnd
        /// when the text really changed; seeded in InitComponents.
        /// </summary>
        private string previousMinInputValue = string.Empty;
        private string previousMaxInputValue = string.Empty;
        /// <summary>
        /// Handle currently being dragged, or null; UpdateValues does nothing while it is null.
        /// </summary>
        private Button _draggedHandle;

        [Tooltip("Assign an input field to enable")]
        public TMP_InputField MinValueInputField;

        [Tooltip("Assign an input field to enable")]
        public TMP_InputField MaxValueInputField;

        public RectTransform SliderBackground;
        public Image SliderFill;
        public Button MinHandle;
        public Button MaxHandle;

        public event Action<FloatRange> OnValueChange;
        public event Action OnEditEnd;

        public bool InputFieldsInUse => MinValueInputField && MaxValueInputField;
        private bool InputFieldFocused => InputFieldsInUse && (MinValueInputField.isFocused || MaxValueInputField.isFocused);

        private RectTransform _minHandleRectTr;
        private RectTransform MinHandleRectTr => _minHandleRectTr ?? (_minHandleRectTr = MinHandle.GetComponent<RectTransform>());
        private RectTransform _maxHandleRectTr;
        private RectTransform MaxHandleRectTr => _maxHandleRectTr ?? (_maxHandleRectTr = MaxHandle.GetComponent<RectTransform>());

        private TextMeshProUGUI _minHandleLabel;
        /// <summary>
        /// The label is read from the handle's first child, so each handle needs its
        /// TextMeshProUGUI there.
        /// </summary>
        private TextMeshProUGUI MinHandleLabel => _minHandleLabel ?? (_minHandleLabel = MinHandle.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
        private TextMeshProUGUI _maxHandleLabel;
        private TextMeshProUGUI MaxHandleLabel => _maxHandleLabel ?? (_maxHandleLabel = MaxHandle.transform.GetChild(0).GetComponent<TextMeshProUGUI>());

        public float MinRange { get; private set; }
        public float MaxRange { get; private set; }
        private float SliderWidth => SliderBackground.RectTr().rect.width;

        private bool _useFloatValues;

        public bool UseFloatValues
        {
            get => _useFloatValues;
            set
            {
                _useFloatValues = value;
                if (!InputFieldsInUse)
                {
                    return;
                }

                // Float mode lets the fields accept decimals, while integer mode restricts typing
                // to whole numbers.
                var type = _useFloatValues ? TMP_InputField.ContentType.DecimalNumber : TMP_InputField.ContentType.IntegerNumber;

                MinValueInputField.contentType = type;
                MaxValueInputField.contentType = type;
            }
        }

        /// <summary>
        /// Minimum gap, in value units, kept between the handles while dragging: none in float
        /// mode, one whole unit in integer mode.
        /// </summary>
        private float ValueSpacing => UseFloatValues ? 0f : 1f;

        public bool Interactible
        {
            get => _isInteractible;
            set
            {
                if (InputFieldsInUse)
                {
                    MinValueInputField.interactable = value;
                    MaxValueInputField.interactable = value;
                }

                MinHandle.interactable = value;
                MaxHandle.interactable = value;
                _isInteractible = value;
            }
        }

        [SerializeField]
        private float _minValue;
        public float MinValue
        {
            get => _minValue;
            private set
            {
                // Clamps into [MinRange, MaxRange], so the range must be set before the value;
                // keeping the min below the max is left to the drag limits in UpdateValues. Equal
                // values return early, so OnValueChange fires only on a real change.
                var newValue = Mathf.Clamp(value, MinRange, MaxRange);
                if (_minValue == newValue) return;
                _minValue = newValue;
                InvokeValueChange();
            }
        }

        [SerializeField]
        private float _maxValue;
        public float MaxValue
        {
            get => _maxValue;
            private set
            {
                var newValue = Mathf.Clamp(value, MinRange, MaxRange);
                if (_maxValue == newValue) return;
                _maxValue = newValue;
                InvokeValueChange();
            }
        }

        public FloatRange Value => new FloatRange(MinValue, MaxValue);
        public FloatRange Range => new FloatRange(MinRange, MaxRange);

        private RectTransform _rectTr;
        private RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());

        /// <summary>
        /// True unless both current values are zero; it checks the value, not the range.
        /// </summary>
        public bool HasValidRange => !Value.Equals(FloatRange.Zero);

        ///<summary>
        /// Initializes the slider using the min and max value from a passed range
        /// Also sets the initial value equal to the range values
        ///</summary>
        public void Init(FloatRange range)
        {
            Init(range, range);
        }

        /// <summary>
        /// Initializes the slider using the given range,
        /// and sets the value to the passed initial value parameter
        /// </summary>
        public void Init(FloatRange range, FloatRange initialValue)
        {
            // On a repeat call an all-zero range is ignored, and an unchanged range only updates
            // the value and skips the rebuild.
            if (_componentsInitialized)
            {
                if (range.Equals(FloatRange.Zero)) return;
                if (Range.Equals(range))
                {
                    SetCurrentValue(initialValue);
                    return;
                }
            }

            // Range is set before the values because their setters clamp against it. On the first
            // call the setters raise OnValueChange before InitComponents has subscribed the
            // redraw, so the handles are redrawn explicitly below.
            MinRange = range.From;
            MaxRange = range.To;
            MinValue = initialValue.From;
            MaxValue = initialValue.To;
            InitComponents();
            // Ranges inside 0..1 switch to float mode; for example 0..1 uses decimals, while
            // 0..100 or -1..1 use whole numbers.
            var useFloatValues = MinRange >= 0f && MaxRange <= 1f;
            UseFloatValues = useFloatValues;
            if (HasValidRange)
            {
                UpdateSliderHandles();
                SetCurrentValue(Value);
            }
        }

        private bool _componentsInitialized;
        /// <summary>
        /// The flag makes the body run once per component, so later Init calls do not add the
        /// listeners a second time.
        /// </summary>
        private void InitComponents()
        {
            if (_componentsInitialized) return;

            // Add listener for when the handles are dragged
            var minHandleEventTrigger = MinHandle.EnsureComponent<EventTrigger>();
            minHandleEventTrigger.SetTriggerEvent(EventTriggerType.PointerDown, () => OnHandleMouseDown(MinHandle));
            minHandleEventTrigger.SetTriggerEvent(EventTriggerType.PointerUp, OnHandleMouseUp);

            var maxHandleEventTrigger = MaxHandle.EnsureComponent<EventTrigger>();
            maxHandleEventTrigger.SetTriggerEvent(EventTriggerType.PointerDown, () => OnHandleMouseDown(MaxHandle));
            maxHandleEventTrigger.SetTriggerEvent(EventTriggerType.PointerUp, OnHandleMouseUp);

            if (InputFieldsInUse)
            {
                foreach (var inputField in new[] { MinValueInputField, MaxValueInputField })
                {
                    // Any keystroke that leaves both fields parseable moves the handles live.
                    inputField.onValueChanged.AddListener(_ => SyncInputFieldsToHandles());
                    inputField.placeholder.gameObject.SetActive(false);
                }

                MinValueInputField.onEndEdit.AddListener(val => EndEditHandler(MinValueInputField));
                MaxValueInputField.onEndEdit.AddListener(val => EndEditHandler(MaxValueInputField));
                previousMinInputValue = MinValueInputField.text;
                previousMaxInputValue = MaxValueInputField.text;
            }

            // Every value change, whether from dragging, typing or SetCurrentValue, redraws the
            // handles, labels and fill.
            OnValueChange += _ => UpdateSliderHandles();

            this.StyleRangeSlider(ApplicationSettings.Theme.UiStyle);

            _componentsInitialized = true;
        }

        [UsedImplicitly]
        private void Update()
        {
            // Dragging is ignored until scene start-up reports it has finished.
            if (!SceneInitBase.InitializationFinished)
            {
                return;
            }

            UpdateValues();
        }

        private void UpdateValues()
        {
            if (!_draggedHandle)
            {
                return;
            }

            // Extract the Min and Max anchored positions in X-dimension from the rect transforms.
            // For this, assume the anchor settings of the slider's handles are both (0, x);
            // e.g. left-aligned vertically-centered handles:
            var handleRectPivotDelta = RectTr.position.x / MainCanvas.CanvasScale;
            // Screen x positions are divided by the canvas scale to get canvas units; the slider's
            // left and right edges come from its pivot x and width.
            var pivotXMin = RectTr.pivot.x * RectTr.rect.width;
            var pivotXMax = RectTr.rect.width - pivotXMin;
            var handleRectXMin = handleRectPivotDelta - pivotXMin;
            var handleRectXMax = handleRectPivotDelta + pivotXMax;
            var minHandleX = MinHandleRectTr.position.x / MainCanvas.CanvasScale;
            var maxHandleX = MaxHandleRectTr.position.x / MainCanvas.CanvasScale;

            // Calculate the boundaries of the possible range for the dragged handle only:
            var normalizedRange = MaxRange - MinRange;
            // Width in canvas units of one value step; for example, a 200-wide slider over 0..100
            // gives 2, so in integer mode each handle stops 2 units short of the other.
            var valueSpacingNormalized = SliderWidth * (ValueSpacing / normalizedRange);
            // The min handle may move from the slider's left edge to just before the max handle,
            // and the max handle from just past the min handle to the right edge, so the two never
            // cross.
            var draggableMinCoordinate = _draggedHandle == MinHandle ? handleRectXMin : minHandleX + valueSpacingNormalized;
            var draggableMaxCoordinate = _draggedHandle == MinHandle ? maxHandleX - valueSpacingNormalized : handleRectXMax;

            // Allow the player to "grab" the slider even if they are not entirely on it
            var snappedPosition = Mathf.Clamp((UnityEngine.Input.mousePosition.x + _grabOffset) / MainCanvas.CanvasScale,
                draggableMinCoordinate,
                draggableMaxCoordinate);

            // Calculate the value at the mouse (draggable) position
            var normalizedValueAtPosition = ((snappedPosition - handleRectPivotDelta) / SliderWidth + 0.5f) * (MaxRange - MinRange) + MinRange;

            // The mouse x plus the grab offset was clamped, then mapped to a value with the slider
            // pivot taken as the middle of the range. On a 200-wide slider over 0..100, a point 50
            // right of the pivot gives (0.25 + 0.5) * 100 = 75. Rounding then keeps FloatDecimals
            // places in float mode and whole numbers otherwise.
            var snappedValue = (float)Math.Round(normalizedValueAtPosition, UseFloatValues ? FloatDecimals : 0);

            if (_draggedHandle == MinHandle)
            {
                if (MinValue != snappedValue || !_handlePositionsInited)
                {
                    MinValue = snappedValue;
                    _handlePositionsInited = true;
                }
            }

            if (_draggedHandle == MaxHandle)
            {
                if (MaxValue != snappedValue || !_handlePositionsInited)
                {
                    MaxValue = snappedValue;
                    _handlePositionsInited = true;
                }
            }

            // Field text follows the drag only while neither field has focus, so a value being
            // typed is not overwritten.
            if (InputFieldsInUse && !InputFieldFocused)
            {
                SyncHandlesToInputFields();
            }

            // Ends the drag once the left button is no longer held, even if the handle never
            // received its pointer-up event.
            if (!UnityEngine.Input.GetMouseButton(0))
            {
                OnHandleMouseUp();
            }
        }

        private bool _handlePositionsInited;

        private void UpdateSliderHandles()
        {
            var normalizedMaxRange = MaxRange - MinRange;

            // Maps a value's offset from MinRange to an anchor fraction clamped to 0..1 at
            // mid-height; for example, range 10..20 with value 15 gives (0.5, 0.5).
            Vector2 GetAnchor(float normalizedValue) => new Vector2(Mathf.Clamp(normalizedValue / normalizedMaxRange, 0, 1f), 0.5f);

            var normalizedMinValue = MinValue - MinRange;
            var normalizedMaxValue = MaxValue - MinRange;

            var minHandleAnchor = GetAnchor(normalizedMinValue);
            var maxHandleAnchor = GetAnchor(normalizedMaxValue);

            // Setting anchorMin and anchorMax to the same point pins each handle there; the
            // offsets are then reset and each handle is sized to 16 units.
            MinHandleRectTr.anchorMin = minHandleAnchor;
            MinHandleRectTr.anchorMax = minHandleAnchor;
            MaxHandleRectTr.anchorMin = maxHandleAnchor;
            MaxHandleRectTr.anchorMax = maxHandleAnchor;

            foreach (var rectTr in new[] { MinHandleRectTr, MaxHandleRectTr })
            {
                rectTr.ResetOffset();
                rectTr.sizeDelta = Vector2.one * 16;
            }

            MinHandleLabel.text = Math.Round(MinValue, UseFloatValues ? FloatDecimals : 0).ToString(CultureInfo.InvariantCulture);
            MaxHandleLabel.text = Math.Round(MaxValue, UseFloatValues ? FloatDecimals : 0).ToString(CultureInfo.InvariantCulture);
            var fillRectTr = SliderFill.rectTransform;
            // The fill stretches between the two handle anchors, so it covers the selected span.
            fillRectTr.anchorMin = minHandleAnchor;
            fillRectTr.anchorMax = maxHandleAnchor;
            fillRectTr.ResetOffset();
            fillRectTr.sizeDelta = Vector2.one * 5;
        }

        public void SetHandleValueHidden(bool hidden)
        {
            MinHandleLabel.gameObject.SetActive(!hidden);
            MaxHandleLabel.gameObject.SetActive(!hidden);
        }

        public void SetCurrentValue(FloatRange value)
        {
            // An all-zero value selects the whole range. The setters raise OnValueChange on
            // change, and the handles are redrawn here even when nothing changed.
            if (value.Equals(FloatRange.Zero)) value = Range;
            MinValue = value.From;
            MaxValue = value.To;
            UpdateSliderHandles();
            if (InputFieldsInUse && !InputFieldFocused)
            {
                SyncHandlesToInputFields();
            }
        }

        private bool TryParse(string text, out float result)
        {
            // Parsing uses the invariant culture, so a dot is the decimal separator whatever the
            // system locale.
            return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }

        /// <summary>
        /// Screen-pixel offset from the cursor to the handle at press time, added back while
        /// dragging so the handle keeps its distance from the cursor instead of jumping to it.
        /// </summary>
        private float _grabOffset;

        private void SyncInputFieldsToHandles()
        {
            var minInputParsed = TryParse(MinValueInputField.text, out var minInput);
            var maxInputParsed = TryParse(MaxValueInputField.text, out var maxInput);

            // Nothing happens until both fields parse. The explicit invoke means listeners are
            // notified even when the values did not change, and twice when the setters already
            // reported a change.
            if (minInputParsed && maxInputParsed)
            {
                SetCurrentValue(new FloatRange(minInput, maxInput));
                OnValueChange?.Invoke(Value);
            }
        }

        private void SyncHandlesToInputFields()
        {
            // Text is rounded the same way as the labels and clamped into the range. It is written
            // only when it differs, because each write raises onValueChanged and re-enters
            // SyncInputFieldsToHandles.
            var minValueText = Range.Clamp((float)Math.Round(MinValue, UseFloatValues ? FloatDecimals : 0)).ToString(CultureInfo.InvariantCulture);
            var maxValueText = Range.Clamp((float)Math.Round(MaxValue, UseFloatValues ? FloatDecimals : 0)).ToString(CultureInfo.InvariantCulture);

            if (minValueText != MinValueInputField.text)
            {
                MinValueInputField.text = minValueText;
            }

            if (maxValueText != MaxValueInputField.text)
            {
                MaxValueInputField.text = maxValueText;
            }
        }

        private void OnHandleMouseDown(Button handle)
        {
            // Presses on a disabled handle do not start a drag.
            if (!handle.IsInteractable())
            {
                return;
            }

            _draggedHandle = handle;
            _grabOffset = handle.RectTr().position.x - UnityEngine.Input.mousePosition.x;
        }

        private void OnHandleMouseUp()
        {
            // Returns early when no drag is active, so OnEditEnd fires once per drag even though
            // both the pointer-up trigger and UpdateValues can call this.
            if (!_draggedHandle)
            {
                return;
            }

            _draggedHandle = null;
            OnEditEnd?.Invoke();
        }

        private void InvokeValueChange()
        {
            OnValueChange?.Invoke(new FloatRange(MinValue, MaxValue));
        }

        private void EndEditHandler(TMP_InputField inputField)
        {
            // End-edits during a drag are ignored, since releasing the drag raises OnEditEnd
            // itself.
            if (_draggedHandle != null) return;

            // Each field compares against its own last committed text, so leaving a field
            // unchanged raises nothing.
            if (inputField == MinValueInputField)
                if (inputField.text != previousMinInputValue)
                {
                    OnEditEnd?.Invoke();
                    previousMinInputValue = inputField.text;
                    return;
                }
            if (inputField == MaxValueInputField)
                if (inputField.text != previousMaxInputValue)
                {
                    OnEditEnd?.Invoke();
                    previousMaxInputValue = inputField.text;
                }
        }
    }
}
