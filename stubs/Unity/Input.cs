// Stand-in for Unity's Input: keys, mouse, wheel and touches, all set by the host for each frame.
// The Input Manager's virtual buttons and stick axes are bound to a joystick only, and no joystick
// is here, so they stay released; the keyboard reaches the game through its own GetKey calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Holds only some of Unity's keys, numbered in order from 0, whereas Unity numbers most keys
    /// by ASCII (Space is 32, A is 97), so casting a key to int differs.
    /// </summary>
    public enum KeyCode
    {
        None,
        Backspace,
        Tab,
        Return,
        Escape,
        Space,
        UpArrow,
        DownArrow,
        RightArrow,
        LeftArrow,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        LeftShift,
        RightShift,
        LeftControl,
        RightControl,
        LeftAlt,
        RightAlt,
        Joystick1Button0,
        Joystick1Button1,
        Joystick1Button2,
        Joystick1Button3,
        Joystick1Button4,
        Joystick1Button5,
        Joystick1Button6,
        Joystick1Button7,
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled,
    }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
    }

    public static class Input
    {
        static readonly string[] buttons = { "Submit", "Cancel", "Menu", "Option", "L1", "R1", "Plus" };
        static readonly string[] axes = { "Horizontal", "Vertical", "Submit", "Mouse ScrollWheel" };

        internal static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> Up = new HashSet<KeyCode>();
        internal static readonly bool[] MouseHeld = new bool[3];
        internal static readonly bool[] MouseDown = new bool[3];
        internal static readonly bool[] MouseUp = new bool[3];
        internal static float Wheel;

        public static Vector3 mousePosition { get; internal set; }

        public static bool GetKey(KeyCode key) { return Held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return Down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return Up.Contains(key); }

        public static bool GetMouseButton(int button) { return MouseHeld[button]; }
        public static bool GetMouseButtonDown(int button) { return MouseDown[button]; }
        public static bool GetMouseButtonUp(int button) { return MouseUp[button]; }

        static void CheckButton(string name)
        {
            if (Array.IndexOf(buttons, name) < 0)
                throw new ArgumentException("Input Button " + name + " is not setup.");
        }

        public static bool GetButton(string name) { CheckButton(name); return false; }
        public static bool GetButtonDown(string name) { CheckButton(name); return false; }
        public static bool GetButtonUp(string name) { CheckButton(name); return false; }

        public static float GetAxis(string name)
        {
            if (Array.IndexOf(axes, name) < 0)
                throw new ArgumentException("Input Axis " + name + " is not setup.");
            return name == "Mouse ScrollWheel" ? Wheel : 0;
        }

        /// <summary>
        /// No touch ever arrives here: touchCount is 0 and touches is empty, unlike Unity on a
        /// touch device.
        /// </summary>
        public static int touchCount { get { return 0; } }

        public static Touch[] touches { get { return new Touch[0]; } }

        /// <summary>
        /// Clears what held for one frame only: presses, releases and the wheel.
        /// </summary>
        internal static void EndFrame()
        {
            Down.Clear();
            Up.Clear();
            for (int i = 0; i < 3; i++)
            {
                MouseDown[i] = false;
                MouseUp[i] = false;
            }
            Wheel = 0;
        }
    }
}
