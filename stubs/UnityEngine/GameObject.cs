// Engine stand-in: GameObject, Component, Behaviour, MonoBehaviour and ScriptableObject with Unity's lifecycle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf_ = true;
        /// <summary>Set by the bundle loader on the objects it builds: a prefab (this object or an ancestor marked)
        /// is not in the scene, gets no Awake/Update and is not found by Find until it is instantiated.</summary>
        internal bool isPrefab;
        /// <summary>
        /// Any int is accepted as a layer here, whereas Unity accepts only layers 0 to 31 and logs
        /// an error for other values.
        /// </summary>
        public int layer;
        /// <summary>
        /// Any string is accepted as a tag here, whereas Unity throws when a tag is set that is not
        /// defined in the project's tag list.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { gameObject_ = this });
            Engine.objects.Add(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }

        internal bool inScene
        {
            get
            {
                if (destroyed) return false;
                for (Transform t = transform; t != null; t = t.parent) if (t.gameObject_.isPrefab) return false;
                return true;
            }
        }

        public bool activeSelf { get { return activeSelf_; } }
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent) if (!t.gameObject_.activeSelf_) return false;
                return true;
            }
        }
        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

        public void SetActive(bool value)
        {
            if (activeSelf_ == value) return;
            bool parentActive = transform.parent == null || transform.parent.gameObject.activeInHierarchy;
            if (!parentActive) { activeSelf_ = value; return; }
            if (value) { activeSelf_ = true; if (inScene) ActivateTree(this); }
            else { if (inScene) DeactivateTree(this); activeSelf_ = false; }
        }

        public void SetActiveRecursively(bool state)
        {
            SetActive(state);
            foreach (Transform child in transform.children.ToArray()) child.gameObject.SetActiveRecursively(state);
        }

        /// <summary>Sends the activation messages when a reparenting changes activeInHierarchy.</summary>
        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            if (!go.inScene || !go.activeSelf_) return;
            if (nowActive) ActivateTree(go); else DeactivateTree(go);
        }

        static void ActivateTree(GameObject go)
        {
            foreach (var c in go.components.ToArray()) (c as MonoBehaviour)?.Wake();
            foreach (var child in go.transform.children.ToArray()) if (child.gameObject_.activeSelf_) ActivateTree(child.gameObject_);
        }

        static void DeactivateTree(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb) { Coroutine.StopAll(mb); if (mb.awoken && mb.enabled_) Messages.Call(mb, "OnDisable"); }
            foreach (var child in go.transform.children.ToArray()) if (child.gameObject_.activeSelf_) DeactivateTree(child.gameObject_);
        }

        internal void DestroyTree()
        {
            if (destroyed) return;
            bool live = inScene && activeInHierarchy;
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb)
                {
                    Coroutine.StopAll(mb);
                    if (live && mb.awoken && mb.enabled_) Messages.Call(mb, "OnDisable");
                    if (mb.awoken) Messages.Call(mb, "OnDestroy");
                    Engine.behaviours.Remove(mb);
                }
            foreach (var child in transform.children.ToArray()) child.gameObject_.DestroyTree();
            foreach (var c in components) c.destroyed = true;
            transform.SetParentRaw(null);
            destroyed = true;
            Engine.objects.Remove(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (r.m_Type0 != null && GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.gameObject_ = this;
            components.Add(c);
            if (c is MonoBehaviour mb && inScene)
            {
                Engine.behaviours.Add(mb);
                if (activeInHierarchy) mb.Wake();
            }
            return c;
        }

        public T GetComponent<T>() { foreach (var c in components) if (c is T t) return t; return default(T); }
        public Component GetComponent(Type type) { foreach (var c in components) if (type.IsInstanceOfType(c)) return c; return null; }
        public Component GetComponent(string type) { foreach (var c in components) if (c.GetType().Name == type) return c; return null; }
        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
        public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            if (includeInactive || activeInHierarchy) Collect(transform, includeInactive, found);
            return found.ToArray();
        }
        static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            found.AddRange(t.gameObject_.components.OfType<T>());
            foreach (var child in t.children) if (includeInactive || child.gameObject_.activeSelf_) Collect(child, includeInactive, found);
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        /// <summary>
        /// The message goes to the object's components whether or not the object is active, whereas
        /// Unity does not send messages to inactive objects.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (var c in components.ToArray()) if (!c.destroyed && Messages.Call(c, methodName, value)) received = true;
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        /// <summary>Active objects in the scene by name, or by a path "a/b" (a leading '/' means a root).</summary>
        public static GameObject Find(string name)
        {
            string[] parts = name.Split('/');
            bool rooted = name.StartsWith("/");
            foreach (var go in Engine.objects)
            {
                if (go.name != parts[parts.Length - 1] || !go.inScene || !go.activeInHierarchy) continue;
                Transform t = go.transform;
                int i = parts.Length - 2;
                for (; i >= 0 && parts[i] != ""; i--)
                {
                    t = t.parent;
                    if (t == null || t.name != parts[i]) break;
                }
                if (i >= 0 && parts[i] != "") continue;
                if (rooted && t.parent != null) continue;
                return go;
            }
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject gameObject_;
        public GameObject gameObject { get { return gameObject_; } }
        public Transform transform { get { return gameObject_.transform; } }
        public override string name
        {
            get { return gameObject_ != null ? gameObject_.name : base.name; }
            set { if (gameObject_ != null) gameObject_.name = value; else base.name = value; }
        }
        public string tag { get { return gameObject_.tag; } set { gameObject_.tag = value; } }

        public T GetComponent<T>() { return gameObject_.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObject_.GetComponent(type); }
        public Component GetComponent(string type) { return gameObject_.GetComponent(type); }
        public T[] GetComponents<T>() { return gameObject_.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return gameObject_.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return gameObject_.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject_.GetComponentsInChildren<T>(includeInactive); }
        public void SendMessage(string methodName, SendMessageOptions options) { gameObject_.SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { gameObject_.SendMessage(methodName, value, options); }

        internal void DestroyComponent()
        {
            if (this is MonoBehaviour mb)
            {
                Coroutine.StopAll(mb);
                if (mb.awoken && mb.enabled_ && gameObject_.activeInHierarchy) Messages.Call(mb, "OnDisable");
                if (mb.awoken) Messages.Call(mb, "OnDestroy");
                Engine.behaviours.Remove(mb);
            }
            gameObject_.components.Remove(this);
            destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        internal bool enabled_ = true;
        public bool enabled
        {
            get { return enabled_; }
            set
            {
                if (enabled_ == value) return;
                enabled_ = value;
                if (this is MonoBehaviour mb && mb.awoken && gameObject_.activeInHierarchy && gameObject_.inScene)
                    Messages.Call(mb, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        /// <summary>Awake the first time the object is active in the scene, then OnEnable when enabled.</summary>
        internal void Wake()
        {
            if (destroyed || !gameObject_.inScene) return;
            if (!awoken) { awoken = true; Messages.Call(this, "Awake"); }
            if (enabled_ && !destroyed && gameObject_.activeInHierarchy) Messages.Call(this, "OnEnable");
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject_.activeInHierarchy || destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutine.Start(this, routine);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Messages.Call(so, "Awake");
            Messages.Call(so, "OnEnable");
            return so;
        }
    }
}
