// Stand-in for the Unity engine (UnityEngine): Resources and TextAsset. Resources.Load gives a TextAsset read from a
// text file under <Application.dataPath>/Resources (path + one of Unity's text-asset extensions), else null; the same
// path gives the same asset until UnloadAsset. FindObjectsOfTypeAll lists live objects, inactive ones included.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;

        public TextAsset() : this("") { }

        public TextAsset(string text)
        {
            m_Bytes = Encoding.UTF8.GetBytes(text ?? "");
        }

        internal TextAsset(byte[] bytes)
        {
            m_Bytes = bytes ?? new byte[0];
        }

        public string text
        {
            get
            {
                // Skip a UTF-8 byte order mark as Unity does.
                if (m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF)
                    return Encoding.UTF8.GetString(m_Bytes, 3, m_Bytes.Length - 3);
                return Encoding.UTF8.GetString(m_Bytes);
            }
        }

        public byte[] bytes { get { return (byte[])m_Bytes.Clone(); } }

        public override string ToString() { return text; }
    }

    public static class Resources
    {
        private static readonly string[] s_TextExtensions = { ".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml", ".fnt" };
        private static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return null;
            string file = FindFile(path);
            if (file == null) return null;
            string key = Path.GetFullPath(file);
            Object cached;
            if (s_Loaded.TryGetValue(key, out cached) && cached != null) return cached;
            TextAsset asset = new TextAsset(File.ReadAllBytes(file));
            asset.name = Path.GetFileNameWithoutExtension(file);
            s_Loaded[key] = asset;
            return asset;
        }

        private static string FindFile(string path)
        {
            string dataPath = Application.dataPath;
            if (string.IsNullOrEmpty(dataPath)) return null;
            string baseName = Path.Combine(dataPath, "Resources", path.Replace('\\', '/'));
            foreach (string ext in s_TextExtensions)
            {
                string candidate = baseName + ext;
                if (File.Exists(candidate)) return candidate;
            }
            return null;
        }

        /// <summary>Forgets a loaded asset: the next Load of its path reads the file again.</summary>
        public static void UnloadAsset(Object assetToUnload)
        {
            if ((object)assetToUnload == null) return;
            string found = null;
            foreach (KeyValuePair<string, Object> kv in s_Loaded)
            {
                if (ReferenceEquals(kv.Value, assetToUnload)) { found = kv.Key; break; }
            }
            if (found != null) s_Loaded.Remove(found);
        }

        /// <summary>All live objects of the type, inactive ones included; the array's element type is the given type.</summary>
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            Object[] found = Object.FindObjectsOfType(type, true);
            Array typed = Array.CreateInstance(type, found.Length);
            Array.Copy(found, typed, found.Length);
            return (Object[])typed;
        }
    }
}
