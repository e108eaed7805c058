// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.EventSystems), written from this project's calls.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Kinds of event an EventTrigger entry listens to.
    /// </summary>
    public enum EventTriggerType
    {
        /// <summary>OnPointerEnter.</summary>
        PointerEnter = 0,
        /// <summary>OnPointerExit.</summary>
        PointerExit = 1,
        /// <summary>OnPointerDown.</summary>
        PointerDown = 2,
        /// <summary>OnPointerUp.</summary>
        PointerUp = 3,
        /// <summary>OnPointerClick.</summary>
        PointerClick = 4,
        /// <summary>OnDrag.</summary>
        Drag = 5,
        /// <summary>OnDrop.</summary>
        Drop = 6,
        /// <summary>OnScroll.</summary>
        Scroll = 7,
        /// <summary>OnUpdateSelected.</summary>
        UpdateSelected = 8,
        /// <summary>OnSelect.</summary>
        Select = 9,
        /// <summary>OnDeselect.</summary>
        Deselect = 10,
        /// <summary>OnMove.</summary>
        Move = 11,
        /// <summary>OnInitializePotentialDrag.</summary>
        InitializePotentialDrag = 12,
        /// <summary>OnBeginDrag.</summary>
        BeginDrag = 13,
        /// <summary>OnEndDrag.</summary>
        EndDrag = 14,
        /// <summary>OnSubmit.</summary>
        Submit = 15,
        /// <summary>OnCancel.</summary>
        Cancel = 16
    }

    /// <summary>
    /// Receives every event and calls the entries registered for its type.
    /// </summary>
    public class EventTrigger : MonoBehaviour,
        IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler,
        IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler, IScrollHandler,
        IUpdateSelectedHandler, ISelectHandler, IDeselectHandler, IMoveHandler, ISubmitHandler, ICancelHandler
    {
        /// <summary>The callback of an entry.</summary>
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        /// <summary>One event type and its callback.</summary>
        [Serializable]
        public class Entry
        {
            /// <summary>Event type.</summary>
            public EventTriggerType eventID = EventTriggerType.PointerClick;

            /// <summary>Called when the event arrives.</summary>
            public TriggerEvent callback = new TriggerEvent();
        }

        [SerializeField]
        private List<Entry> m_Delegates;

        /// <summary>The entries.</summary>
        public List<Entry> triggers
        {
            get => m_Delegates ?? (m_Delegates = new List<Entry>());
            set => m_Delegates = value;
        }

        private void Execute(EventTriggerType id, BaseEventData eventData)
        {
            var entries = triggers.ToArray();
            foreach (var entry in entries)
            {
                if (entry.eventID == id && entry.callback != null)
                {
                    entry.callback.Invoke(eventData);
                }
            }
        }

        /// <summary>Calls the PointerEnter entries.</summary>
        public virtual void OnPointerEnter(PointerEventData eventData) => Execute(EventTriggerType.PointerEnter, eventData);

        /// <summary>Calls the PointerExit entries.</summary>
        public virtual void OnPointerExit(PointerEventData eventData) => Execute(EventTriggerType.PointerExit, eventData);

        /// <summary>Calls the Drag entries.</summary>
        public virtual void OnDrag(PointerEventData eventData) => Execute(EventTriggerType.Drag, eventData);

        /// <summary>Calls the Drop entries.</summary>
        public virtual void OnDrop(PointerEventData eventData) => Execute(EventTriggerType.Drop, eventData);

        /// <summary>Calls the PointerDown entries.</summary>
        public virtual void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);

        /// <summary>Calls the PointerUp entries.</summary>
        public virtual void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);

        /// <summary>Calls the PointerClick entries.</summary>
        public virtual void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);

        /// <summary>Calls the Select entries.</summary>
        public virtual void OnSelect(BaseEventData eventData) => Execute(EventTriggerType.Select, eventData);

        /// <summary>Calls the Deselect entries.</summary>
        public virtual void OnDeselect(BaseEventData eventData) => Execute(EventTriggerType.Deselect, eventData);

        /// <summary>Calls the Scroll entries.</summary>
        public virtual void OnScroll(PointerEventData eventData) => Execute(EventTriggerType.Scroll, eventData);

        /// <summary>Calls the Move entries.</summary>
        public virtual void OnMove(AxisEventData eventData) => Execute(EventTriggerType.Move, eventData);

        /// <summary>Calls the UpdateSelected entries.</summary>
        public virtual void OnUpdateSelected(BaseEventData eventData) => Execute(EventTriggerType.UpdateSelected, eventData);

        /// <summary>Calls the InitializePotentialDrag entries.</summary>
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) => Execute(EventTriggerType.InitializePotentialDrag, eventData);

        /// <summary>Calls the BeginDrag entries.</summary>
        public virtual void OnBeginDrag(PointerEventData eventData) => Execute(EventTriggerType.BeginDrag, eventData);

        /// <summary>Calls the EndDrag entries.</summary>
        public virtual void OnEndDrag(PointerEventData eventData) => Execute(EventTriggerType.EndDrag, eventData);

        /// <summary>Calls the Submit entries.</summary>
        public virtual void OnSubmit(BaseEventData eventData) => Execute(EventTriggerType.Submit, eventData);

        /// <summary>Calls the Cancel entries.</summary>
        public virtual void OnCancel(BaseEventData eventData) => Execute(EventTriggerType.Cancel, eventData);
    }
}
