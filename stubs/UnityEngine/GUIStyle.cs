// Engine stand-in: UnityEngine.GUIStyle, GUIStyleState, GUIContent, GUISkin and the text enums, with rough text metrics.
using System;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum TextClipping { Overflow, Clip }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class GUIContent
    {
        public string text { get; set; } = "";
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        /// <summary>
        /// Each read builds a new empty GUIContent here, whereas Unity's GUIContent.none is one
        /// shared static instance.
        /// </summary>
        public static GUIContent none => new GUIContent();
    }

    public class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = new Color(0f, 0f, 0f, 1f);
    }

    /// <summary>
    /// Only the label and button styles exist here, unlike Unity's GUISkin, which also has box,
    /// textField, toggle and other styles.
    /// </summary>
    public class GUISkin : ScriptableObject
    {
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle button { get; set; } = new GUIStyle();
    }

    public class GUIStyle
    {
        readonly GUIStyleState normalState = new GUIStyleState(), hoverState = new GUIStyleState(),
            activeState = new GUIStyleState(), focusedState = new GUIStyleState();
        RectOffset borderOffset = new RectOffset();

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            normal = other.normal; hover = other.hover; active = other.active; focused = other.focused;
            border = other.border;
            font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle;
            alignment = other.alignment; clipping = other.clipping; wordWrap = other.wordWrap; contentOffset = other.contentOffset;
        }

        // As in Unity, assigning a state or the border copies its values into this style.
        public GUIStyleState normal { get => normalState; set => Assign(normalState, value); }
        public GUIStyleState hover { get => hoverState; set => Assign(hoverState, value); }
        public GUIStyleState active { get => activeState; set => Assign(activeState, value); }
        public GUIStyleState focused { get => focusedState; set => Assign(focusedState, value); }
        public RectOffset border
        {
            get => borderOffset;
            set => borderOffset = value == null ? new RectOffset() : new RectOffset(value.left, value.right, value.top, value.bottom);
        }

        static void Assign(GUIStyleState to, GUIStyleState from)
        {
            to.background = from?.background;
            to.textColor = from == null ? new Color(0f, 0f, 0f, 1f) : from.textColor;
        }

        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public TextClipping clipping { get; set; }
        public bool wordWrap { get; set; }
        public Vector2 contentOffset { get; set; }

        // Text is measured with an average glyph of half the pixel size and lines of 1.15 times it.
        float PixelSize => fontSize > 0 ? fontSize : font != null && font.fontSize > 0 ? font.fontSize : 16;
        float CharWidth => PixelSize * 0.5f;
        public float lineHeight => (float)Math.Round(PixelSize * 1.15f);

        public float CalcHeight(GUIContent content, float width)
        {
            int lines = 0;
            foreach (string paragraph in (content?.text ?? "").Split('\n'))
            {
                if (!wordWrap || width <= 0f) { lines++; continue; }
                float used = 0f;
                lines++;
                foreach (string word in paragraph.Split(' '))
                {
                    float w = word.Length * CharWidth;
                    if (used > 0f && used + CharWidth + w > width) { lines++; used = w; }
                    else used += (used > 0f ? CharWidth : 0f) + w;
                }
            }
            return lines * lineHeight;
        }

        public void CalcMinMaxWidth(GUIContent content, out float minWidth, out float maxWidth)
        {
            int longestLine = 0, longestWord = 0;
            foreach (string paragraph in (content?.text ?? "").Split('\n'))
            {
                longestLine = Math.Max(longestLine, paragraph.Length);
                foreach (string word in paragraph.Split(' ')) longestWord = Math.Max(longestWord, word.Length);
            }
            maxWidth = longestLine * CharWidth;
            minWidth = wordWrap ? longestWord * CharWidth : maxWidth;
        }
    }
}
