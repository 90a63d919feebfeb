// Engine stand-in: Resources.Load from the Resources folder, and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        internal byte[] data = new byte[0];
        public string text { get { return Encoding.UTF8.GetString(data); } }
        public byte[] bytes { get { return data; } }
        public override string ToString() { return text; }
    }

    public static class Resources
    {
        static string root;
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        static readonly string[] textExts = { ".xml", ".txt", ".bytes", ".json" }, imageExts = { ".png", ".jpg" },
            materialExts = { ".mat" }, audioExts = { ".wav", ".ogg", ".mp3" };

        /// <summary>Settable; default: the first folder named "Resources" walking up from the current directory, then from AppContext.BaseDirectory.</summary>
        public static string RootPath
        {
            get { return root ?? (root = FindRoot(Directory.GetCurrentDirectory()) ?? FindRoot(AppContext.BaseDirectory) ?? "Resources"); }
            set { root = value; cache.Clear(); }
        }

        static string FindRoot(string dir)
        {
            for (var d = new DirectoryInfo(dir); d != null; d = d.Parent)
            {
                string candidate = Path.Combine(d.FullName, "Resources");
                if (Directory.Exists(candidate)) return candidate;
            }
            return null;
        }

        internal static void ClearCache() { cache.Clear(); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        /// <summary>"&lt;root&gt;/&lt;path&gt;.*"; the type, when given, picks the file kind; null when missing.</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            string key = path + "|" + systemTypeInstance.FullName;
            if (cache.TryGetValue(key, out var cached) && cached != null) return cached;
            string full = Path.Combine(RootPath, path);
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            string baseName = Path.GetFileName(full);
            var files = Directory.GetFiles(dir, baseName + ".*").Where(f => Path.GetFileNameWithoutExtension(f) == baseName).ToArray();
            string[] exts = systemTypeInstance == typeof(TextAsset) ? textExts
                : typeof(Texture).IsAssignableFrom(systemTypeInstance) ? imageExts
                : systemTypeInstance == typeof(Material) ? materialExts
                : systemTypeInstance == typeof(AudioClip) ? audioExts
                : textExts.Concat(imageExts).Concat(materialExts).Concat(audioExts).ToArray();
            string file = exts.Select(e => files.FirstOrDefault(f => string.Equals(Path.GetExtension(f), e, StringComparison.OrdinalIgnoreCase))).FirstOrDefault(f => f != null);
            if (file == null && systemTypeInstance == typeof(TextAsset)) file = files.FirstOrDefault();
            if (file == null) return null;
            Object result = LoadFile(file, systemTypeInstance);
            if (result == null || !systemTypeInstance.IsInstanceOfType(result)) return null;
            result.name = baseName;
            cache[key] = result;
            return result;
        }

        static Object LoadFile(string file, Type type)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            if (type == typeof(TextAsset) || textExts.Contains(ext))
                return new TextAsset { data = File.ReadAllBytes(file) };
            if (imageExts.Contains(ext))
            {
                var texture = new Texture2D(2, 2);
                texture.LoadImage(File.ReadAllBytes(file));
                return texture;
            }
            if (ext == ".mat")
            {
                var doc = new XmlDocument();
                doc.Load(file);
                // Only the shader attribute of the file is read, so the loaded material has no
                // colors, floats or textures, while Unity restores every saved property of a
                // material asset.
                return new Material(Shader.Find(doc.DocumentElement.GetAttribute("shader")));
            }
            // The clip carries no sound data, unlike Unity, which loads the audio.
            if (audioExts.Contains(ext)) return (AudioClip)Activator.CreateInstance(typeof(AudioClip), true);
            return null;
        }

        /// <summary>
        /// Unloads nothing and keeps the load cache, whereas Unity frees assets that are no longer
        /// referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }
}
