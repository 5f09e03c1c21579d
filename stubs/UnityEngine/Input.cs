// Stand-in for the Unity engine (UnityEngine), which can't be had here: the legacy Input class and
// KeyCode. There is no keyboard or mouse; the host's frame loop feeds key and button states in
// through SetKey and EndFrame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadEnter = 271,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        CapsLock = 301,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Pressed = new HashSet<KeyCode>();

        /// <summary>Screen pixels, y up from the bottom: the centre, where the crosshair is.</summary>
        public static Vector3 mousePosition { get; } = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);

        public static bool GetKey(KeyCode key) => Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Pressed.Contains(key);

        // Mouse buttons are KeyCode.Mouse0 to Mouse6.
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);

        /// <summary>
        /// Host-only: presses or releases a key or mouse button. A press is also this frame's
        /// press, until EndFrame.
        /// </summary>
        public static void SetKey(KeyCode key, bool down)
        {
            if (!down) Held.Remove(key);
            else if (Held.Add(key)) Pressed.Add(key);
        }

        /// <summary>Host-only: call after each frame, so a press counts for one frame.</summary>
        public static void EndFrame() => Pressed.Clear();
    }
}
