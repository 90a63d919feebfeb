// Engine stand-in: Debug, one line per message on standard output.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public static class Debug
    {
        static readonly object gate = new object();

        static void Write(string prefix, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            // Line breaks become a literal \n here; Unity's log keeps them.
            text = text.Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");
            lock (gate) Console.WriteLine(prefix + text);
        }

        public static void Log(object message) { Write("", message); }
        public static void LogWarning(object message) { Write("[Warning] ", message); }
        /// <summary>
        /// The context is ignored; Unity uses it to select the object in the Editor.
        /// </summary>
        public static void LogWarning(object message, Object context) { Write("[Warning] ", message); }
        public static void LogError(object message) { Write("[Error] ", message); }

        /// <summary>The exception's type and message, and its first stack frame.</summary>
        public static void LogException(Exception exception)
        {
            var frame = new StackTrace(exception, true).GetFrame(0);
            string at = "";
            if (frame != null && frame.GetMethod() != null)
            {
                var m = frame.GetMethod();
                at = " (at " + m.DeclaringType?.FullName + "." + m.Name
                    + (frame.GetFileName() != null ? " in " + System.IO.Path.GetFileName(frame.GetFileName()) + ":" + frame.GetFileLineNumber() : "") + ")";
            }
            Write("[Error] ", exception.GetType().Name + ": " + exception.Message + at);
        }
    }
}
