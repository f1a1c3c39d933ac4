// Stand-in for UnityEngine.GUIStyle, GUIStyleState, GUISkin and TextAnchor (Unity engine, IMGUI): see README.md.
namespace UnityEngine
{
    /// <summary>
    /// Only alignment, font size, rich text and the normal text colour exist here, and the copy
    /// constructor copies just those four.
    /// </summary>
    public sealed class GUIStyle
    {
        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            alignment = other.alignment;
            fontSize = other.fontSize;
            richText = other.richText;
            normal.textColor = other.normal.textColor;
        }

        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
        public bool richText { get; set; }
        public GUIStyleState normal { get; } = new GUIStyleState();
    }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle label { get; } = new GUIStyle();
        public GUIStyle textArea { get; } = new GUIStyle();
    }

    public enum TextAnchor
    {
        UpperLeft = 0,
        MiddleCenter = 4
    }
}
