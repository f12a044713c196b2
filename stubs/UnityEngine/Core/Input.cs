// Stand-in for UnityEngine.Input (Unity is not here): the state is set by the start program or a test (SetMouse, SetKey, SetScroll, SetTouches) and read during the next frame.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// This stub has only these few keys, with the same numbers Unity gives them; Unity's KeyCode
    /// has many more members.
    /// </summary>
    public enum KeyCode { None = 0, Space = 32, A = 97, B = 98, C = 99, E = 101, G = 103, I = 105, Q = 113, R = 114, T = 116, W = 119 }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static Vector3 s_MousePosition, s_NextMousePosition;
        static bool s_Pressed, s_NextPressed;
        static HashSet<KeyCode> s_Keys = new HashSet<KeyCode>(), s_NextKeys = new HashSet<KeyCode>();
        static float s_Scroll, s_NextScroll;
        static Touch[] s_Touches = new Touch[0];

        public static void SetMouse(Vector3 screenPosition, bool pressed) { s_NextMousePosition = screenPosition; s_NextPressed = pressed; }
        public static void SetKey(KeyCode key) { s_NextKeys.Add(key); }
        public static void SetScroll(float delta) { s_NextScroll += delta; }
        public static void SetTouches(params Touch[] touches) { s_Touches = touches ?? new Touch[0]; }

        internal static void BeginFrame()
        {
            s_Pressed = s_NextPressed;
            s_MousePosition = s_NextMousePosition;
            s_Keys = s_NextKeys;
            s_NextKeys = new HashSet<KeyCode>();
            s_Scroll = s_NextScroll;
            s_NextScroll = 0f;
        }

        internal static void Clear()
        {
            s_MousePosition = s_NextMousePosition = Vector3.zero;
            s_Pressed = s_NextPressed = false;
            s_Keys = new HashSet<KeyCode>();
            s_NextKeys = new HashSet<KeyCode>();
            s_Scroll = s_NextScroll = 0f;
            s_Touches = new Touch[0];
        }

        public static bool GetKeyDown(KeyCode key) { return s_Keys.Contains(key); }
        public static Vector3 mousePosition { get { return s_MousePosition; } }
        /// <summary>
        /// Only button 0 can read as held in this stub, unlike Unity, where buttons 1 and 2 report
        /// the right and middle mouse buttons.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && s_Pressed; }
        public static Vector2 mouseScrollDelta { get { return new Vector2(0f, s_Scroll); } }
        public static int touchCount { get { return s_Touches.Length; } }
        public static Touch GetTouch(int index) { return s_Touches[index]; }
    }
}
