/*
 * Holds a watched boolean that changes only after a delay, with separate delays for turning on and
 * off. Set stores the requested value in QueuedIsOn at once and starts the matching timer.
 * Starting either timer first cancels both, so at most one change is pending and the latest
 * request wins. When the timer finishes, the coroutine writes IsOn. A delay of zero or less writes
 * IsOn immediately instead. The timers run as coroutines on InputHandler.Instance, so that
 * instance must exist whenever a timer is started or stopped.
 */
using System.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Input;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    public class DelayedBool
    {
        /// <summary>
        /// Seconds to wait before IsOn becomes true (DelayTrue) or false (DelayFalse); zero or
        /// negative applies the change in the same call.
        /// </summary>
        public readonly float DelayTrue;
        public readonly float DelayFalse;
        /// <summary>
        /// When set, the delay starts counting from the frame after the request, so the time
        /// left in the requesting frame (e.g. a long frame) does not count towards it.
        /// </summary>
        public readonly bool ShouldIncludeFrames;
        /// <summary>
        /// The delayed output: listeners see a change only when a timer completes or a non-positive
        /// delay applies it.
        /// </summary>
        public readonly BoolWatchable IsOn;
        /// <summary>
        /// Handles of the running coroutines; null means no timer in that direction, which is what
        /// TrueTimerActive and FalseTimerActive read.
        /// </summary>
        private Coroutine _timerTrue;
        private Coroutine _timerFalse;
        
        /// <summary>
        /// The last requested value, updated at once, while IsOn may still hold the old value until
        /// its timer ends.
        /// </summary>
        public bool QueuedIsOn { get; private set; }
        
        private bool TrueTimerActive => _timerTrue != null;

        private bool FalseTimerActive => _timerFalse != null;

        public DelayedBool(float delayTrue, float delayFalse = 0f, bool defaultValue = false, bool shouldIncludeFrames = false)
        {
            DelayTrue = delayTrue;
            DelayFalse = delayFalse;
            ShouldIncludeFrames = shouldIncludeFrames;
            IsOn = new BoolWatchable(defaultValue);
        }
        
        /// <summary>
        /// With resetDelay false, an already running timer in the same direction is kept rather
        /// than restarted. For example, with DelayTrue 1, calls at 0s and 0.5s still switch IsOn at
        /// 1s instead of 1.5s. A request in the opposite direction always starts its own timer,
        /// which cancels the pending one.
        /// </summary>
        public void Set(bool value, bool resetDelay = true)
        {
            QueuedIsOn = value;
            
            if (value)
            {
                if (resetDelay)
                    StartTrueTimer();
                else
                {
                    if (!TrueTimerActive)
                        StartTrueTimer();
                }
            }
            else
            {
                if (resetDelay)
                    StartFalseTimer();
                else
                {
                    if (!FalseTimerActive)
                        StartFalseTimer();
                }
            }
        }
        
        internal void StartTrueTimer()
        {
            // Cancels any pending false so it cannot override this true after it fires.
            StopAllTimers();

            if (DelayTrue > 0)
                _timerTrue = InputHandler.Instance.StartCoroutine(TrueTimer());
            else
                IsOn.Value = true;
        }

        private IEnumerator TrueTimer()
        {
            if (ShouldIncludeFrames) yield return null;
            yield return new WaitForSeconds(DelayTrue);

            IsOn.Value = true;
        }

        internal void StartFalseTimer()
        {
            StopAllTimers();

            if (DelayFalse > 0)
                _timerFalse = InputHandler.Instance.StartCoroutine(FalseTimer());
            else
                IsOn.Value = false;
        }

        private IEnumerator FalseTimer()
        {
            if (ShouldIncludeFrames) yield return null;
            yield return new WaitForSeconds(DelayFalse);

            IsOn.Value = false;
        }
        
        /// <summary>
        /// Both handles are cleared here, so after any Start call only the newly started timer can
        /// be pending.
        /// </summary>
        private void StopAllTimers()
        {
            StopTrueTimer();
            StopFalseTimer();
        }

        internal void StopTrueTimer()
        {
            // The handle is nulled even when no coroutine was running, so the Active checks stay
            // consistent.
            if (_timerTrue != null)
                InputHandler.Instance.StopCoroutine(_timerTrue);

            _timerTrue = null;
        }

        internal void StopFalseTimer()
        {
            if (_timerFalse != null)
                InputHandler.Instance.StopCoroutine(_timerFalse);

            _timerFalse = null;
        }
    }
}
