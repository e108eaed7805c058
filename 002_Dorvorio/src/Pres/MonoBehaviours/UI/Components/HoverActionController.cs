/*
 * Turns hovering over this object, and optionally over extra EventTriggers, into delayed enter and
 * exit callbacks. Init sets the callbacks and delays. Entering this object or any secondary
 * trigger restarts the enter timer, which also cancels a pending exit. Leaving starts the exit
 * timer only when CanExit finds nothing still hovered or dragged and the object active. CanExit is
 * checked again when the exit timer fires, so the exit callback is dropped if that state changed
 * during the delay. The timers are coroutines on InputHandler.Instance. Subclasses receive drag
 * start and end through OnGrab and OnDrop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    public class HoverActionController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Hover state of each secondary trigger; the exit callback waits until no live trigger
        /// reports true.
        /// </summary>
        private readonly Dictionary<EventTrigger, bool> _secondaryTriggers = new Dictionary<EventTrigger, bool>();
        /// <summary>
        /// Set at once on pointer enter and exit, unlike the delayed callbacks.
        /// </summary>
        public readonly BoolWatchable IsHovered = new BoolWatchable();
        private readonly float _standardEnterDelay = 0.2F;
        private readonly float _standardExitDelay = 0.1F;
        private float _enterDelay;
        private float _exitDelay;
        /// <summary>
        /// No-op defaults let Invoke run without a null check before Init.
        /// </summary>
        private Action _onEnter = () => { };
        private Action _onExit = () => { };
        private Coroutine _enterTimer;
        private Coroutine _exitTimer;

        public bool EnterTimerActive => _enterTimer != null;
        public bool ExitTimerActive => _exitTimer != null;
        public bool IsDragged { get; private set; }

        /// <summary>
        /// Uses the standard delays: 0.2s to enter and 0.1s to exit.
        /// </summary>
        public void Init(Action onPointerEnter, Action onPointerExit) =>
            Init(onPointerEnter, _standardEnterDelay, onPointerExit, _standardExitDelay);

        public void Init(Action onPointerEnter, float enterDelay, Action onPointerExit, float exitDelay = 0f)
        {
            // Null callbacks become no-ops. Clearing the triggers means secondary triggers must be
            // added again after each Init.
            _onEnter = onPointerEnter ?? (() => { });
            _onExit = onPointerExit ?? (() => { });
            _enterDelay = enterDelay;
            _exitDelay = exitDelay;
            _secondaryTriggers.Clear();

            gameObject.EnsureComponent<EventTrigger>();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            IsHovered.Value = true;
            // Each enter restarts the enter delay and cancels a pending exit.
            StartEnterTimer();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            IsHovered.Value = false;
            // IsHovered is cleared first so that CanExit sees the pointer as gone.
            TryStartExitTimer();
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            IsDragged = true;
            OnGrab(eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            IsDragged = false;
            // Ending a drag starts the exit that was held back while dragging; if the pointer is
            // still over the object, CanExit fails and no timer starts.
            TryStartExitTimer();
            OnDrop(eventData);
        }

        protected virtual void OnGrab(PointerEventData eventData)
        {
        }

        protected virtual void OnDrop(PointerEventData eventData)
        {
        }

        /// <summary>
        /// Dictionary.Add throws if the same trigger is added twice. Each trigger's hover events
        /// feed this controller's timers just like its own pointer events.
        /// </summary>
        public void AddSecondaryTriggers(params EventTrigger[] triggers)
        {
            foreach (var trigger in triggers)
            {
                _secondaryTriggers.Add(trigger, false);
                
                trigger.SetHoverEvents(delegate { SetSecondaryTriggerHovered(trigger, true); }, delegate { SetSecondaryTriggerHovered(trigger, false); });
            }
        }

        private void SetSecondaryTriggerHovered(EventTrigger trigger, bool enter)
        {
            // A destroyed trigger is ignored, and its stored state is left unchanged.
            if (!trigger)
                return;

            _secondaryTriggers[trigger] = enter;
            
            if (enter)
                StartEnterTimer();
            else
                TryStartExitTimer();
        }

        internal void StartEnterTimer()
        {
            StopAllTimers();

            _enterTimer = InputHandler.Instance.StartCoroutine(EnterTimer());
        }

        internal void StopEnterTimer()
        {
            if (_enterTimer != null)
                InputHandler.Instance.StopCoroutine(_enterTimer);

            _enterTimer = null;
        }

        private IEnumerator EnterTimer()
        {
            yield return new WaitForSeconds(_enterDelay);

            _onEnter.Invoke();
        }

        internal void StartExitTimer()
        {
            StopEnterTimer();

            // An inactive or disabled controller starts no exit coroutine, so its exit callback
            // cannot fire.
            if (isActiveAndEnabled)
                _exitTimer = InputHandler.Instance.StartCoroutine(ExitTimer());
        }
        
        internal void StopExitTimer()
        {
            if (_exitTimer != null)
                InputHandler.Instance.StopCoroutine(_exitTimer);

            _exitTimer = null;
        }

        private IEnumerator ExitTimer()
        {
            yield return new WaitForSeconds(_exitDelay);

            // Checked again when the timer fires: if the pointer came back, a drag began or the
            // object was disabled during the delay, the exit callback is skipped.
            if (CanExit())
                _onExit.Invoke();
        }

        private void TryStartExitTimer()
        {
            if (CanExit())
                StartExitTimer();
        }

        private bool CanExit()
        {
            bool Validate()
            {
                if (IsHovered || IsDragged)
                    return false;

                // Filtering on p.Key uses Unity's object bool, so destroyed triggers are skipped
                // and cannot hold the exit back.
                if (_secondaryTriggers
                    .Where(p => p.Key)
                    .Any(p => p.Value))
                    return false;

                // Fails when the object is inactive or the component is disabled.
                return isActiveAndEnabled;
            }

            return Validate();
        }

        private void StopAllTimers()
        {
            StopEnterTimer();
            StopExitTimer();
        }

        [UsedImplicitly]
        private void OnDisable()
        {
            // isActiveAndEnabled is already false inside OnDisable, so only the play state is checked.
            if (!Application.isPlaying)
                return;

            // The coroutines run on InputHandler, not on this object, so they would keep running
            // after disable unless stopped here.
            StopAllTimers();
        }

        [UsedImplicitly]
        private void OnDestroy()
        {
            // Replacing the callbacks with no-ops means no enter or exit callback can run after
            // destruction.
            _onEnter = () => { };
            _onExit = () => { };
        }
    }
}
