// Stand-in for UnityEngine.GUILayout and GUILayoutOption (Unity engine, IMGUI): see README.md.
namespace UnityEngine
{
    public class GUILayout
    {
        /// <summary>
        /// Runs func once, at once, and returns screenRect unchanged, while Unity may return the
        /// window moved or resized to fit its laid-out content.
        /// </summary>
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options)
        {
            func(id);
            return screenRect;
        }

        public static void BeginVertical(params GUILayoutOption[] options)
        {
        }

        public static void EndVertical()
        {
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            return scrollPosition;
        }

        public static void EndScrollView()
        {
        }

        public static void Space(float pixels)
        {
        }

        public static void Label(string text, params GUILayoutOption[] options)
        {
            GUI.Drawn.Add(text);
        }

        // No pointer clicks reach IMGUI headless.
        public static bool Button(string text, params GUILayoutOption[] options)
        {
            GUI.Drawn.Add(text);
            return false;
        }

        public static string TextField(string text, params GUILayoutOption[] options)
        {
            return text + GUI.TakeTypedText();
        }
    }

    public sealed class GUILayoutOption
    {
    }
}
