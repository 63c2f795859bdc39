// Stand-in for the Unity engine: immediate-mode GUI types (plain data; a label drawn in OnGUI is only recorded).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft
    }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
    }

    public class GUIStyle
    {
        public TextAnchor alignment = TextAnchor.UpperLeft;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    public static class GUI
    {
        // The texts of the labels drawn in this frame's OnGUI calls, for the player's screen text.
        public static readonly List<string> Labels = new List<string>();

        public static void Label(Rect position, string text, GUIStyle style) { Labels.Add(text); }
    }
}
