// Engine stand-in: reads the stand-in asset bundle format (XML, below) into prefab GameObjects, blank textures and fonts.
//
// A .unity3d file is XML:
// <AssetBundle>
//   <GameObject name="Part_X" active="true" layer="0" tag="">                 one asset; every attribute but name is optional
//     <Transform position="0,0,0" rotation="0,0,0" scale="1,1,1"/>          local pose; rotation as Euler degrees
//     <Component type="MeshRenderer" bounds="cx,cy,cz,sx,sy,sz">            local-space mesh bounds (center, size)
//       <Material name="Body" shader="SWAP_Diffuse" color="1,1,1,1"/>       one per material slot
//     </Component>
//     <Component type="MeshFilter" bounds="cx,cy,cz,sx,sy,sz"/>             a mesh that is only its bounds (default: the renderer's)
//     <Component type="MeshCollider"/>                                      bounds from the MeshFilter/Renderer on the same object
//     <Component type="BoxCollider" bounds="cx,cy,cz,sx,sy,sz"/>
//     <Component type="Light" color="1,1,1,1" intensity="1" enabled="true"/>  other attributes set the component's
//     <Component type="Camera" fieldOfView="60"/>                              public properties or fields of that name
//     <Component type="Animation" clip="Explode">                           clip: the default clip (else the first)
//       <Clip name="Explode" length="1">
//         <Key path="child/path" time="1" position="x,y,z" rotation="x,y,z" scale="x,y,z"/>
//       </Clip>                       path "" is the animated object; time 0 is the pose as loaded; linear in between
//     </Component>
//     <Component type="ExplodeButton">                                      any component: engine type or the game's own,
//       <Field name="category" value="Upper"/>                                found by name in the loaded assemblies;
//       <Field name="target" ref="path/from/this/asset/root"/>                fields public or private: string, number, bool,
//       <Field name="names"><Item value="a"/><Item value="b"/></Field>        enum, Vector3 "x,y,z", Color "r,g,b,a";
//       <Field name="props"><Field name="hiddenIn22" value="true"/></Field>   ref: a GameObject/Component of the field's type
//     </Component>                                                             ("" is the root); Item: arrays and List<T>;
//     <GameObject name="child">...</GameObject>                               nested Fields: a [Serializable] class value
//   </GameObject>
//   <Texture2D name="logo" width="64" height="64"/>                         blank texture of that size
//   <Font name="HelveticaBold_24" size="24"/>
// </AssetBundle>
// The first asset is mainAsset. GameObjects load as prefabs: not in the scene, no Awake or Update, until Instantiate clones them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;

namespace UnityEngine
{
    internal static class BundleLoader
    {
        /// <summary>The bundle in data, or null (logged) when it is not one.</summary>
        internal static AssetBundle Load(byte[] data, string url)
        {
            var doc = new XmlDocument();
            try
            {
                string text = Encoding.UTF8.GetString(data ?? new byte[0]).TrimStart('\uFEFF');
                doc.LoadXml(text);
                if (doc.DocumentElement.Name != "AssetBundle") throw new XmlException("root is not <AssetBundle>");
            }
            catch (Exception e)
            {
                Debug.LogError("The AssetBundle '" + url + "' can't be loaded: " + e.Message);
                return null;
            }
            var bundle = new AssetBundle { name = url };
            foreach (var e in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                try
                {
                    switch (e.Name)
                    {
                        case "GameObject": bundle.assets.Add(LoadPrefab(e)); break;
                        case "Texture2D": bundle.assets.Add(new Texture2D(Int(e, "width", 2), Int(e, "height", 2)) { name = e.GetAttribute("name") }); break;
                        case "Font": bundle.assets.Add(new Font(e.GetAttribute("name")) { fontSize = Int(e, "size", 0) }); break;
                        default: Debug.LogWarning("AssetBundle " + url + ": unknown asset <" + e.Name + ">"); break;
                    }
                }
                catch (Exception ex) { Debug.LogError("AssetBundle " + url + ": asset '" + e.GetAttribute("name") + "' failed: " + ex.Message); }
            }
            return bundle;
        }

        static GameObject LoadPrefab(XmlElement e)
        {
            var components = new List<(Component, XmlElement)>();
            GameObject root = BuildObject(e, null, components);
            foreach (var (component, node) in components)
            {
                foreach (var field in node.ChildNodes.OfType<XmlElement>().Where(f => f.Name == "Field")) SetMember(component, field, root.transform);
                if (component is Animation anim) foreach (AnimationState state in anim) state.clip.AddRestPose(anim.transform);
                if (component is MeshFilter filter && filter.sharedMesh == null && filter.GetComponent<Renderer>()?.localBounds is Bounds b)
                    filter.sharedMesh = new Mesh { name = filter.name, bounds = b };
            }
            return root;
        }

