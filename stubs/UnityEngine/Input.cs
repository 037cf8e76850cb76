// Stand-in of UnityEngine.Input, KeyCode and TouchScreenKeyboard: the device's state, set by the
// host or a test; key and button "down" and "up" hold for the frame they are set in, or for the
// next frame when set between frames.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        static readonly Dictionary<KeyCode, int> s_Down = new Dictionary<KeyCode, int>();
        static readonly Dictionary<KeyCode, int> s_Up = new Dictionary<KeyCode, int>();
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; set; }

        /// <summary>Stand-in only: presses or releases a key (or mouse button as Mouse0..2) in this frame.</summary>
        public static void SetKey(KeyCode key, bool down)
        {
            int frame = EngineHost.InFrame ? Time.frameCount : Time.frameCount + 1;
            if (down) { if (s_Held.Add(key)) s_Down[key] = frame; }
            else if (s_Held.Remove(key)) s_Up[key] = frame;
        }

        /// <summary>Stand-in only: the value an axis reads.</summary>
        public static void SetAxis(string axisName, float value) { s_Axes[axisName] = value; }

        /// <summary>Stand-in only: releases everything.</summary>
        public static void ResetState() { s_Held.Clear(); s_Down.Clear(); s_Up.Clear(); s_Axes.Clear(); mousePosition = Vector3.zero; }

        static bool InFrame(Dictionary<KeyCode, int> d, KeyCode k) { int f; return d.TryGetValue(k, out f) && f == Time.frameCount; }

        public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return InFrame(s_Down, key); }
        public static bool GetKeyUp(KeyCode key) { return InFrame(s_Up, key); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
        public static float GetAxis(string axisName) { float v; return s_Axes.TryGetValue(axisName, out v) ? v : 0f; }
    }

    public enum TouchScreenKeyboardType { Default = 0, ASCIICapable = 1, NumbersAndPunctuation = 2, URL = 3, NumberPad = 4, PhonePad = 5, NamePhonePad = 6, EmailAddress = 7 }

    /// <summary>The engine's on-screen keyboard; a test plays the user through Type and Submit (stand-in only).</summary>
    public class TouchScreenKeyboard
    {
        public string text { get; set; }
        public bool active { get; set; }
        public bool done { get; private set; }
        public bool wasCanceled { get; private set; }
        public TouchScreenKeyboardType type { get; private set; }
        public bool secure { get; private set; }
        public static bool visible { get { return s_Last != null && s_Last.active; } }

        static TouchScreenKeyboard s_Last;

        /// <summary>Stand-in only: the keyboard opened last.</summary>
        public static TouchScreenKeyboard Last { get { return s_Last; } }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default, bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "")
        {
            s_Last = new TouchScreenKeyboard { text = text, active = true, type = keyboardType, secure = secure };
            return s_Last;
        }

        /// <summary>Stand-in only: the user types.</summary>
        public void Type(string typed) { text += typed; }

        /// <summary>Stand-in only: the user confirms (or cancels) and the keyboard closes.</summary>
        public void Submit(bool cancel = false) { done = !cancel; wasCanceled = cancel; active = false; }
    }
}
