using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// Sets pointer callbacks on an EventTrigger. Each Set replaces the callbacks the trigger had
    /// for the same event types, so calling it again does not stack them. All return the trigger
    /// for chaining.
    /// </summary>
    public static class EventTriggerExtensions
    {
        /// <summary>
        /// Replaces the trigger's callbacks for the event type with the action.
        /// </summary>
        public static EventTrigger SetTriggerEvent(this EventTrigger trigger, EventTriggerType type, Action action)
        {
            trigger.triggers.RemoveAll(e => e.eventID == type);
            var entry = new EventTrigger.Entry { eventID = type };
            entry.callback.AddListener(_ => action?.Invoke());
            trigger.triggers.Add(entry);
            return trigger;
        }

        /// <summary>
        /// onHoverChanged gets true when the pointer enters and false when it leaves.
        /// </summary>
        public static EventTrigger SetHoverEvents(this EventTrigger trigger, Action<bool> onHoverChanged)
        {
            return trigger.SetHoverEvents(() => onHoverChanged?.Invoke(true), () => onHoverChanged?.Invoke(false));
        }

        /// <summary>
        /// Like <see cref="SetHoverEvents(EventTrigger, Action{bool})"/>, but each change is passed
        /// on only after the pointer has stayed in (or out) for delay seconds.
        /// </summary>
        public static EventTrigger SetHoverEvents(this EventTrigger trigger, Action<bool> onHoverChanged, float delay)
        {
            Coroutine pending = null;
            void Change(bool hovered)
            {
                if (pending != null) trigger.StopCoroutine(pending);
                pending = trigger.StartCoroutine(Delayed(hovered));
            }
            IEnumerator Delayed(bool hovered)
            {
                yield return new WaitForSeconds(delay);
                pending = null;
                onHoverChanged?.Invoke(hovered);
            }
            return trigger.SetHoverEvents(() => Change(true), () => Change(false));
        }

        /// <summary>
        /// Callbacks for the pointer entering and leaving.
        /// </summary>
        public static EventTrigger SetHoverEvents(this EventTrigger trigger, Action onEnter, Action onExit)
        {
            return trigger
                .SetTriggerEvent(EventTriggerType.PointerEnter, onEnter)
                .SetTriggerEvent(EventTriggerType.PointerExit, onExit);
        }

        /// <summary>
        /// Callbacks for the start and the end of a drag.
        /// </summary>
        public static EventTrigger SetDragEvents(this EventTrigger trigger, Action onBeginDrag, Action onEndDrag)
        {
            return trigger
                .SetTriggerEvent(EventTriggerType.BeginDrag, onBeginDrag)
                .SetTriggerEvent(EventTriggerType.EndDrag, onEndDrag);
        }

        /// <summary>
        /// Callbacks for the pointer going down and up.
        /// </summary>
        public static EventTrigger SetPointerEvents(this EventTrigger trigger, Action onDown, Action onUp)
        {
            return trigger
                .SetTriggerEvent(EventTriggerType.PointerDown, onDown)
                .SetTriggerEvent(EventTriggerType.PointerUp, onUp);
        }

        /// <summary>
        /// Callback for a click.
        /// </summary>
        public static EventTrigger SetClickEvent(this EventTrigger trigger, Action onClick)
        {
            return trigger.SetTriggerEvent(EventTriggerType.PointerClick, onClick);
        }

        /// <summary>
        /// Drops every callback of the trigger.
        /// </summary>
        public static void RemoveAllTriggerEvents(this EventTrigger trigger)
        {
            trigger.triggers.Clear();
        }
    }
}
