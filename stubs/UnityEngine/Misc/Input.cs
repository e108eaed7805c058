// Stand-in for UnityEngine (the Unity engine), written from this project's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Mouse and keyboard state. The start and the tests set it (<see cref="SetKey"/>, <see cref="SetMouseButton"/>,
    /// <see cref="mousePosition"/>, <see cref="SetAxis"/>); the Down/Up flags last one frame.
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        private static readonly Dictionary<KeyCode, int> s_Down = new Dictionary<KeyCode, int>();
        private static readonly Dictionary<KeyCode, int> s_Up = new Dictionary<KeyCode, int>();
        private static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }
        public static bool mousePresent => true;
        public static bool anyKey => s_Held.Count > 0;
        public static bool anyKeyDown
        {
            get
            {
                foreach (KeyValuePair<KeyCode, int> kv in s_Down)
                    if (IsThisFrame(kv.Value)) return true;
                return false;
            }
        }
        public static string inputString { get; set; } = string.Empty;

        /// <summary>Touches now (none: there is no touch screen).</summary>
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => throw new ArgumentOutOfRangeException(nameof(index));

        /// <summary>Presses (true) or releases (false) a key.</summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed)
            {
                if (s_Held.Add(key)) s_Down[key] = NextFrame();
            }
            else if (s_Held.Remove(key))
            {
                s_Up[key] = NextFrame();
            }
        }

        /// <summary>Presses or releases a mouse button (0 left, 1 right, 2 middle).</summary>
        public static void SetMouseButton(int button, bool pressed) => SetKey(KeyCode.Mouse0 + button, pressed);

        /// <summary>Sets an axis value (e.g. "Mouse ScrollWheel", "Horizontal").</summary>
        public static void SetAxis(string axisName, float value) => s_Axes[axisName] = value;

        // A press made between frames shows as "down" in the next frame; one made in a frame, in that frame.
        private static int NextFrame() => PlayerLoop.InFrame ? Time.frameCount : Time.frameCount + 1;
        private static bool IsThisFrame(int frame) => frame == Time.frameCount;

        public static bool GetKey(KeyCode key) => s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.TryGetValue(key, out int f) && IsThisFrame(f);
        public static bool GetKeyUp(KeyCode key) => s_Up.TryGetValue(key, out int f) && IsThisFrame(f);
        public static bool GetKey(string name) => GetKey(ParseKey(name));
        public static bool GetKeyDown(string name) => GetKeyDown(ParseKey(name));
        public static bool GetKeyUp(string name) => GetKeyUp(ParseKey(name));
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        public static bool GetButton(string buttonName) => false;
        public static bool GetButtonDown(string buttonName) => false;
        public static bool GetButtonUp(string buttonName) => false;

        public static float GetAxis(string axisName)
        {
            if (axisName == "Mouse ScrollWheel" && !s_Axes.ContainsKey(axisName)) return mouseScrollDelta.y * 0.1f;
            return s_Axes.TryGetValue(axisName, out float v) ? v : 0f;
        }

        public static float GetAxisRaw(string axisName) => GetAxis(axisName);
        public static void ResetInputAxes()
        {
            s_Axes.Clear();
            s_Held.Clear();
        }

        private static KeyCode ParseKey(string name)
        {
            if (string.IsNullOrEmpty(name)) return KeyCode.None;
            string n = name.Replace(" ", string.Empty);
            if (n.Length == 1 && char.IsDigit(n[0])) n = "Alpha" + n;
            if (name.StartsWith("left ")) n = "Left" + name.Substring(5).Replace(" ", string.Empty);
            if (name.StartsWith("right ")) n = "Right" + name.Substring(6).Replace(" ", string.Empty);
            return Enum.TryParse(n, true, out KeyCode k) ? k : KeyCode.None;
        }
    }

    /// <summary>A touch on a touch screen.</summary>
    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
    }

    /// <summary>Cursor modes.</summary>
    public enum CursorMode
    {
        Auto,
        ForceSoftware
    }

    /// <summary>The mouse cursor: image, visibility, lock; kept as set.</summary>
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        /// <summary>The texture last set.</summary>
        public static Texture2D CurrentTexture { get; private set; }
        public static Vector2 CurrentHotspot { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            CurrentTexture = texture;
            CurrentHotspot = hotspot;
        }
    }

}
