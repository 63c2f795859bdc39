// Stand-in for the Unity engine: Input (its state set by the player or a test) and KeyCode.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_keysDown = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_keysUp = new HashSet<KeyCode>();
        static readonly HashSet<string> s_buttons = new HashSet<string>();
        static readonly HashSet<string> s_buttonsDown = new HashSet<string>();
        static readonly HashSet<string> s_buttonsUp = new HashSet<string>();
        static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
        static readonly bool[] s_mouse = new bool[3];
        static readonly bool[] s_mouseDown = new bool[3];
        static readonly bool[] s_mouseUp = new bool[3];
        static Vector3 s_mousePosition;
        static Vector2 s_scroll;

        // ---- set by the player or a test ----

        public static void SetKey(KeyCode key, bool down)
        {
            if (down && s_keys.Add(key)) s_keysDown.Add(key);
            if (!down && s_keys.Remove(key)) s_keysUp.Add(key);
        }

        public static void SetButton(string buttonName, bool down)
        {
            if (down && s_buttons.Add(buttonName)) s_buttonsDown.Add(buttonName);
            if (!down && s_buttons.Remove(buttonName)) s_buttonsUp.Add(buttonName);
        }

        public static void SetAxis(string axisName, float value)
        {
            s_axes[axisName] = value;
        }

        public static void SetMousePosition(Vector3 position)
        {
            s_mousePosition = position;
        }

        public static void SetMouseButton(int button, bool down)
        {
            if (down && !s_mouse[button]) s_mouseDown[button] = true;
            if (!down && s_mouse[button]) s_mouseUp[button] = true;
            s_mouse[button] = down;
        }

        // The scroll of this frame; back to zero after the frame.
        public static void SetMouseScrollDelta(Vector2 delta)
        {
            s_scroll = delta;
        }

        // ---- read by the scripts ----

        public static bool GetKeyUp(KeyCode key)
        {
            return s_keysUp.Contains(key);
        }

        public static bool GetButton(string buttonName)
        {
            // An unknown button name gives false here, while Unity throws an ArgumentException for
            // a button not set up in its input settings.
            return s_buttons.Contains(buttonName);
        }

        public static bool GetButtonDown(string buttonName)
        {
            return s_buttonsDown.Contains(buttonName);
        }

        public static bool GetButtonUp(string buttonName)
        {
            return s_buttonsUp.Contains(buttonName);
        }

        public static float GetAxis(string axisName)
        {
            // An axis gives back exactly the value last set, or 0 when never set, while Unity
            // smooths keyboard axes and throws for an axis that is not set up.
            return s_axes.TryGetValue(axisName, out float v) ? v : 0f;
        }

        public static Vector3 mousePosition
        {
            get { return s_mousePosition; }
        }

        public static Vector2 mouseScrollDelta
        {
            get { return s_scroll; }
        }

        public static bool GetMouseButton(int button)
        {
            return s_mouse[button];
        }

        public static bool GetMouseButtonDown(int button)
        {
            return s_mouseDown[button];
        }

        public static bool GetMouseButtonUp(int button)
        {
            return s_mouseUp[button];
        }

        internal static void EndFrame()
        {
            s_keysDown.Clear();
            s_keysUp.Clear();
            s_buttonsDown.Clear();
            s_buttonsUp.Clear();
            for (int i = 0; i < 3; i++) s_mouseDown[i] = s_mouseUp[i] = false;
            s_scroll = Vector2.zero;
        }

        internal static void Reset()
        {
            EndFrame();
            s_keys.Clear();
            s_buttons.Clear();
            s_axes.Clear();
            for (int i = 0; i < 3; i++) s_mouse[i] = false;
            s_mousePosition = Vector3.zero;
        }
    }

    public enum KeyCode
    {
        /// <summary>
        /// Unity's KeyCode has many more keys.
        /// </summary>
        Escape
    }
}
