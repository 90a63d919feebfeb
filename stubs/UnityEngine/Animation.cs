// Engine stand-in: legacy Animation with clips of linear local-pose keys; a late frame hook advances and samples playing states.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
        // Per child path ("" is the animated object itself), keys per channel; rotations are Euler degrees.
        internal sealed class Curve
        {
            public readonly List<(float time, Vector3 value)> position = new List<(float, Vector3)>(), rotation = new List<(float, Vector3)>(), scale = new List<(float, Vector3)>();
        }
        internal readonly Dictionary<string, Curve> curves = new Dictionary<string, Curve>();

        public float length { get; set; }

        internal Curve CurveFor(string path)
        {
            if (!curves.TryGetValue(path, out var curve)) curves[path] = curve = new Curve();
            return curve;
        }

        /// <summary>Adds the pose of each animated transform under root as the key at time 0 where a channel has none.</summary>
        internal void AddRestPose(Transform root)
        {
            foreach (var pair in curves)
            {
                Transform t = Target(root, pair.Key);
                if (t == null) continue;
                AddRest(pair.Value.position, t.localPosition);
                AddRest(pair.Value.rotation, t.localEulerAngles);
                AddRest(pair.Value.scale, t.localScale);
            }
        }

        static void AddRest(List<(float time, Vector3 value)> keys, Vector3 rest)
        {
            if (keys.Count > 0 && !keys.Any(k => k.time == 0f)) keys.Add((0f, rest));
            keys.Sort((a, b) => a.time.CompareTo(b.time));
        }

        static Transform Target(Transform root, string path) { return string.IsNullOrEmpty(path) ? root : root.Find(path); }

        /// <summary>Poses the transforms under root at the given time.</summary>
        internal void Sample(Transform root, float time)
        {
            foreach (var pair in curves)
            {
                Transform t = Target(root, pair.Key);
                if (t == null) continue;
                if (pair.Value.position.Count > 0) t.localPosition = Evaluate(pair.Value.position, time);
                if (pair.Value.rotation.Count > 0) t.localRotation = Quaternion.Euler(Evaluate(pair.Value.rotation, time));
                if (pair.Value.scale.Count > 0) t.localScale = Evaluate(pair.Value.scale, time);
            }
        }

        static Vector3 Evaluate(List<(float time, Vector3 value)> keys, float time)
        {
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Count; i++)
                if (time <= keys[i].time)
                    return Vector3.Lerp(keys[i - 1].value, keys[i].value, (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time));
            return keys[keys.Count - 1].value;
        }
    }

    public sealed class AnimationState
    {
        internal Animation owner;
        public string name { get; set; }
        public AnimationClip clip { get; internal set; }
        public bool enabled { get; set; }
        public float weight { get; set; } = 1f;
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public float length { get { return clip != null ? clip.length : 0f; } }
        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }

        internal AnimationState CopyFor(Animation animation)
        {
            return new AnimationState { owner = animation, name = name, clip = clip, enabled = enabled, weight = weight, time = time, speed = speed };
        }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        static Animation() { Engine.LateFrameHooks.Add(AdvanceAll); }

        List<AnimationState> states_;

        // A clone made by Instantiate shares the original's list at first; it gets its own states on first use.
        List<AnimationState> states
        {
            get
            {
                if (states_ == null) states_ = new List<AnimationState>();
                else if (states_.Any(s => s.owner != this)) states_ = states_.Select(s => s.CopyFor(this)).ToList();
                return states_;
            }
        }

        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;

        public AnimationState this[string name] { get { return states.FirstOrDefault(s => s.name == name); } }

        public IEnumerator GetEnumerator() { return states.ToArray().GetEnumerator(); }

        public void AddClip(AnimationClip clip, string newName)
        {
            var state = this[newName];
            if (state == null) states.Add(state = new AnimationState { owner = this, name = newName });
            state.clip = clip;
        }

        public bool Play() { return clip != null && Play(clip.name); }

        /// <summary>Stops the other states; a state already playing goes on from its time.</summary>
        public bool Play(string animation)
        {
            var state = this[animation];
            if (state == null) return false;
            foreach (var other in states) if (other != state) { other.enabled = false; other.time = 0f; }
            if (!state.enabled) state.time = 0f;
            state.enabled = true;
            state.weight = 1f;
            return true;
        }

        /// <summary>The fade is immediate; other states are left alone.</summary>
        public void Blend(string animation, float targetWeight, float fadeLength)
        {
            var state = this[animation];
            if (state == null) { Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!"); return; }
            if (!state.enabled) state.time = 0f;
            state.enabled = true;
            state.weight = targetWeight;
        }

        public void Stop() { foreach (var state in states) { state.enabled = false; state.time = 0f; } }

        public bool IsPlaying(string name) { var state = this[name]; return state != null && state.enabled; }
        public bool isPlaying { get { return states.Any(s => s.enabled); } }

        /// <summary>Poses the transforms at every enabled state's time.</summary>
        public void Sample()
        {
            // Weights are not mixed here. Each enabled state with a weight above zero poses the
            // transforms in turn, so the last one in the list wins. Unity blends the enabled
            // states by their weights instead.
            foreach (var state in states.ToArray())
                if (state.enabled && state.weight > 0f && state.clip != null) state.clip.Sample(transform, state.time);
        }

        // Late frame hook: playing states advance by Time.deltaTime and stop at their length.
        static void AdvanceAll()
        {
            foreach (var go in Engine.AllGameObjects)
            {
                if (!go.activeInHierarchy) continue;
                foreach (var anim in go.GetComponents<Animation>())
                {
                    if (!anim.enabled) continue;
                    foreach (var state in anim.states.ToArray())
                    {
                        if (!state.enabled || state.clip == null) continue;
                        state.time += Time.deltaTime * state.speed;
                        bool ended = state.time >= state.length;
                        // As in Sample, any positive weight counts in full, and states are applied
                        // one after another rather than blended by weight as Unity does.
                        if (state.weight > 0f) state.clip.Sample(anim.transform, ended ? state.length : state.time);
                        if (ended) { state.enabled = false; state.time = 0f; }
                    }
                }
            }
        }
    }
}
