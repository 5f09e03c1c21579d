// Stand-in for the Unity engine (UnityEngine), which can't be had here: the immediate-mode GUI.
// Nothing is drawn; each label's place and text are kept in GUI.Labels until the host clears it, so a
// host can read what would be on screen.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;

        /// <summary>Host-only: every label drawn since the last Clear, in order.</summary>
        public static List<(Rect Rect, string Text)> Labels { get; } = new List<(Rect, string)>();

        /// <summary>Host-only: call at the start of each OnGUI pass.</summary>
        public static void Clear() => Labels.Clear();

        public static void Label(Rect position, string text) => Labels.Add((position, text));
        public static void Label(Rect position, string text, GUIStyle style) => Labels.Add((position, text));

        /// <summary>Draws nothing: there is no screen.</summary>
        public static void DrawTexture(Rect position, Texture image) { }
    }

    public class GUIStyle
    {
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }
}
