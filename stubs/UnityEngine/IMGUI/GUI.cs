// Stand-in for UnityEngine.GUI (Unity engine, IMGUI): see README.md.
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUI
    {
        public delegate void WindowFunction(int id);

        private static GUISkin s_Skin;
        private static string s_TypedText;

        static GUI()
        {
            PlayerLoop.EngineReset += () => { s_Skin = null; s_TypedText = null; backgroundColor = Color.white; Drawn.Clear(); };
        }

        // Stand-in only: the texts the last OnGUI pass drew (labels, boxes, buttons), what the player reads on screen.
        public static readonly List<string> Drawn = new List<string>();

        public static Color backgroundColor { get; set; } = Color.white;

        public static GUISkin skin
        {
            get
            {
                if (ReferenceEquals(s_Skin, null))
                {
                    s_Skin = new GUISkin();
                }
                return s_Skin;
            }
        }

        // Stand-in only: text the host types; the next frame's OnGUI pass appends it to the text field it draws.
        public static void QueueText(string text)
        {
            s_TypedText += text;
        }

        // Takes the typed text once: the text field that is drawn gets it.
        internal static string TakeTypedText()
        {
            string text = s_TypedText;
            s_TypedText = null;
            return text;
        }

        public static void Label(Rect position, string text)
        {
            Drawn.Add(text);
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            Drawn.Add(text);
        }

        public static void Box(Rect position, string text, GUIStyle style)
        {
            Drawn.Add(text);
        }

        public static void SetNextControlName(string name)
        {
        }

        public static void FocusControl(string name)
        {
        }

        public static void FocusWindow(int windowID)
        {
        }
    }
}
