// Stand-in for Unity's immediate-mode GUI (GUI, GUIStyle, GUIContent, GUISkin): nothing is drawn;
// every text drawn in the current frame is recorded in GUI.DrawnText, so what a player sees can be read.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold }
    public enum TextAnchor { UpperLeft, MiddleLeft = 3 }

    public class GUIContent
    {
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { normal = new GUIStyleState { textColor = other.normal.textColor }; fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment; wordWrap = other.wordWrap; }

        /// Height of the text wrapped to width, at about one line per fontSize * 1.2 pixels.
        public float CalcHeight(GUIContent content, float width)
        {
            float size = fontSize > 0 ? fontSize : 13;
            int lines = 0;
            foreach (string line in (content?.text ?? "").Split('\n'))
                lines += !wordWrap || width <= 0 ? 1 : Mathf.Max(1, Mathf.CeilToInt(line.Length * size / width));
            return lines * size * 1.2f;
        }
    }

    public class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle();
    }

    public static class GUI
    {
        internal static readonly List<string> drawn = new List<string>();
        static GUISkin defaultSkin;

        /// The texts drawn by OnGUI in the last frame, in drawing order.
        public static IReadOnlyList<string> DrawnText => drawn;
        public static GUISkin skin => defaultSkin ??= new GUISkin();
        public static Color color { get; set; } = Color.white;

        public static void Label(Rect position, string text, GUIStyle style) => drawn.Add(text);
        public static void Label(Rect position, GUIContent content, GUIStyle style) => drawn.Add(content?.text);
        public static void DrawTexture(Rect position, Texture image) { }
    }
}
