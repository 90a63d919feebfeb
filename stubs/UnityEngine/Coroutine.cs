// Engine stand-in: coroutines and what they yield (Coroutine, WaitForSeconds, WaitForEndOfFrame, AsyncOperation).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Every AsyncOperation here starts done, and its progress is only ever 0 or 1; Unity's
        /// AsyncOperation reports fractional progress while it runs.
        /// </summary>
        public bool isDone { get; internal set; } = true;
        public float progress { get { return isDone ? 1f : 0f; } }
    }

    /// <summary>A running coroutine. Resumed by Engine.Step; stops when its MonoBehaviour's object is destroyed or deactivated.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        enum Wait { Frame, Seconds, EndOfFrame, Child, Done, Polled }

        internal static readonly List<Coroutine> running = new List<Coroutine>();
        static readonly Dictionary<Type, PropertyInfo> isDoneProps = new Dictionary<Type, PropertyInfo>();

        readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        internal bool done;
        Wait wait;
        float resumeAt;
        object polled;
        Coroutine waiter;   // the parent waiting for this one to end
        int resumedFrame = -1, resumedPass = -1;
        static int pass;

        Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            running.Add(c);
            c.Resume();
            return c;
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var c in running.ToArray()) if (c.owner == (object)owner) c.Finish();
        }

        void Finish()
        {
            if (done) return;
            done = true;
            running.Remove(this);
            Coroutine w = waiter;
            waiter = null;
            if (w != null && !w.done) w.Resume();
        }

        void Resume()
        {
            if (done) return;
            resumedFrame = Time.frameCount;
            resumedPass = pass;
            object current;
            try
            {
                if (!routine.MoveNext()) { Finish(); return; }
                current = routine.Current;
            }
            catch (Exception e) { Debug.LogException(e); Finish(); return; }
            // Any yielded object with a public bool isDone property is polled each frame until
            // that property turns true; Unity treats an object that is not one of its yield
            // instructions as a one-frame wait.
            wait = Wait.Frame;
            if (current is WaitForSeconds ws) { wait = Wait.Seconds; resumeAt = Time.time + ws.seconds; }
            else if (current is WaitForEndOfFrame) wait = Wait.EndOfFrame;
            else if (current is Coroutine child) { if (!child.done) { wait = Wait.Child; child.waiter = this; } }
            else if (current is IEnumerator nested)
            {
                var c = Start(owner, nested);
                if (!c.done) { wait = Wait.Child; c.waiter = this; }
            }
            else if (current != null && IsDoneProperty(current.GetType()) != null) { wait = Wait.Polled; polled = current; }
        }

        static PropertyInfo IsDoneProperty(Type t)
        {
            if (!isDoneProps.TryGetValue(t, out var p))
            {
                p = t.GetProperty("isDone", BindingFlags.Instance | BindingFlags.Public);
                if (p != null && p.PropertyType != typeof(bool)) p = null;
                isDoneProps[t] = p;
            }
            return p;
        }

        bool OwnerAlive { get { return owner != null && owner.gameObject.activeInHierarchy; } }

        /// <summary>The frame's coroutine pass: every coroutine whose wait is over, in start order.</summary>
        internal static void RunFrame()
        {
            pass++;
            foreach (var c in running.ToArray())
            {
                if (c.done || c.resumedFrame == Time.frameCount) continue;
                if (!c.OwnerAlive) { c.Finish(); continue; }
                bool ready = c.wait == Wait.Frame || c.wait == Wait.Seconds && Time.time >= c.resumeAt
                    || c.wait == Wait.Polled && (bool)IsDoneProperty(c.polled.GetType()).GetValue(c.polled);
                if (ready) c.Resume();
            }
        }

        internal static void RunEndOfFrame()
        {
            pass++;
            foreach (var c in running.ToArray())
            {
                if (c.done || c.wait != Wait.EndOfFrame || c.resumedPass == pass) continue;
                if (!c.OwnerAlive) { c.Finish(); continue; }
                c.Resume();
            }
        }
    }
}
