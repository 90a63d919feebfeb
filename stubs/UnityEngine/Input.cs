// Engine stand-in: UnityEngine.Input (touches and keys queued by the host, one touch phase a frame), Touch, Event, KeyCode.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended }
    public enum EventType { MouseDown, MouseUp, MouseDrag, KeyDown, Repaint, Layout, Used }
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Delete = 127,
        RightShift = 303, LeftShift = 304
    }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }       // screen pixels, origin bottom-left
        public Vector2 deltaPosition { get; set; }
    }

    public class Event
    {
        public static Event current { get; set; }
        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public Vector2 mousePosition { get; set; }  // GUI coordinates, origin top-left
        public void Use() => type = EventType.Used;
    }

    public static class Input
    {
        internal struct Key { public char character; public KeyCode key; }
        struct Queued { public TouchPhase phase; public float x, y; }

        static readonly Queue<Queued> touchQueue = new Queue<Queued>();
        static readonly Queue<Key> keyQueue = new Queue<Key>();
        static Touch[] frameTouches = new Touch[0];
        internal static readonly List<Key> frameKeys = new List<Key>();
        static bool held;
        static Vector2 last;

        // One reset hook for the input and the IMGUI state (HostBeginFrame runs every frame, so it is registered early).
        static Input() => Engine.ResetHooks.Add(() =>
        {
            touchQueue.Clear(); keyQueue.Clear(); frameKeys.Clear();
            frameTouches = new Touch[0]; held = false; last = Vector2.zero;
            GUI.ResetState();
        });

        public static int touchCount => frameTouches.Length;
        public static Touch[] touches => (Touch[])frameTouches.Clone();
        public static Touch GetTouch(int index) => frameTouches[index];
        public static bool GetKey(KeyCode key) => frameKeys.Exists(k => k.key == key);

        // ---- host side ----

        /// <summary>Queues one touch phase; each frame takes one. x, y in GUI coordinates (top-left origin).</summary>
        public static void HostTouch(TouchPhase phase, float x, float y) => touchQueue.Enqueue(new Queued { phase = phase, x = x, y = y });
        public static void HostType(string text) { foreach (char c in text ?? "") keyQueue.Enqueue(new Key { character = c }); }
        public static void HostKey(KeyCode key) => keyQueue.Enqueue(new Key { key = key });

        /// <summary>Takes this frame's touch (a held finger with nothing queued stays Stationary) and keys.</summary>
        public static void HostBeginFrame()
        {
            frameKeys.Clear();
            while (keyQueue.Count > 0) frameKeys.Add(keyQueue.Dequeue());
            if (touchQueue.Count > 0)
            {
                Queued q = touchQueue.Dequeue();
                var pos = new Vector2(q.x, Screen.height - q.y);
                Vector2 delta = held && q.phase != TouchPhase.Began ? pos - last : Vector2.zero;
                frameTouches = new[] { new Touch { phase = q.phase, position = pos, deltaPosition = delta } };
                held = q.phase != TouchPhase.Ended;
                last = pos;
            }
            else frameTouches = held ? new[] { new Touch { phase = TouchPhase.Stationary, position = last } } : new Touch[0];
        }
    }
}
