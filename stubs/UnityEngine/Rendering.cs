// Engine stand-in: materials, shaders, renderers and meshes (a mesh is only its bounds), lights, fonts and audio (silent).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        Shader() { }

        /// <summary>Every name answers, with one shader object per name.</summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            // Any name yields a shader here, made on first request; Unity's Shader.Find returns
            // null when no shader has that name.
            if (!shaders.TryGetValue(name, out var shader) || shader == null) shaders[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    public class Material : Object
    {
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        internal Renderer owner;   // the renderer that made this instance through Renderer.materials

        public Shader shader { get; set; }

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            floats = new Dictionary<string, float>(source.floats);
            colors = new Dictionary<string, Color>(source.colors);
            textures = new Dictionary<string, Texture>(source.textures);
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }
        public float GetFloat(string propertyName) { return floats.TryGetValue(propertyName, out var v) ? v : 0f; }
        public void SetColor(string propertyName, Color value) { colors[propertyName] = value; }
        public Color GetColor(string propertyName) { return colors.TryGetValue(propertyName, out var v) ? v : Color.white; }
        public void SetTexture(string propertyName, Texture texture) { textures[propertyName] = texture; }
        public Texture GetTexture(string propertyName) { return textures.TryGetValue(propertyName, out var v) ? v : null; }
    }

    public sealed class Mesh : Object
    {
        public Bounds bounds { get; set; }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// Reading mesh gives the shared mesh itself, whereas Unity's MeshFilter.mesh hands back a
        /// copy for this filter, so edits here reach every filter sharing the mesh.
        /// </summary>
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    public class Renderer : Component
    {
        Material[] materials_ = new Material[0];
        internal Bounds? localBounds;   // from the bundle; else the MeshFilter's mesh

        public bool enabled { get; set; } = true;

        internal static Bounds WorldBounds(Transform t, Bounds local)
        {
            Vector3 c = local.center, e = local.extents;
            var world = new Bounds(t.TransformPoint(c), Vector3.zero);
            for (int i = 0; i < 8; i++)
                world.Encapsulate(t.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            return world;
        }

        internal static Bounds? LocalMeshBounds(GameObject go)
        {
            var filter = go.GetComponent<MeshFilter>();
            if (filter != null && filter.sharedMesh != null) return filter.sharedMesh.bounds;
            var renderer = go.GetComponent<Renderer>();
            return renderer != null ? renderer.localBounds : null;
        }

        /// <summary>World-space box around the local mesh bounds.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds? local = localBounds ?? LocalMeshBounds(gameObject);
                return local.HasValue ? WorldBounds(transform, local.Value) : new Bounds(transform.position, Vector3.zero);
            }
        }

        public Material[] sharedMaterials { get { return (Material[])materials_.Clone(); } set { materials_ = value == null ? new Material[0] : (Material[])value.Clone(); } }
        public Material sharedMaterial { get { return materials_.Length > 0 ? materials_[0] : null; } set { sharedMaterials = new[] { value }; } }

        /// <summary>Like Unity: the first read gives this renderer its own copies of the shared materials.</summary>
        public Material[] materials
        {
            get
            {
                var mats = (Material[])materials_.Clone();
                for (int i = 0; i < mats.Length; i++)
                    if (mats[i] != null && !ReferenceEquals(mats[i].owner, this))
                        mats[i] = new Material(mats[i]) { name = mats[i].name + " (Instance)", owner = this };
                materials_ = mats;
                return (Material[])mats.Clone();
            }
            set { sharedMaterials = value; }
        }
        public Material material { get { var m = materials; return m.Length > 0 ? m[0] : null; } set { sharedMaterials = new[] { value }; } }
    }

    public class MeshRenderer : Renderer { }

    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public LightShadows shadows { get; set; }
    }

    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public int fontSize { get; internal set; }
    }

    public sealed class AudioClip : Object
    {
        AudioClip() { }
    }

    public sealed class AudioSource : Behaviour
    {
        /// <summary>
        /// Plays nothing; Unity's PlayOneShot plays the clip once through this source.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { }
    }
}
