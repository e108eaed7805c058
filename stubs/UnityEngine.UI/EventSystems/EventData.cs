// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.EventSystems), written from this project's calls.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Data of an event sent by the EventSystem.
    /// </summary>
    public abstract class AbstractEventData
    {
        /// <summary>Whether a handler has used the event.</summary>
        protected bool m_Used;

        /// <summary>Resets the used flag.</summary>
        public virtual void Reset()
        {
            m_Used = false;
        }

        /// <summary>Marks the event as used.</summary>
        public virtual void Use()
        {
            m_Used = true;
        }

        /// <summary>Whether the event has been used.</summary>
        public virtual bool used => m_Used;
    }

    /// <summary>
    /// Event data tied to an EventSystem.
    /// </summary>
    public class BaseEventData : AbstractEventData
    {
        private readonly EventSystem m_EventSystem;

        /// <summary>Creates event data for the given system.</summary>
        public BaseEventData(EventSystem eventSystem)
        {
            m_EventSystem = eventSystem;
        }

        /// <summary>The selected object of the EventSystem.</summary>
        public GameObject selectedObject
        {
            get => m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null;
            set
            {
                if (m_EventSystem != null)
                {
                    m_EventSystem.SetSelectedGameObject(value, this);
                }
            }
        }
    }

    /// <summary>
    /// Navigation move data.
    /// </summary>
    public class AxisEventData : BaseEventData
    {
        /// <summary>Raw move vector.</summary>
        public Vector2 moveVector { get; set; }

        /// <summary>Move direction.</summary>
        public MoveDirection moveDir { get; set; }

        /// <summary>Creates move data.</summary>
        public AxisEventData(EventSystem eventSystem) : base(eventSystem)
        {
            moveVector = Vector2.zero;
            moveDir = MoveDirection.None;
        }
    }

    /// <summary>Direction of a navigation move.</summary>
    public enum MoveDirection
    {
        /// <summary>Left.</summary>
        Left,
        /// <summary>Up.</summary>
        Up,
        /// <summary>Right.</summary>
        Right,
        /// <summary>Down.</summary>
        Down,
        /// <summary>None.</summary>
        None
    }

    /// <summary>
    /// Data of a pointer (mouse) event.
    /// </summary>
    public class PointerEventData : BaseEventData
    {
        /// <summary>Mouse buttons.</summary>
        public enum InputButton
        {
            /// <summary>Left button.</summary>
            Left = 0,
            /// <summary>Right button.</summary>
            Right = 1,
            /// <summary>Middle button.</summary>
            Middle = 2
        }

        /// <summary>Press state of a button during a frame.</summary>
        public enum FramePressState
        {
            /// <summary>Pressed this frame.</summary>
            Pressed,
            /// <summary>Released this frame.</summary>
            Released,
            /// <summary>Pressed and released this frame.</summary>
            PressedAndReleased,
            /// <summary>No change.</summary>
            NotChanged
        }

        /// <summary>Objects the pointer is over (outermost last).</summary>
        public List<GameObject> hovered = new List<GameObject>();

        /// <summary>Creates pointer data for the given system.</summary>
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
            eligibleForClick = false;
            pointerId = -1;
            position = Vector2.zero;
            delta = Vector2.zero;
            pressPosition = Vector2.zero;
            clickTime = 0f;
            clickCount = 0;
            scrollDelta = Vector2.zero;
            useDragThreshold = true;
            dragging = false;
            button = InputButton.Left;
        }

        /// <summary>Object the pointer entered last.</summary>
        public GameObject pointerEnter { get; set; }

        /// <summary>Object that received the press.</summary>
        public GameObject pointerPress { get; set; }

        /// <summary>Object under the press, whether or not it handles it.</summary>
        public GameObject rawPointerPress { get; set; }

        /// <summary>Object being dragged.</summary>
        public GameObject pointerDrag { get; set; }

        /// <summary>Object that received the click.</summary>
        public GameObject pointerClick { get; set; }

        /// <summary>Raycast hit under the pointer now.</summary>
        public RaycastResult pointerCurrentRaycast { get; set; }

        /// <summary>Raycast hit at the press.</summary>
        public RaycastResult pointerPressRaycast { get; set; }

        /// <summary>Whether a release would count as a click.</summary>
        public bool eligibleForClick { get; set; }

        /// <summary>Pointer id (-1 left mouse button).</summary>
        public int pointerId { get; set; }

        /// <summary>Screen position.</summary>
        public Vector2 position { get; set; }

        /// <summary>Movement since the last frame.</summary>
        public Vector2 delta { get; set; }

        /// <summary>Screen position of the press.</summary>
        public Vector2 pressPosition { get; set; }

        /// <summary>Time of the last click.</summary>
        public float clickTime { get; set; }

        /// <summary>Number of clicks in a row.</summary>
        public int clickCount { get; set; }

        /// <summary>Scroll amount this frame.</summary>
        public Vector2 scrollDelta { get; set; }

        /// <summary>Whether a drag waits for the drag threshold.</summary>
        public bool useDragThreshold { get; set; }

        /// <summary>Whether a drag is in progress.</summary>
        public bool dragging { get; set; }

        /// <summary>Button of this event.</summary>
        public InputButton button { get; set; }

        /// <summary>World position of the current hit.</summary>
        public Vector3 pointerCurrentWorldPosition => pointerCurrentRaycast.worldPosition;

        /// <summary>Camera of the current hit.</summary>
        public Camera enterEventCamera => pointerCurrentRaycast.module == null ? null : pointerCurrentRaycast.module.eventCamera;

        /// <summary>Camera of the press hit.</summary>
        public Camera pressEventCamera => pointerPressRaycast.module == null ? null : pointerPressRaycast.module.eventCamera;

        /// <summary>Whether the pointer moved this frame.</summary>
        public bool IsPointerMoving()
        {
            return delta.sqrMagnitude > 0f;
        }

        /// <summary>Whether the wheel scrolled this frame.</summary>
        public bool IsScrolling()
        {
            return scrollDelta.sqrMagnitude > 0f;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return "<b>Position</b>: " + position + "\n<b>delta</b>: " + delta + "\n<b>button</b>: " + button
                + "\n<b>clickCount</b>: " + clickCount + "\n<b>pointerEnter</b>: " + pointerEnter
                + "\n<b>pointerPress</b>: " + pointerPress + "\n<b>pointerDrag</b>: " + pointerDrag;
        }
    }

    /// <summary>
    /// One hit of a UI raycast.
    /// </summary>
    public struct RaycastResult
    {
        private GameObject m_GameObject;

        /// <summary>Object hit.</summary>
        public GameObject gameObject
        {
            get => m_GameObject;
            set => m_GameObject = value;
        }

        /// <summary>Raycaster that found the hit.</summary>
        public BaseRaycaster module;

        /// <summary>Distance from the camera.</summary>
        public float distance;

        /// <summary>Position of the hit in the raycaster's list.</summary>
        public float index;

        /// <summary>Hierarchy depth order of the hit graphic.</summary>
        public int depth;

        /// <summary>Sorting layer of the hit.</summary>
        public int sortingLayer;

        /// <summary>Sorting order of the hit.</summary>
        public int sortingOrder;

        /// <summary>World position of the hit.</summary>
        public Vector3 worldPosition;

        /// <summary>World normal of the hit.</summary>
        public Vector3 worldNormal;

        /// <summary>Screen position of the hit.</summary>
        public Vector2 screenPosition;

        /// <summary>Display index of the hit.</summary>
        public int displayIndex;

        /// <summary>Whether the hit is valid.</summary>
        public bool isValid => module != null && gameObject != null;

        /// <summary>Clears the hit.</summary>
        public void Clear()
        {
            gameObject = null;
            module = null;
            distance = 0;
            index = 0;
            depth = 0;
            sortingLayer = 0;
            sortingOrder = 0;
            worldNormal = Vector3.up;
            worldPosition = Vector3.zero;
            screenPosition = Vector3.zero;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return isValid ? "Name: " + gameObject + "\nmodule: " + module + "\ndistance: " + distance + "\ndepth: " + depth : "";
        }
    }
}
