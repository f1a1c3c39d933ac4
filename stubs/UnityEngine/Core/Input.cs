// Stand-in for UnityEngine.Input, Touch and TouchPhase (Unity engine): see README.md.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    // Holds the state the host sets (stand-in-only setters); GetKeyDown/GetKeyUp are true in the frame of the change only.
    public sealed class Input
    {
        private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        private static string[] s_JoystickNames = new string[0];
        private static Touch[] s_Touches = new Touch[0];

        public static bool anyKeyDown { get { return s_Down.Count > 0; } }
        public static Vector3 mousePosition { get; private set; }
        public static bool multiTouchEnabled { get; set; } = true;
        /// <summary>
        /// Nothing here fills s_Touches, so touchCount stays 0 and GetTouch always throws; Unity
        /// reports the touches on the screen.
        /// </summary>
        public static int touchCount { get { return s_Touches.Length; } }

        public static bool GetKey(KeyCode key)
        {
            return s_Held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_Down.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return s_Up.Contains(key);
        }

        // An axis nobody set reads 0.
        public static float GetAxis(string axisName)
        {
            float value;
            // Unity instead throws an ArgumentException for an axis that is not set up in its
            // Input Manager.
            s_Axes.TryGetValue(axisName, out value);
            return value;
        }

        public static string[] GetJoystickNames()
        {
            return (string[])s_JoystickNames.Clone();
        }

        public static Touch GetTouch(int index)
        {
            return s_Touches[index];
        }

        // Stand-in only.
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && s_Held.Add(key))
            {
                s_Down.Add(key);
            }
            else if (!pressed && s_Held.Remove(key))
            {
                s_Up.Add(key);
            }
        }

        // Stand-in only.
        public static void SetAxis(string axisName, float value)
        {
            s_Axes[axisName] = value;
        }

        // Stand-in only.
        public static void SetJoystickNames(params string[] names)
        {
            s_JoystickNames = (string[])names.Clone();
        }

        internal static void EndFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
        }

        internal static void Clear()
        {
            s_Held.Clear();
            EndFrame();
            s_Axes.Clear();
            s_JoystickNames = new string[0];
            s_Touches = new Touch[0];
            mousePosition = Vector3.zero;
            multiTouchEnabled = true;
        }
    }
}