        static GameObject BuildObject(XmlElement e, Transform parent, List<(Component, XmlElement)> components)
        {
            var go = new GameObject(e.GetAttribute("name")) { isPrefab = true, layer = Int(e, "layer", 0) };
            if (e.GetAttribute("tag") != "") go.tag = e.GetAttribute("tag");
            if (parent != null) go.transform.SetParentRaw(parent);
            if (e.GetAttribute("active") == "false") go.SetActive(false);
            foreach (var child in e.ChildNodes.OfType<XmlElement>())
            {
                if (child.Name == "Transform")
                {
                    Transform t = go.transform;
                    if (child.HasAttribute("position")) t.localPosition = Vec3(child.GetAttribute("position"));
                    if (child.HasAttribute("rotation")) t.localRotation = Quaternion.Euler(Vec3(child.GetAttribute("rotation")));
                    if (child.HasAttribute("scale")) t.localScale = Vec3(child.GetAttribute("scale"));
                }
                else if (child.Name == "Component")
                {
                    var component = AddComponent(go, child);
                    if (component != null) components.Add((component, child));
                }
                else if (child.Name == "GameObject") BuildObject(child, go.transform, components);
            }
            return go;
        }

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        /// <summary>A Component type by name: the engine's first, then the loaded assemblies'.</summary>
        static Type FindType(string name)
        {
            if (types.TryGetValue(name, out var type)) return type;
            type = typeof(Object).Assembly.GetType("UnityEngine." + name);
            if (type == null)
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] all;
                    try { all = assembly.GetTypes(); } catch (ReflectionTypeLoadException ex) { all = ex.Types.Where(t => t != null).ToArray(); }
                    type = all.FirstOrDefault(t => (t.FullName == name || t.Name == name) && typeof(Component).IsAssignableFrom(t));
                    if (type != null) break;
                }
            if (type != null && !typeof(Component).IsAssignableFrom(type)) type = null;
            return types[name] = type;
        }

        static Component AddComponent(GameObject go, XmlElement e)
        {
            Type type = FindType(e.GetAttribute("type"));
            if (type == null) { Debug.LogWarning("AssetBundle: unknown component type '" + e.GetAttribute("type") + "' on " + go.name); return null; }
            var component = type == typeof(Transform) ? go.transform : go.GetComponent(type) ?? go.AddComponent(type);
            Bounds? bounds = e.HasAttribute("bounds") ? BoundsOf(e.GetAttribute("bounds")) : (Bounds?)null;
            switch (component)
            {
                case Renderer renderer:
                    renderer.localBounds = bounds;
                    renderer.sharedMaterials = e.ChildNodes.OfType<XmlElement>().Where(m => m.Name == "Material").Select(MaterialOf).ToArray();
                    break;
                case MeshFilter filter:
                    if (bounds.HasValue) filter.sharedMesh = new Mesh { name = go.name, bounds = bounds.Value };
                    break;
                case BoxCollider box:
                    if (bounds.HasValue) { box.center = bounds.Value.center; box.size = bounds.Value.size; }
                    break;
                case Animation anim:
                    foreach (var c in e.ChildNodes.OfType<XmlElement>().Where(c => c.Name == "Clip")) anim.AddClip(ClipOf(c), c.GetAttribute("name"));
                    AnimationState first = anim.Cast<AnimationState>().FirstOrDefault(), named = e.HasAttribute("clip") ? anim[e.GetAttribute("clip")] : null;
                    anim.clip = (named ?? first)?.clip;
                    break;
            }
            foreach (XmlAttribute a in e.Attributes)
            {
                if (a.Name == "type" || a.Name == "bounds" || component is Animation && a.Name == "clip") continue;
                Type memberType = MemberType(component.GetType(), a.Name, out var set);
                if (set == null) Debug.LogWarning("AssetBundle: " + type.Name + " has no member '" + a.Name + "'");
                else set(component, Parse(a.Value, memberType));
            }
            return component;
        }

        static Material MaterialOf(XmlElement e)
        {
            var material = new Material(Shader.Find(e.HasAttribute("shader") ? e.GetAttribute("shader") : "Standard"));
            if (e.HasAttribute("name")) material.name = e.GetAttribute("name");
            if (e.HasAttribute("color")) material.color = (Color)Parse(e.GetAttribute("color"), typeof(Color));
            return material;
        }

        static AnimationClip ClipOf(XmlElement e)
        {
            var clip = new AnimationClip { name = e.GetAttribute("name"), length = Float(e, "length") };
            foreach (var key in e.ChildNodes.OfType<XmlElement>().Where(k => k.Name == "Key"))
            {
                var curve = clip.CurveFor(key.GetAttribute("path"));
                float time = Float(key, "time");
                if (key.HasAttribute("position")) curve.position.Add((time, Vec3(key.GetAttribute("position"))));
                if (key.HasAttribute("rotation")) curve.rotation.Add((time, Vec3(key.GetAttribute("rotation"))));
                if (key.HasAttribute("scale")) curve.scale.Add((time, Vec3(key.GetAttribute("scale"))));
            }
            return clip;
        }

        const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>An instance field (public or private, base classes too) or a settable property; null setter when none.</summary>
        static Type MemberType(Type type, string name, out Action<object, object> set)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                var field = t.GetField(name, Instance);
                if (field != null) { set = field.SetValue; return field.FieldType; }
                var prop = t.GetProperty(name, Instance);
                if (prop != null && prop.CanWrite) { set = prop.SetValue; return prop.PropertyType; }
            }
            set = null;
            return null;
        }

        static object GetMember(object target, string name)
        {
            for (Type t = target.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                var field = t.GetField(name, Instance);
                if (field != null) return field.GetValue(target);
            }
            return null;
        }

        static void SetMember(object target, XmlElement field, Transform root)
        {
            string name = field.GetAttribute("name");
            Type type = MemberType(target.GetType(), name, out var set);
            if (set == null) { Debug.LogWarning("AssetBundle: " + target.GetType().Name + " has no field '" + name + "'"); return; }
            try { set(target, Value(field, type, root, GetMember(target, name))); }
            catch (Exception e) { Debug.LogWarning("AssetBundle: field " + target.GetType().Name + "." + name + ": " + e.Message); }
        }

        /// <summary>The value a Field or Item node gives for the type.</summary>
        static object Value(XmlElement node, Type type, Transform root, object current)
        {
            if (node.HasAttribute("ref")) return Resolve(node.GetAttribute("ref"), type, root);
            if (node.HasAttribute("value")) return Parse(node.GetAttribute("value"), type);
            var items = node.ChildNodes.OfType<XmlElement>().Where(i => i.Name == "Item").ToList();
            if (type.IsArray)
            {
                var array = Array.CreateInstance(type.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++) array.SetValue(Value(items[i], type.GetElementType(), root, null), i);
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in items) list.Add(Value(item, type.GetGenericArguments()[0], root, null));
                return list;
            }
            object obj = current ?? Activator.CreateInstance(type, true);
            foreach (var field in node.ChildNodes.OfType<XmlElement>().Where(f => f.Name == "Field")) SetMember(obj, field, root);
            return obj;
        }

        /// <summary>A GameObject or Component by path from the asset root ("" or the root's own name is the root).</summary>
        static object Resolve(string path, Type type, Transform root)
        {
            Transform t = path == "" || path == "." ? root : root.Find(path);
            if (t == null && (path == root.name || path.StartsWith(root.name + "/"))) t = path == root.name ? root : root.Find(path.Substring(root.name.Length + 1));
            if (t == null) { Debug.LogWarning("AssetBundle: no object at '" + path + "' under " + root.name); return null; }
            if (type == typeof(GameObject)) return t.gameObject;
            if (typeof(Component).IsAssignableFrom(type)) return t.GetComponent(type);
            throw new ArgumentException("a ref needs a GameObject or Component field, not " + type.Name);
        }

        static object Parse(string s, Type type)
        {
            if (type == typeof(string)) return s;
            if (type == typeof(bool)) return bool.Parse(s);
            if (type.IsEnum) return Enum.Parse(type, s, true);
            if (type == typeof(Vector3)) return Vec3(s);
            if (type == typeof(Vector2)) { var f = Floats(s); return new Vector2(f[0], f[1]); }
            if (type == typeof(Color)) { var f = Floats(s); return new Color(f[0], f[1], f[2], f.Length > 3 ? f[3] : 1f); }
            if (type == typeof(Quaternion)) return Quaternion.Euler(Vec3(s));
            if (type == typeof(Bounds)) return BoundsOf(s);
            return Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
        }

        static float[] Floats(string s) { return s.Split(',').Select(x => float.Parse(x.Trim(), CultureInfo.InvariantCulture)).ToArray(); }
        static Vector3 Vec3(string s) { var f = Floats(s); return new Vector3(f[0], f[1], f[2]); }
        static Bounds BoundsOf(string s) { var f = Floats(s); return new Bounds(new Vector3(f[0], f[1], f[2]), new Vector3(f[3], f[4], f[5])); }
        static int Int(XmlElement e, string name, int fallback) { return e.HasAttribute(name) ? int.Parse(e.GetAttribute(name), CultureInfo.InvariantCulture) : fallback; }
        static float Float(XmlElement e, string name) { return e.HasAttribute(name) ? float.Parse(e.GetAttribute(name), CultureInfo.InvariantCulture) : 0f; }
    }
}
