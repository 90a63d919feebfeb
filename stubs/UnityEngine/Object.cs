// Engine stand-in: UnityEngine.Object with Unity's null semantics, Destroy and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        internal int instanceId = ++nextId;
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get { return objectName; } set { objectName = value; } }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            return xn || yn ? xn && yn : ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) { return !(x == y); }
        public static implicit operator bool(Object exists) { return !IsNull(exists); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
        public override int GetHashCode() { return instanceId; }
        public override string ToString() { return IsNull(this) ? "null" : name + " (" + GetType().FullName + ")"; }

        /// <summary>Deferred to the end of the frame (Engine.Step).</summary>
        public static void Destroy(Object obj) { if (!IsNull(obj)) Engine.pendingDestroy.Add(obj); }
        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Transform) Debug.LogError("Can't destroy Transform component of '" + obj.name + "'.");
            else if (obj is Component c) c.DestroyComponent();
            else
            {
                if (obj is ScriptableObject) { Messages.Call(obj, "OnDisable"); Messages.Call(obj, "OnDestroy"); }
                obj.destroyed = true;
            }
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, position, rotation); }

        static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                // A copy constructor T(T), when the type has one (e.g. Material), else a field-by-field copy.
                var ctor = original.GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { original.GetType() }, null);
                // A type without a copy constructor gets a shallow copy here, so its lists, arrays
                // and nested class objects stay shared with the original. Unity instead copies an
                // object through serialization, which gives the clone its own serialized lists and
                // arrays.
                Object copy = ctor != null ? (Object)ctor.Invoke(new object[] { original }) : (Object)original.MemberwiseClone();
                copy.instanceId = ++nextId;
                copy.destroyed = false;
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject root = CloneTree(src, map);
            root.name = src.name + "(Clone)";
            if (position.HasValue) { root.transform.position = position.Value; root.transform.rotation = rotation.Value; }
            foreach (var pair in map)
                if (pair.Value is Component c && !(c is Transform)) FixReferences(c, map, 10);
            foreach (var pair in map)
                if (pair.Value is GameObject g && g.activeInHierarchy) foreach (var c in g.components.ToArray()) (c as MonoBehaviour)?.Wake();
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { layer = src.layer, tag = src.tag };
            go.activeSelf_ = src.activeSelf_;
            map[src] = go;
            map[src.transform] = go.transform;
            Transform t = go.transform, s = src.transform;
            t.localPosition = s.localPosition; t.localRotation = s.localRotation; t.localScale = s.localScale;
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                // MemberwiseClone keeps every field's value, including private and [NonSerialized]
                // ones. Unity's Instantiate copies only serialized fields and leaves the rest of
                // the clone at the values its constructor and field initializers give.
                var copy = (Component)c.MemberwiseClone();
                copy.instanceId = ++nextId;
                copy.gameObject_ = go;
                if (copy is MonoBehaviour mb) { mb.awoken = false; mb.started = false; Engine.behaviours.Add(mb); }
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in s)
                CloneTree(child.gameObject, map).transform.SetParentRaw(t);
            return go;
        }

        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static bool IsEngineBase(Type t) { return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour); }

        // Points references into the original tree at the clones; lists and arrays are copied, and a
        // [Serializable] project object in a serialized field (public, not [NonSerialized]) or in a list
        // or array held there is copied, as Unity serializes it, its own fields fixed the same way down
        // to Unity's serialization depth limit.
        static void FixReferences(object target, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = target.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                {
                    object v = f.GetValue(target);
                    if (v == null || f.IsInitOnly && !(v is Object)) continue;
                    // Only public fields count as serialized here, so a [SerializeField] private
                    // field holding a [Serializable] object keeps sharing that object with the
                    // original. Unity copies it.
                    object nv = Remap(v, map, f.IsPublic && (f.Attributes & FieldAttributes.NotSerialized) == 0 ? depth : 0);
                    if (!ReferenceEquals(nv, v)) f.SetValue(target, nv);
                }
        }

        static object Remap(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var c) ? c : o;
            if (v is Array a)
            {
                var copy = (Array)a.Clone();
                if (!a.GetType().GetElementType().IsValueType)
                    for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map, depth), i);
                return copy;
            }
            Type vt = v.GetType();
            if (v is IList list && vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(vt);
                foreach (var e in list) copy.Add(Remap(e, map, depth));
                return copy;
            }
            if (depth > 0 && IsProjectSerializable(vt))
            {
                object copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(v, null);
                FixReferences(copy, map, depth - 1);
                return copy;
            }
            return v;
        }

        static bool IsProjectSerializable(Type t)
        {
            return t.IsClass && t.IsSerializable && t.Assembly != typeof(Object).Assembly && !t.Assembly.GetName().Name.StartsWith("System") && t.Assembly != typeof(object).Assembly;
        }
    }

    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        /// <summary>
        /// This stub takes only one required type, unlike Unity's attribute, which also has
        /// constructors for two and three types.
        /// </summary>
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    /// <summary>Unity messages: instance methods found by name through reflection, cached per type.</summary>
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out var m)) return m;
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
                foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && mi.GetParameters().Length <= 1 && !mi.IsGenericMethodDefinition && (m == null || mi.GetParameters().Length == 0)) m = mi;
            cache[(type, name)] = m;
            return m;
        }

        /// <summary>Calls the message if the object has it; an exception is logged. Returns whether it had one.</summary>
        internal static bool Call(object target, string name, object arg = null)
        {
            var m = Find(target.GetType(), name);
            if (m == null) return false;
            try { m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return true;
        }
    }
}
