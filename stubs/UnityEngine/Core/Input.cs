// Stand-in for UnityEngine.Input (Unity engine): mouse, buttons, axes and keys, fed by the host; no touch screen.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Escape = 27, Space = 32, I = 105, M = 109, O = 111, T = 116, Z = 122, LeftShift = 304, Mouse0 = 323 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        static readonly HashSet<string> held = new HashSet<string>();
        static readonly HashSet<string> down = new HashSet<string>();
        static readonly HashSet<string> up = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; set; }
        public static int touchCount => 0;
        public static bool touchSupported => false;
        public static Touch GetTouch(int index) { throw new System.ArgumentException("Index out of bounds."); }

        // Host: presses or releases a mouse button, a key or a virtual button ("Back", "Screenshot"...).
        public static void SetMouseButton(int button, bool pressed) { Set("mouse" + button, pressed); }
        public static void SetKey(KeyCode key, bool pressed) { Set("key" + key, pressed); }
        public static void SetButton(string name, bool pressed) { Set("button" + name, pressed); }
        public static void SetAxis(string name, float value) { axes[name] = value; }

        static void Set(string id, bool pressed)
        {
            if (pressed && held.Add(id)) down.Add(id);
            if (!pressed && held.Remove(id)) up.Add(id);
        }

        public static bool GetMouseButton(int button) { return held.Contains("mouse" + button); }
        public static bool GetMouseButtonDown(int button) { return down.Contains("mouse" + button); }
        public static bool GetMouseButtonUp(int button) { return up.Contains("mouse" + button); }
        public static bool GetKey(KeyCode key) { return held.Contains("key" + key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains("key" + key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains("key" + key); }
        /// <summary>
        /// Any name works and reads false until the host sets it; Unity throws for a button not
        /// defined in its Input Manager.
        /// </summary>
        public static bool GetButtonDown(string name) { return down.Contains("button" + name); }
        public static bool GetButtonUp(string name) { return up.Contains("button" + name); }
        /// <summary>
        /// An axis that was never set reads 0; Unity throws for an undefined axis.
        /// </summary>
        public static float GetAxisRaw(string name) { return axes.TryGetValue(name, out float v) ? v : 0f; }

        internal static void EndFrame() { down.Clear(); up.Clear(); }
        internal static void Reset() { held.Clear(); down.Clear(); up.Clear(); axes.Clear(); mousePosition = Vector3.zero; }
    }
}
