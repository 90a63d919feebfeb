// Engine stand-in: UnityEngine.GUI, immediate-mode controls that hit-test the frame's events and record what Repaint draws.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public static class GUI
    {
        /// <summary>One control drawn on a Repaint: its kind, visible rect in screen (GUI, top-left) coordinates, text and image name.</summary>
        public class DrawnControl { public string Kind; public Rect Rect; public string Text; public string Image; }

        /// <summary>What the last finished frame drew, in drawing order.</summary>
        public static List<DrawnControl> Drawn { get; private set; } = new List<DrawnControl>();

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        static GUISkin currentSkin, defaultSkin;
        public static GUISkin skin
        {
            get
            {
                if (currentSkin != null) return currentSkin;
                if (defaultSkin == null) defaultSkin = ScriptableObject.CreateInstance<GUISkin>();
                return defaultSkin;
            }
            set { currentSkin = value; }
        }

        // A group or scroll view: its visible area and the origin of its contents, both before GUI.matrix.
        struct Clip { public Rect rect; public float ox, oy; }
        static readonly List<Clip> clips = new List<Clip>();
        static readonly Clip unclipped = new Clip { rect = new Rect(-1e9f, -1e9f, 2e9f, 2e9f) };
        static Clip Top => clips.Count > 0 ? clips[clips.Count - 1] : unclipped;

        static int nextId, hotControl;
        static string nextName, focusedName = "";
        static List<DrawnControl> frame = new List<DrawnControl>();
        static Vector2 mouse;

        // ---- host side ----

        /// <summary>Runs this frame's IMGUI events: Layout, the touch as a mouse event, the queued keys, then Repaint.</summary>
        public static void HostRunOnGUI(Action callOnGUI)
        {
            // Only touches become mouse events, so there is no hover, right-click or scroll-wheel
            // input. One Layout event runs before all the others, whereas Unity sends a Layout
            // event ahead of every other event.
            var events = new List<Event> { new Event { type = EventType.Layout } };
            foreach (Touch t in Input.touches)
            {
                mouse = new Vector2(t.position.x, Screen.height - t.position.y);
                if (t.phase == TouchPhase.Began) events.Add(new Event { type = EventType.MouseDown });
                else if (t.phase == TouchPhase.Moved) events.Add(new Event { type = EventType.MouseDrag });
                else if (t.phase == TouchPhase.Ended) events.Add(new Event { type = EventType.MouseUp });
            }
            foreach (var k in Input.frameKeys) events.Add(new Event { type = EventType.KeyDown, character = k.character, keyCode = k.key });
            events.Add(new Event { type = EventType.Repaint });

            frame = new List<DrawnControl>();
            try
            {
                foreach (Event e in events)
                {
                    EventType type = e.type;
                    e.mousePosition = mouse;
                    Event.current = e;
                    matrix = Matrix4x4.identity;
                    currentSkin = null;
                    clips.Clear();
                    nextId = 0;
                    nextName = null;
                    callOnGUI();
                    // A press that no control took drops the keyboard focus; a release ends any press.
                    if (e.type == EventType.MouseDown) { focusedName = ""; GUIUtility.keyboardControl = 0; }
                    if (type == EventType.MouseUp) hotControl = 0;
                }
            }
            finally { Event.current = null; }
            Drawn = frame;
        }

        internal static void ResetState()
        {
            Drawn = new List<DrawnControl>();
            frame = new List<DrawnControl>();
            matrix = Matrix4x4.identity;
            currentSkin = null;
            clips.Clear();
            nextId = hotControl = 0;
            nextName = null;
            focusedName = "";
            mouse = Vector2.zero;
            GUIUtility.ResetState();
        }

        // ---- helpers ----

        static EventType Type => Event.current == null ? EventType.Used : Event.current.type;

        static int NewId(out string name)
        {
            name = nextName;
            nextName = null;
            int id = ++nextId;
            if (!string.IsNullOrEmpty(name) && name == focusedName) GUIUtility.keyboardControl = id;
            return id;
        }

        static bool HasFocus(int id, string name) =>
            string.IsNullOrEmpty(name) ? focusedName == "" && GUIUtility.keyboardControl == id : name == focusedName;

        static Rect Root(Rect r) { Clip t = Top; return new Rect(r.x + t.ox, r.y + t.oy, r.width, r.height); }

        static Rect Intersect(Rect a, Rect b)
        {
            float x0 = Math.Max(a.x, b.x), y0 = Math.Max(a.y, b.y);
            float x1 = Math.Min(a.xMax, b.xMax), y1 = Math.Min(a.yMax, b.yMax);
            return new Rect(x0, y0, Math.Max(0f, x1 - x0), Math.Max(0f, y1 - y0));
        }

        // The event's point in the space before GUI.matrix.
        static Vector2 MouseRoot => matrix.inverse.MultiplyPoint3x4(Event.current.mousePosition);

        static bool Hit(Rect position)
        {
            Rect v = Intersect(Root(position), Top.rect);
            return v.width > 0f && v.height > 0f && v.Contains(MouseRoot);
        }

        static void Record(string kind, Rect position, string text, Texture image)
        {
            if (Type != EventType.Repaint) return;
            Rect v = Intersect(Root(position), Top.rect);
            if (v.width <= 0f || v.height <= 0f) return;
            Vector3 a = matrix.MultiplyPoint3x4(new Vector3(v.x, v.y, 0f)), b = matrix.MultiplyPoint3x4(new Vector3(v.xMax, v.yMax, 0f));
            frame.Add(new DrawnControl
            {
                Kind = kind,
                Rect = new Rect(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Abs(b.x - a.x), Math.Abs(b.y - a.y)),
                Text = text ?? "",
                Image = image == null ? null : image.name
            });
        }

        static Texture Background(GUIStyle style) => style?.normal.background;

        // ---- controls ----

        public static void Label(Rect position, Texture image) => Record("Label", position, "", image);
        /// <summary>
        /// The content's image and tooltip are ignored: only its text and the style's normal
        /// background are recorded, whereas Unity would draw the content's image.
        /// </summary>
        public static void Label(Rect position, GUIContent content, GUIStyle style) => Record("Label", position, content?.text, Background(style));
        public static void Label(Rect position, string text, GUIStyle style) => Record("Label", position, text, Background(style));
        public static void DrawTexture(Rect position, Texture image) => Record("Texture", position, "", image);
        /// <summary>
        /// texCoords is ignored, so this records exactly what DrawTexture would; Unity draws only
        /// that part of the texture.
        /// </summary>
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) => Record("Texture", position, "", image);

        public static bool Button(Rect position, GUIContent content) => Button(position, content, skin.button);

        /// <summary>True on the release inside the rect of a press that began inside it.</summary>
        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            int id = NewId(out _);
            switch (Type)
            {
                case EventType.MouseDown:
                    if (Hit(position)) { hotControl = id; Event.current.Use(); }
                    break;
                case EventType.MouseUp:
                    if (hotControl == id) { hotControl = 0; Event.current.Use(); return Hit(position); }
                    break;
                case EventType.Repaint:
                    // As with Label, the content's image is dropped; Unity would draw it on the
                    // button.
                    Record("Button", position, content?.text, Background(style));
                    break;
            }
            return false;
        }

        public static string TextField(Rect position, string text, int maxLength, GUIStyle style) => EditText("TextField", position, text, maxLength, style, false);
        public static string TextArea(Rect position, string text, int maxLength, GUIStyle style) => EditText("TextArea", position, text, maxLength, style, true);

        // A press inside takes the focus; the focused field takes typed characters and Backspace (the cursor stays at the end).
        static string EditText(string kind, Rect position, string text, int maxLength, GUIStyle style, bool multiLine)
        {
            text = text ?? "";
            int id = NewId(out string name);
            var editor = (TextEditor)GUIUtility.GetStateObject(typeof(TextEditor), id);
            Event e = Event.current;
            switch (Type)
            {
                case EventType.MouseDown:
                    if (Hit(position)) { focusedName = name ?? ""; GUIUtility.keyboardControl = id; e.Use(); }
                    break;
                case EventType.KeyDown:
                    if (!HasFocus(id, name)) break;
                    // Only appending and Backspace are handled here: arrow keys, Delete, Home, End
                    // and clipboard shortcuts do nothing, unlike in Unity's text fields.
                    string kept = editor.allSelected ? "" : text;
                    if (e.keyCode == KeyCode.Backspace) text = kept.Length > 0 && !editor.allSelected ? kept.Substring(0, kept.Length - 1) : "";
                    else if (e.character != '\0' && (!char.IsControl(e.character) || (multiLine && e.character == '\n'))) text = kept + e.character;
                    else break;
                    editor.allSelected = false;
                    if (maxLength >= 0 && text.Length > maxLength) text = text.Substring(0, maxLength);
                    e.Use();
                    break;
                case EventType.Repaint:
                    Record(kind, position, text, Background(style));
                    break;
            }
            editor.text = text;
            return text;
        }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) => Slide("Slider", position, value, 0f, leftValue, rightValue, true);
        public static float VerticalSlider(Rect position, float value, float topValue, float bottomValue) => Slide("Slider", position, value, 0f, topValue, bottomValue, false);
        public static float HorizontalScrollbar(Rect position, float value, float size, float leftValue, float rightValue) => Slide("Scrollbar", position, value, size, leftValue, rightValue, true);
        public static float VerticalScrollbar(Rect position, float value, float size, float topValue, float bottomValue) => Slide("Scrollbar", position, value, size, topValue, bottomValue, false);

        // A press inside, and the drags after it, set the value from the point (a scrollbar's thumb of `size` centred on it).
        static float Slide(string kind, Rect position, float value, float size, float start, float end, bool horizontal)
        {
            int id = NewId(out _);
            switch (Type)
            {
                case EventType.MouseDown:
                    if (!Hit(position)) break;
                    hotControl = id;
                    goto case EventType.MouseDrag;
                case EventType.MouseDrag:
                    if (hotControl != id) break;
                    Rect r = Root(position);
                    Vector2 m = MouseRoot;
                    float length = horizontal ? r.width : r.height, at = horizontal ? m.x - r.x : m.y - r.y;
                    float range = Math.Abs(end - start), thumb = range > 0f ? Math.Min(length, length * Math.Abs(size) / range) : 0f;
                    float t = length > thumb ? Math.Clamp((at - thumb / 2f) / (length - thumb), 0f, 1f) : 0f;
                    float stop = end > start ? end - Math.Abs(size) : end + Math.Abs(size);
                    value = start + (stop - start) * t;
                    Event.current.Use();
                    break;
                case EventType.MouseUp:
                    if (hotControl == id) { hotControl = 0; Event.current.Use(); }
                    break;
                case EventType.Repaint:
                    Record(kind, position, value.ToString("0.###", CultureInfo.InvariantCulture), null);
                    break;
            }
            return value;
        }

        // ---- groups and scroll views ----

        static void Push(Rect root, float ox, float oy) => clips.Add(new Clip { rect = Intersect(root, Top.rect), ox = ox, oy = oy });
        static void Pop() { if (clips.Count > 0) clips.RemoveAt(clips.Count - 1); }

        public static void BeginGroup(Rect position)
        {
            NewId(out _);
            Rect root = Root(position);
            Push(root, root.x, root.y);
        }
        public static void EndGroup() => Pop();

        /// <summary>Clips to position and shows viewRect scrolled by scrollPosition, which is clamped to the content.</summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            // No scrollbars are drawn or recorded, and the view cannot be scrolled by wheel or
            // drag; Unity adds scrollbars when viewRect is larger than position.
            NewId(out _);
            scrollPosition.x = Math.Clamp(scrollPosition.x, 0f, Math.Max(viewRect.width - position.width, 0f));
            scrollPosition.y = Math.Clamp(scrollPosition.y, 0f, Math.Max(viewRect.height - position.height, 0f));
            Rect root = Root(position);
            Push(root, root.x - scrollPosition.x - viewRect.x, root.y - scrollPosition.y - viewRect.y);
            return scrollPosition;
        }
        public static void EndScrollView() => Pop();

        // ---- focus ----

        public static void SetNextControlName(string name) => nextName = name;
        public static void FocusControl(string name) { focusedName = name ?? ""; GUIUtility.keyboardControl = 0; }
        public static string GetNameOfFocusedControl() => focusedName;
    }
}
