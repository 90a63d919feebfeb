// Engine stand-in: the frame loop the host drives (Engine.Step) and Time.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();        // creation order, prefabs too
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>(); // in-scene, creation order
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<Action> EarlyFrameHooks = new List<Action>(), LateFrameHooks = new List<Action>(), ResetHooks = new List<Action>();

        /// <summary>Live GameObjects in the scene (active or not), in creation order.</summary>
        public static IEnumerable<GameObject> AllGameObjects { get { return objects.Where(go => go.inScene).ToArray(); } }

        /// <summary>One frame, in Unity's order.</summary>
        public static void Step()
        {
            Time.Advance();
            RunHooks(EarlyFrameHooks);
            Input.HostBeginFrame();
            foreach (var mb in behaviours.ToArray())
                if (!mb.started && Runs(mb)) { mb.started = true; Messages.Call(mb, "Start"); }
            // Scripts get only Start, Update, LateUpdate and OnGUI; Unity's player loop also runs
            // FixedUpdate and the physics step.
            CallAll("Update");
            Coroutine.RunFrame();
            CallAll("LateUpdate");
            RunHooks(LateFrameHooks);
            GUI.HostRunOnGUI(CallOnGUI);
            Coroutine.RunEndOfFrame();
            ProcessDestroys();
        }

        static bool Runs(MonoBehaviour mb) { return !mb.destroyed && mb.awoken && mb.enabled_ && mb.gameObject_.activeInHierarchy; }

        static void CallAll(string message)
        {
            foreach (var mb in behaviours.ToArray()) if (mb.started && Runs(mb)) Messages.Call(mb, message);
        }

        static void CallOnGUI() { CallAll("OnGUI"); }

        static void RunHooks(List<Action> hooks)
        {
            foreach (var hook in hooks.ToArray())
                try { hook(); } catch (Exception e) { Debug.LogException(e); }
        }

        internal static void ProcessDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                var batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (var o in batch) Object.DestroyImmediate(o);
            }
        }

        /// <summary>Destroys every object and clears the engine's state (time, coroutines, resources, hooks' state).</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToArray()) if (go.transform.parent == null) Object.DestroyImmediate(go);
            ProcessDestroys();
            objects.Clear();
            behaviours.Clear();
            Coroutine.running.Clear();
            Time.ResetClock();
            Resources.ClearCache();
            PlayerPrefs.Unload();
            RunHooks(ResetHooks);
        }
    }

    public static class Time
    {
        internal const float FrameSeconds = 1f / 60f;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance()
        {
            // Every frame lasts exactly 1/60 s times timeScale; Unity measures the real time
            // between frames, so its deltaTime varies.
            deltaTime = FrameSeconds * timeScale;
            time += deltaTime;
            frameCount++;
        }

        internal static void ResetClock() { time = 0; deltaTime = 0; frameCount = 0; timeScale = 1f; }
    }
}
