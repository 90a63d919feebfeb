// Engine stand-in: Application, SystemInfo, PlayerPrefs and the harmless Android JNI classes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace UnityEngine
{
    public static class Application
    {
        static string dataPath;
        /// <summary>GAME_DATA_PATH if set, else "&lt;current directory&gt;/data"; settable by the host; created on demand.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = dataPath ?? Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Directory.GetCurrentDirectory(), "data");
                Directory.CreateDirectory(path);
                return path;
            }
            set { dataPath = value; }
        }

        /// <summary>
        /// This stub only logs the URL, whereas Unity hands it to the platform to open.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
    }

    public static class SystemInfo
    {
        const string Key = "SystemInfo.deviceUniqueIdentifier";
        /// <summary>A stable id, made once and kept in PlayerPrefs.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                string id = PlayerPrefs.GetString(Key, "");
                // The id is just a random GUID stored among the PlayerPrefs. Deleting that key, or
                // pointing persistentDataPath somewhere else, yields a new id, whereas Unity
                // derives it from the device.
                if (id == "") { id = Guid.NewGuid().ToString("N"); PlayerPrefs.SetString(Key, id); }
                return id;
            }
        }
    }

    /// <summary>Kept in &lt;persistentDataPath&gt;/PlayerPrefs.xml, saved on every Set and on Save().</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.xml"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                string file = FilePath;
                if (values != null && loadedFrom == file) return values;
                values = new Dictionary<string, string>();
                loadedFrom = file;
                if (File.Exists(file))
                {
                    var doc = new XmlDocument();
                    doc.Load(file);
                    foreach (XmlElement e in doc.DocumentElement.GetElementsByTagName("pref"))
                        values[e.GetAttribute("key")] = e.GetAttribute("value");
                }
                return values;
            }
        }

        internal static void Unload() { values = null; loadedFrom = null; }

        static string Get(string key) { return Values.TryGetValue(key, out var v) ? v : null; }
        static void Set(string key, string value) { Values[key] = value; Save(); }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return int.TryParse(Get(key), out int v) ? v : defaultValue; }
        public static void SetInt(string key, int value) { Set(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        public static float GetFloat(string key, float defaultValue)
        {
            return float.TryParse(Get(key), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float v) ? v : defaultValue;
        }
        public static void SetFloat(string key, float value) { Set(key, value.ToString("R", System.Globalization.CultureInfo.InvariantCulture)); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key) ?? defaultValue; }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }

        public static void Save()
        {
            var doc = new XmlDocument();
            var root = doc.AppendChild(doc.CreateElement("PlayerPrefs"));
            foreach (var pair in Values)
            {
                var e = doc.CreateElement("pref");
                e.SetAttribute("key", pair.Key);
                e.SetAttribute("value", pair.Value);
                root.AppendChild(e);
            }
            doc.Save(FilePath);
        }
    }

    /// <summary>No JVM here: statics are plain objects, calls do nothing and return defaults.</summary>
    public class AndroidJavaObject : IDisposable
    {
        public FieldType GetStatic<FieldType>(string fieldName)
        {
            Type t = typeof(FieldType);
            return t.IsValueType || t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance<FieldType>() : default(FieldType);
        }
        public void CallStatic(string methodName, params object[] args) { }
        public void Call(string methodName, params object[] args) { }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { }
    }
}
