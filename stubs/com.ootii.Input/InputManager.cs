// Stand-in for ootii Input (com.ootii.Input, input manager over Unity's input), written from this project's calls.
using System.Collections.Generic;
using UnityEngine;

namespace com.ootii.Input
{
    /// <summary>
    /// Reads buttons and the mouse through the engine's Input, by numeric id: 0 to 2 are the mouse
    /// buttons (left, right, middle), ids of printable keys are their character codes, and the
    /// modifier and arrow keys have ids of their own. Tracks, per frame, when each id was last
    /// pressed and released, so double presses are seen.
    /// </summary>
    public static class InputManager
    {
        /// <summary>Seconds within which a second press counts as a double press.</summary>
        public static float DoublePressTime = 0.5f;

        private static readonly Dictionary<int, KeyCode> _specialKeys = new Dictionary<int, KeyCode>
        {
            { 68, KeyCode.RightShift },
            { 69, KeyCode.LeftShift },
            { 70, KeyCode.RightControl },
            { 71, KeyCode.LeftControl },
            { 76, KeyCode.RightArrow },
            { 77, KeyCode.LeftArrow },
        };

        private class ButtonState
        {
            public int Frame = -1;
            public float LastPressTime = float.NegativeInfinity;
            public float PreviousPressTime = float.NegativeInfinity;
            public float LastReleaseTime = float.NegativeInfinity;
            public float PreviousReleaseTime = float.NegativeInfinity;
            public bool DoublePressed;
            public bool DoubleReleased;
        }

        private static readonly Dictionary<int, ButtonState> _states = new Dictionary<int, ButtonState>();
        private static int _mouseFrame = -1;
        private static Vector3 _mousePosition;
        private static Vector3 _previousMousePosition;
        private static bool _mouseSeen;
        private static InputManagerTracker _tracker;

        /// <summary>Mouse X position in pixels.</summary>
        public static float MouseX => UnityEngine.Input.mousePosition.x;

        /// <summary>Mouse Y position in pixels.</summary>
        public static float MouseY => UnityEngine.Input.mousePosition.y;

        /// <summary>Mouse X movement since the previous frame, in pixels.</summary>
        public static float MouseXDelta
        {
            get
            {
                UpdateMouse();
                return _mousePosition.x - _previousMousePosition.x;
            }
        }

        /// <summary>Mouse Y movement since the previous frame, in pixels.</summary>
        public static float MouseYDelta
        {
            get
            {
                UpdateMouse();
                return _mousePosition.y - _previousMousePosition.y;
            }
        }

        /// <summary>Whether the button is held.</summary>
        public static bool IsPressed(int id)
        {
            Track(id);
            if (IsMouse(id)) return UnityEngine.Input.GetMouseButton(id);
            return TryKey(id, out var key) && UnityEngine.Input.GetKey(key);
        }

        /// <summary>Whether the button went down this frame.</summary>
        public static bool IsJustPressed(int id)
        {
            Track(id);
            if (IsMouse(id)) return UnityEngine.Input.GetMouseButtonDown(id);
            return TryKey(id, out var key) && UnityEngine.Input.GetKeyDown(key);
        }

        /// <summary>Whether the button went up this frame.</summary>
        public static bool IsJustReleased(int id)
        {
            Track(id);
            if (IsMouse(id)) return UnityEngine.Input.GetMouseButtonUp(id);
            return TryKey(id, out var key) && UnityEngine.Input.GetKeyUp(key);
        }

        /// <summary>Whether the button went down this frame for the second time within DoublePressTime.</summary>
        public static bool IsDoublePressed(int id)
        {
            return Track(id).DoublePressed;
        }

        /// <summary>Whether the button went up this frame for the second time within DoublePressTime.</summary>
        public static bool IsJustDoubleReleased(int id)
        {
            return Track(id).DoubleReleased;
        }

        /// <summary>Brings every tracked button and the mouse up to this frame (the tracker calls it each frame).</summary>
        internal static void UpdateAll()
        {
            UpdateMouse();
            foreach (var id in new List<int>(_states.Keys)) Track(id);
        }

        private static bool IsMouse(int id) => id >= 0 && id <= 2;

        private static bool TryKey(int id, out KeyCode key)
        {
            if (_specialKeys.TryGetValue(id, out key)) return true;
            if (id >= 8 && id <= 127)
            {
                key = (KeyCode)id;
                return true;
            }
            return false;
        }

        private static ButtonState Track(int id)
        {
            EnsureTracker();
            if (!_states.TryGetValue(id, out var state))
            {
                state = new ButtonState();
                _states[id] = state;
            }
            int frame = Time.frameCount;
            if (state.Frame == frame) return state;
            state.Frame = frame;
            state.DoublePressed = false;
            state.DoubleReleased = false;
            bool down = IsMouse(id) ? UnityEngine.Input.GetMouseButtonDown(id) : TryKey(id, out var k1) && UnityEngine.Input.GetKeyDown(k1);
            bool up = IsMouse(id) ? UnityEngine.Input.GetMouseButtonUp(id) : TryKey(id, out var k2) && UnityEngine.Input.GetKeyUp(k2);
            float now = Time.unscaledTime;
            if (down)
            {
                state.PreviousPressTime = state.LastPressTime;
                state.LastPressTime = now;
                state.DoublePressed = now - state.PreviousPressTime <= DoublePressTime;
            }
            if (up)
            {
                state.PreviousReleaseTime = state.LastReleaseTime;
                state.LastReleaseTime = now;
                state.DoubleReleased = now - state.PreviousReleaseTime <= DoublePressTime;
            }
            return state;
        }

        private static void UpdateMouse()
        {
            EnsureTracker();
            int frame = Time.frameCount;
            if (_mouseFrame == frame) return;
            _mouseFrame = frame;
            var position = UnityEngine.Input.mousePosition;
            _previousMousePosition = _mouseSeen ? _mousePosition : position;
            _mousePosition = position;
            _mouseSeen = true;
        }

        private static void EnsureTracker()
        {
            if (_tracker != null) return;
            var go = new GameObject("[ootii InputManager]");
            Object.DontDestroyOnLoad(go);
            _tracker = go.AddComponent<InputManagerTracker>();
        }
    }

    /// <summary>Keeps InputManager's per-frame button and mouse history current, whether or not anyone asks that frame.</summary>
    public class InputManagerTracker : MonoBehaviour
    {
        private void Update()
        {
            InputManager.UpdateAll();
        }
    }
}
