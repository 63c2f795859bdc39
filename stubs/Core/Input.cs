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
        None = 0,
        Backspace = 8,
        Tab = 9,
        Clear = 12,
        Return = 13,
        Pause = 19,
        Escape = 27,
        Space = 32,
        Exclaim = 33,
        DoubleQuote = 34,
        Hash = 35,
        Dollar = 36,
        Percent = 37,
        Ampersand = 38,
        Quote = 39,
        LeftParen = 40,
        RightParen = 41,
        Asterisk = 42,
        Plus = 43,
        Comma = 44,
        Minus = 45,
        Period = 46,
        Slash = 47,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        Colon = 58,
        Semicolon = 59,
        Less = 60,
        Equals = 61,
        Greater = 62,
        Question = 63,
        At = 64,
        LeftBracket = 91,
        Backslash = 92,
        RightBracket = 93,
        Caret = 94,
        Underscore = 95,
        BackQuote = 96,
        A = 97,
        B = 98,
        C = 99,
        D = 100,
        E = 101,
        F = 102,
        G = 103,
        H = 104,
        I = 105,
        J = 106,
        K = 107,
        L = 108,
        M = 109,
        N = 110,
        O = 111,
        P = 112,
        Q = 113,
        R = 114,
        S = 115,
        T = 116,
        U = 117,
        V = 118,
        W = 119,
        X = 120,
        Y = 121,
        Z = 122,
        LeftCurlyBracket = 123,
        Pipe = 124,
        RightCurlyBracket = 125,
        Tilde = 126,
        Delete = 127,
        Keypad0 = 256,
        Keypad1 = 257,
        Keypad2 = 258,
        Keypad3 = 259,
        Keypad4 = 260,
        Keypad5 = 261,
        Keypad6 = 262,
        Keypad7 = 263,
        Keypad8 = 264,
        Keypad9 = 265,
        KeypadPeriod = 266,
        KeypadDivide = 267,
        KeypadMultiply = 268,
        KeypadMinus = 269,
        KeypadPlus = 270,
        KeypadEnter = 271,
        KeypadEquals = 272,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Insert = 277,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F1 = 282,
        F2 = 283,
        F3 = 284,
        F4 = 285,
        F5 = 286,
        F6 = 287,
        F7 = 288,
        F8 = 289,
        F9 = 290,
        F10 = 291,
        F11 = 292,
        F12 = 293,
        F13 = 294,
        F14 = 295,
        F15 = 296,
        Numlock = 300,
        CapsLock = 301,
        ScrollLock = 302,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        RightCommand = 309,
        LeftCommand = 310,
        LeftWindows = 311,
        RightWindows = 312,
        AltGr = 313,
        Help = 315,
        Print = 316,
        SysReq = 317,
        Break = 318,
        Menu = 319,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325,
        Mouse3 = 326,
        Mouse4 = 327,
        Mouse5 = 328,
        Mouse6 = 329
    }
}
