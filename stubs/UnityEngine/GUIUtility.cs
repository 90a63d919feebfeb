// Engine stand-in: UnityEngine.GUIUtility (keyboard focus, per-control state objects) and the TextEditor state of a text field.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUIUtility
    {
        static readonly Dictionary<int, object> states = new Dictionary<int, object>();
        internal static string clipboard;

        /// <summary>The id of the control with keyboard focus (0 for none).</summary>
        public static int keyboardControl { get; set; }

        public static object GetStateObject(Type t, int controlID)
        {
            if (!states.TryGetValue(controlID, out object o) || o.GetType() != t) states[controlID] = o = Activator.CreateInstance(t);
            return o;
        }

        internal static void ResetState() { states.Clear(); keyboardControl = 0; clipboard = null; }
    }

    public class TextEditor
    {
        internal string text = "";
        internal bool allSelected;   // the next typed character or Backspace replaces the whole text

        public void SelectAll() => allSelected = true;
        public void Copy() { if (allSelected) GUIUtility.clipboard = text; }
    }
}
