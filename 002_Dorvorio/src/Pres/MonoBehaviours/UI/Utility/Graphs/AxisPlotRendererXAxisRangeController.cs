/*
 * Drives a popup for choosing the visible x-axis span of a plotted graph. It offers two decimal
 * input fields, a jump-to-lowest or jump-to-highest button for each end, and a lock toggle for
 * each end. Init stores the outer, dynamic and current ranges and runs BaseInit once to wire the
 * UI events. Every path that changes the span (typed text, buttons, toggles) goes through
 * SetRange, which clamps the values, refreshes the fields and can raise OnAxisRangeChanged.
 * FromLocked and ToLocked record whether each end was pinned, and their change events redraw the
 * toggles. SetVisible shows the popup and, after a timer, subscribes TryClose to global pointer-up
 * so that a click outside the controls hides it.
 */
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs
{
    public class AxisPlotRendererXAxisRangeController : MonoBehaviour
    {
        [SerializeField] private FadeableElement _fader;
        [SerializeField] private Image _fadeOverlay;

        [Header("From")]
        [SerializeField] private Button _lowestValueButton;
        [SerializeField] private TMP_Text _lowestText;
        [SerializeField] private Button _toggleLockedFromButton;
        [SerializeField] private Image _toggleLockedFromIcon;
        [SerializeField] private TMP_Text _toggleLockedFromText;
        [SerializeField] private TMP_Text _defaultFromText;
        [SerializeField] private TMP_InputField _fromValueInput;

        [Header("To")]
        [SerializeField] private Button _highestValueButton;
        [SerializeField] private TMP_Text _highestText;
        [SerializeField] private Button _toggleLockedToButton;
        [SerializeField] private Image _toggleLockedToIcon;
        [SerializeField] private TMP_Text _toggleLockedToText;
        [SerializeField] private TMP_Text _defaultToText;
        [SerializeField] private TMP_InputField _toValueInput;

        [Header("Sprites")]
        [SerializeField] private Sprite _lockedIcon;
        [SerializeField] private Sprite _unlockedIcon;

        [Header("Stylables")]
        [SerializeField] private Image[] _bgs;

        /// <summary>
        /// Rects that count as inside the popup; a pointer-up over any of them keeps TryClose from
        /// hiding it.
        /// </summary>
        private RectTransform[] _tryCloseRectTr;

        public Action<FloatRange> OnAxisRangeChanged;

        /// <summary>
        /// When set, this replaces OuterRange as the clamp bounds in SetRange and InputChanged,
        /// while the lowest and highest buttons, their labels and their interactable checks still
        /// use OuterRange.
        /// </summary>
        public FloatRange? CustomOverrideOuterRange { get; private set; }
        public FloatRange OuterRange { get; private set; }
        public FloatRange DynamicRange { get; private set; }
        public FloatRange CurrentRange { get; private set; }
        public bool IsVisible => _fader.IsVisible;

        /// <summary>
        /// True once the lower end is pinned; unlocking through SetFromLocked moves From back to
        /// DynamicRange.From.
        /// </summary>
        public readonly BoolWatchable FromLocked = new BoolWatchable();
        public readonly BoolWatchable ToLocked = new BoolWatchable();

        private bool _baseInited;
        private bool _tryCloseSubscribed;
        private bool _applyingTypedInput;

        private void BaseInit()
        {
            // The guard makes BaseInit idempotent, so Init can be called again without adding
            // duplicate listeners.
            if (_baseInited) { return; }
            _baseInited = true;

            _tryCloseRectTr = new[]
            {
                _lowestValueButton.RectTr(),
                _lowestText.RectTr(),
                _toggleLockedFromButton.RectTr(),
                _defaultFromText.RectTr(),
                _fromValueInput.RectTr(),

                _highestValueButton.RectTr(),
                _highestText.RectTr(),
                _toggleLockedToButton.RectTr(),
                _defaultToText.RectTr(),
                _toValueInput.RectTr(),
            };

            _fromValueInput.contentType = TMP_InputField.ContentType.DecimalNumber;
            _fromValueInput.onValueChanged.AddListener(_ => InputChanged(true));
            // When editing ends, the field is rewritten from CurrentRange, so rejected or clamped
            // text is replaced by the value actually in use.
            _fromValueInput.onEndEdit.AddListener(_ => SynchValueToInput());

            _toValueInput.contentType = TMP_InputField.ContentType.DecimalNumber;
            _toValueInput.onValueChanged.AddListener(_ => InputChanged(false));
            _toValueInput.onEndEdit.AddListener(_ => SynchValueToInput());

            _lowestValueButton.onClick.AddListener(LockToLowest);
            _highestValueButton.onClick.AddListener(LockToHighest);

            _toggleLockedFromButton.onClick.AddListener(ToggleFromLocked);
            _toggleLockedToButton.onClick.AddListener(ToggleToLocked);
            FromLocked.OnValueChanged += RefreshFromLockedVisuals;
            ToLocked.OnValueChanged += RefreshToLockedVisuals;

            // Draw the toggles now so they match the lock state before any change event fires.
            RefreshFromLockedVisuals();
            RefreshToLockedVisuals();
        }

        public void Init(FloatRange currentRange, FloatRange dynamicRange, FloatRange maxDataRange, FloatRange? customOverrideRange)
        {
            BaseInit();
            DynamicRange = dynamicRange;
            OuterRange = maxDataRange;
            // The override is stored before SetRange below so that the first clamp already uses
            // it.
            CustomOverrideOuterRange = customOverrideRange;

            _lowestText.text = $"{OuterRange.From}";
            _highestText.text = $"{OuterRange.To}";

            _defaultFromText.text = $"{DynamicRange.From}";
            _defaultToText.text = $"{DynamicRange.To}";

            // Passing false means initialising does not raise OnAxisRangeChanged.
            SetRange(currentRange.From, currentRange.To, false);
        }

        public void SetTheme(IUiStyle style)
        {
            _fadeOverlay.color = style.UiMedium.Alpha(0.5f);
            _fromValueInput.StyleInputField(style);
            _toValueInput.StyleInputField(style);

            _lowestValueButton.StyleButton(style, SelectableStyle.Dark, true);
            _highestValueButton.StyleButton(style, SelectableStyle.Dark, true);

            _toggleLockedFromButton.StyleButton(style, SelectableStyle.Dark, true);
            _toggleLockedToButton.StyleButton(style, SelectableStyle.Dark, true);

            new[] { _defaultFromText, _defaultToText, _lowestText, _highestText }
                .StyleText(TextType.Regular);

            foreach (var bg in _bgs)
            {
                bg.color = style.UiMedium.Alpha(0.8f);
            }
        }

        public void SetRange(float from, float to, bool invokeChanges)
        {
            // Each end is clamped on its own and the pair is not reordered; with bounds 0..100,
            // SetRange(-5, 120) gives 0..100 and SetRange(60, 40) stays 60..40.
            var outerRange = CustomOverrideOuterRange ?? OuterRange;
            CurrentRange = new FloatRange(
                Mathf.Clamp(from, outerRange.From, outerRange.To),
                Mathf.Clamp(to, outerRange.From, outerRange.To));

            // The lowest button stays clickable unless From is locked and already within 0.001 of
            // OuterRange.From, where a press would change nothing; the highest button mirrors this
            // for To.
            _lowestValueButton.interactable = !FromLocked || Math.Abs(CurrentRange.From - OuterRange.From) > 0.001f;
            _highestValueButton.interactable = !ToLocked || Math.Abs(CurrentRange.To - OuterRange.To) > 0.001f;

            SynchValueToInput();
            if (invokeChanges)
            {
                OnAxisRangeChanged?.Invoke(CurrentRange);
            }
        }

        /// <summary>
        /// The range is applied before the lock flag changes, so the flag's listeners see the new
        /// From.
        /// </summary>
        private void LockToLowest()
        {
            SetRange(OuterRange.From, CurrentRange.To, true);
            FromLocked.Value = true;
        }

        private void LockToHighest()
        {
            SetRange(CurrentRange.From, OuterRange.To, true);
            ToLocked.Value = true;
        }

        /// <summary>
        /// Unlocking snaps From back to the dynamic default and notifies listeners; locking keeps
        /// the current value and only sets the flag.
        /// </summary>
        private void SetFromLocked(bool locked)
        {
            if (!locked)
            {
                SetRange(DynamicRange.From, CurrentRange.To, true);
            }

            FromLocked.Value = locked;
        }

        private void SetToLocked(bool locked)
        {
            if (!locked)
            {
                SetRange(CurrentRange.From, DynamicRange.To, true);
            }

            ToLocked.Value = locked;
        }

        public void ToggleFromLocked()
        {
            SetFromLocked(!FromLocked);
        }

        public void ToggleToLocked()
        {
            SetToLocked(!ToLocked);
        }

        private void SynchValueToInput()
        {
            // While typed text is being applied, the fields keep what the user typed.
            if (_applyingTypedInput) { return; }
            // SetTextWithoutNotify keeps these writes from firing onValueChanged, which would call
            // InputChanged again.
            _fromValueInput.SetTextWithoutNotify($"{CurrentRange.From}");
            _toValueInput.SetTextWithoutNotify($"{CurrentRange.To}");
        }

        private void InputChanged(bool changedFrom)
        {
            var outerRange = CustomOverrideOuterRange ?? OuterRange;
            var from = outerRange.From;
            var to = outerRange.To;

            // A field that fails to parse, such as an empty one or a lone '-', leaves 0 in its
            // variable, and that 0 then goes through the same bounds checks.
            float.TryParse(_fromValueInput.text, out from);
            float.TryParse(_toValueInput.text, out to);

            // Text that would invert the range or fall outside the bounds is ignored and
            // CurrentRange is left as it was; with bounds 0..100, from 30 and to 20, or to 150,
            // changes nothing.
            if (from > to || to < from) { return; }
            if (from < outerRange.From || to < outerRange.From || from > outerRange.To || to > outerRange.To) { return; }

            _applyingTypedInput = true;
            // The finally block clears the flag even if a range listener throws, so later SetRange
            // calls keep refreshing the fields.
            try
            {
                SetRange(from, to, true);
            }
            finally
            {
                _applyingTypedInput = false;
            }

            // Only the edited end is pinned; the other end keeps its lock state.
            if (changedFrom)
            {
                FromLocked.Value = true;
            }
            else
            {
                ToLocked.Value = true;
            }
        }

        private void ResetRange()
        {
            // Returns both ends to the dynamic range and notifies listeners without changing the
            // lock flags.
            SetRange(DynamicRange.From, DynamicRange.To, true);
        }

        public void SetVisible(bool visible, bool fromMinInput)
        {
            _fader.SetVisible(visible);

            if (visible)
            {
                var go = fromMinInput ? _fromValueInput.gameObject : _toValueInput.gameObject;
                EventSystem.current.SetSelectedGameObject(go);
            }

            // Whether to subscribe is decided when the half-second timer fires, by the fader's
            // visibility at that moment, so a popup hidden before then never subscribes.
            InputHandler.Instance.CallTimer(.5f, RefreshTryCloseSubscription);
        }

        private void RefreshTryCloseSubscription()
        {
            // The flag stops TryClose from being added twice or removed when it was never added.
            if (_fader.IsVisible && !_tryCloseSubscribed)
            {
                InputHandler.OnPointerUp += TryClose;
                _tryCloseSubscribed = true;
            }

            if (!_fader.IsVisible && _tryCloseSubscribed)
            {
                InputHandler.OnPointerUp -= TryClose;
                _tryCloseSubscribed = false;
            }
        }

        private void RefreshFromLockedVisuals()
        {
            // The icon and label show what the button will do next: "Set dynamic" while locked,
            // "Lock" while unlocked.
            _toggleLockedFromIcon.sprite = FromLocked ? _unlockedIcon : _lockedIcon;
            _toggleLockedFromText.text = FromLocked ? "Set dynamic" : "Lock";

            // The button is resized to the measured text width so the changing label fits.
            var width = TextSizeMeasurer.MeasureWidth(_toggleLockedFromText);
            _toggleLockedFromButton.RectTr().SetDeltaWidth(width);
        }

        private void RefreshToLockedVisuals()
        {
            _toggleLockedToIcon.sprite = ToLocked ? _unlockedIcon : _lockedIcon;
            _toggleLockedToText.text = ToLocked ? "Set dynamic" : "Lock";

            var width = TextSizeMeasurer.MeasureWidth(_toggleLockedToText);
            _toggleLockedToButton.RectTr().SetDeltaWidth(width);
        }

        /// <summary>
        /// Runs on every global pointer-up while subscribed and hides the popup only when the
        /// pointer is over none of the tracked rects.
        /// </summary>
        private void TryClose()
        {
            bool CanClose()
            {
                foreach (var rt in _tryCloseRectTr)
                {
                    if (rt.IntersectsPointer()) { return false; }
                }

                return true;
            }

            if (CanClose())
            {
                // Hiding goes through SetVisible, whose timer later unsubscribes TryClose.
                SetVisible(false, true);
            }
        }

        /// <summary>
        /// Setting the lock flags raises their change events, so the toggle visuals update;
        /// CustomOverrideOuterRange and the input field text are left as they were.
        /// </summary>
        public void Clear()
        {
            FromLocked.Value = false;
            ToLocked.Value = false;
            OuterRange = FloatRange.Zero;
            DynamicRange = FloatRange.Zero;
            CurrentRange = FloatRange.Zero;
        }
    }
}
