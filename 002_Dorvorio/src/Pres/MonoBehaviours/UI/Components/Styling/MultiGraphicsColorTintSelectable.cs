/*
 * Applies color tints to several groups of graphics, each with its own ColorBlock, driven by one
 * shared pointer and selection state. Pointer and select events, plus a per-frame check of the
 * Selectable's interactable flag on the same GameObject, set four flags. RefreshState reduces
 * those flags to one SelectableState by a fixed priority. Once Start has run, the watchable _state
 * calls UpdateState on every change, and UpdateState tweens each graphic to that state's color
 * with DOTween. A Tween array shaped like TintTargets lets each graphic's running tween be ended
 * before its next one starts.
 */
using System;
using DG.Tweening;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.Styling
{
    /// <summary>
    /// One tint group: every graphic in Graphics takes its color and fade duration from the same
    /// ColorBlock.
    /// </summary>
    [Serializable]
    public struct TintTarget
    {
        public Graphic[] Graphics;
        public ColorBlock Colors;

        /// <summary>
        /// Convenience form that wraps a single graphic in a one-element array.
        /// </summary>
        public TintTarget(Graphic graphic, ColorBlock colors) : this(new[] { graphic }, colors)
        {
        }

        public TintTarget(Graphic[] graphics, ColorBlock colors)
        {
            Graphics = graphics;
            Colors = colors;
        }
    }

    public class MultiGraphicsColorTintSelectable : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, ISelectHandler, IDeselectHandler
    {
        /// <summary>
        /// The declaration order here is not the priority order. RefreshState sets the priority.
        /// </summary>
        public enum SelectableState
        {
            Idle,
            Highlighted,
            Pressed,
            Selected,
            Disabled
        }


        /// <summary>The Selectable component (if applicable), is cached.</summary>
        private Selectable _selectable;

        private Selectable Selectable => _selectable ?? (_selectable = GetComponent<Selectable>());

        /// <summary>The array of graphics that will be fed into the DoColor() calls, when the sate changes.</summary>
        [SerializeField]
        private TintTarget[] _tintTargets;

        /// <summary>
        /// Assigning new targets rebuilds the tween array to the new shape and applies the current
        /// state's colors at once, without tweening.
        /// </summary>
        public TintTarget[] TintTargets
        {
            get => _tintTargets;
            set
            {
                _tintTargets = value;
                RefreshTweenArray();
                ForceRefreshColors(false);
            }
        }

        /// <summary>The state is calculated by conjunctive ORs.
        /// This prevents movement between states when moving between levels,
        /// or if for example hovering and clicking, one of them stops.</summary>
        private bool _isHovered;
        private bool _isPressed;
        private bool _isSelected;
        private bool _isDisabled;

        /// <summary>
        /// OnChanged is only hooked up in Start, so state changes made before that update the value
        /// without recoloring anything.
        /// </summary>
        private readonly SWatchable<SelectableState> _state = new SWatchable<SelectableState>(SelectableState.Idle);

        /// <summary>Cached double array of Tweens which has the same structure as the TintTargets.
        /// When a new color is applied, the previous tween running is killed.
        /// This way there shouldn't be two conflicting tweens running at the same time.</summary>
        private Tween[][] _tweens;

        #region Initialization

        [UsedImplicitly]
        private void Start()
        {
            // The tween array is built before the change handler is hooked up. Initial colors are
            // then applied without tweening, so graphics do not fade in from their prefab colors.
            RefreshTweenArray();
            _state.OnChanged = UpdateState;
            ForceRefreshColors(false);
        }

        [UsedImplicitly]
        private void OnEnable()
        {
            // On the first enable this runs before Start. UpdateState then builds the tween array
            // itself if it is still missing.
            ForceRefreshColors(false);
        }

        [UsedImplicitly]
        private void OnDisable()
        {
            // Flags are cleared because exit, up and deselect events may not arrive while the
            // object is disabled. The next Update sets the disabled flag again if the Selectable
            // is still not interactable.
            _isHovered = false;
            _isPressed = false;
            _isSelected = false;
            _isDisabled = false;
            ForceRefreshColors(false);
        }

        #endregion

        #region Input handling

        [UsedImplicitly]
        private void Update()
        {
            // Polls interactable every frame and recomputes the state only when it differs from
            // the stored flag.
            if (_isDisabled == !Selectable.interactable) return;
            else
            {
                _isDisabled = !Selectable.interactable;
                RefreshState();
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _isHovered = true;
            RefreshState();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _isHovered = false;
            RefreshState();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            _isPressed = true;
            RefreshState();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            _isPressed = false;
            RefreshState();
        }

        public void OnSelect(BaseEventData eventData)
        {
            _isSelected = true;
            RefreshState();
        }

        public void OnDeselect(BaseEventData eventData)
        {
            _isSelected = false;
            RefreshState();
        }

        #endregion

        /// <summary>
        /// Recomputes the state and pushes its colors directly, even when the state value did not
        /// change and so raised no OnChanged.
        /// </summary>
        public void ForceRefreshColors(bool tryTween = false)
        {
            //Trick off the selectable so we can change states without tints
            Selectable.transition = Selectable.Transition.None;
            Selectable.enabled = false;
            RefreshState();
            UpdateState(_state.Value, tryTween);
            Selectable.enabled = true;
        }

        private void RefreshState()
        {
            // First match wins: hovered, pressed and selected together give Selected, and any
            // state with the disabled flag gives Disabled.
            SelectableState GetState()
            {
                if (_isDisabled) return SelectableState.Disabled;
                if (_isSelected) return SelectableState.Selected;
                if (_isPressed) return SelectableState.Pressed;
                if (_isHovered) return SelectableState.Highlighted;
                return SelectableState.Idle;
            }
            
            var state = GetState();
            ForceSetState(state);
        }

        public void ForceSetState(SelectableState state)
        {
            _state.Value = state;
        }

        private void RefreshTweenArray()
        {
            // A null target array gives an empty tween array. Each inner array gets one slot per
            // graphic of the matching target.
            _tweens = new Tween[_tintTargets?.Length ?? 0][];
            if (_tweens.HasContent())
            {
                for (var i = 0; i < _tintTargets.Length; i++)
                {
                    var target = _tintTargets[i];
                    _tweens[i] = new Tween[target.Graphics.Length];
                }
            }
        }

        private void UpdateState(SelectableState state)
        {
            UpdateState(state, true);
        }

        private void UpdateState(SelectableState state, bool tryTween)
        {
            Color GetStateColor(ColorBlock colors)
            {
                switch (state)
                {
                    case SelectableState.Idle: return colors.normalColor;
                    case SelectableState.Highlighted: return colors.highlightedColor;
                    case SelectableState.Pressed: return colors.pressedColor;
                    case SelectableState.Selected: return colors.selectedColor;
                    case SelectableState.Disabled: return colors.disabledColor;
                    default: throw new ArgumentOutOfRangeException(nameof(state), state, null);
                }
            }

            // With no targets there is nothing to tint.
            if (TintTargets == null) return;

            //Ensure Tween Array Consistency
            if (!_tweens.HasContent() || _tweens.Length != _tintTargets.Length) RefreshTweenArray();

            //Inflate All
            for (var i = 0; i < TintTargets.Length; i++)
            {
                var target = TintTargets[i];
                var targetColor = GetStateColor(target.Colors);
                for (var j = 0; j < target.Graphics.Length; j++)
                {
                    var graphic = target.Graphics[j];
                    var previousTween = _tweens[i][j];
                    // Kill(true) completes the previous tween before killing it, so it ends at its
                    // own target color rather than part-way through.
                    previousTween?.Kill(true);
                    // Graphics whose GameObject is inactive get the color set directly instead of
                    // a tween.
                    if (tryTween && graphic.gameObject.activeSelf)
                        _tweens[i][j] = graphic.DOColor(targetColor, target.Colors.fadeDuration);
                    else
                        graphic.color = targetColor;
                }
            }
        }
    }
}
