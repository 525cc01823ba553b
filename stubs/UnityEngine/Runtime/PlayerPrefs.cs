// Stand-in for the Unity engine (UnityEngine): PlayerPrefs, small key/value preferences kept in a JSON file
// (PlayerPrefs.json) under Application.persistentDataPath. Changes are held in memory and written by Save()
// (and at process exit when unsaved changes remain), as Unity does.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.json";

        private class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        private static readonly object s_Lock = new object();
        private static Store s_Store;
        private static string s_Path;
        private static bool s_Dirty;
        private static bool s_ExitHooked;

        private static string CurrentPath
        {
            get { return Path.Combine(Application.persistentDataPath ?? "", FileName); }
        }

        private static Store Get()
        {
            string path = CurrentPath;
            if (s_Store != null && s_Path == path) return s_Store;
            if (s_Store != null && s_Dirty) Write();
            s_Path = path;
            s_Store = null;
            s_Dirty = false;
            try
            {
                if (File.Exists(path)) s_Store = JsonConvert.DeserializeObject<Store>(File.ReadAllText(path));
            }
            catch (Exception e)
            {
                Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message);
            }
            if (s_Store == null) s_Store = new Store();
            if (s_Store.ints == null) s_Store.ints = new Dictionary<string, int>();
            if (s_Store.floats == null) s_Store.floats = new Dictionary<string, float>();
            if (s_Store.strings == null) s_Store.strings = new Dictionary<string, string>();
            if (!s_ExitHooked)
            {
                s_ExitHooked = true;
                AppDomain.CurrentDomain.ProcessExit += (sender, args) => { lock (s_Lock) { if (s_Dirty) Write(); } };
            }
            return s_Store;
        }

        private static void Write()
        {
            if (s_Store == null || string.IsNullOrEmpty(s_Path)) return;
            string dir = Path.GetDirectoryName(s_Path);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(s_Path, JsonConvert.SerializeObject(s_Store, Formatting.Indented));
            s_Dirty = false;
        }

        private static void RemoveEverywhere(Store s, string key)
        {
            s.ints.Remove(key);
            s.floats.Remove(key);
            s.strings.Remove(key);
        }

        public static void SetInt(string key, int value)
        {
            lock (s_Lock) { Store s = Get(); RemoveEverywhere(s, key); s.ints[key] = value; s_Dirty = true; }
        }

        public static int GetInt(string key, int defaultValue)
        {
            lock (s_Lock) { int v; return Get().ints.TryGetValue(key, out v) ? v : defaultValue; }
        }

        public static int GetInt(string key) { return GetInt(key, 0); }

        public static void SetFloat(string key, float value)
        {
            lock (s_Lock) { Store s = Get(); RemoveEverywhere(s, key); s.floats[key] = value; s_Dirty = true; }
        }

        public static float GetFloat(string key, float defaultValue)
        {
            lock (s_Lock) { float v; return Get().floats.TryGetValue(key, out v) ? v : defaultValue; }
        }

        public static float GetFloat(string key) { return GetFloat(key, 0f); }

        public static void SetString(string key, string value)
        {
            lock (s_Lock) { Store s = Get(); RemoveEverywhere(s, key); s.strings[key] = value ?? ""; s_Dirty = true; }
        }

        public static string GetString(string key, string defaultValue)
        {
            lock (s_Lock) { string v; return Get().strings.TryGetValue(key, out v) ? v : defaultValue; }
        }

        public static string GetString(string key) { return GetString(key, ""); }

        public static bool HasKey(string key)
        {
            lock (s_Lock) { Store s = Get(); return s.ints.ContainsKey(key) || s.floats.ContainsKey(key) || s.strings.ContainsKey(key); }
        }

        public static void DeleteKey(string key)
        {
            lock (s_Lock) { RemoveEverywhere(Get(), key); s_Dirty = true; }
        }

        public static void DeleteAll()
        {
            lock (s_Lock) { Store s = Get(); s.ints.Clear(); s.floats.Clear(); s.strings.Clear(); s_Dirty = true; }
        }

        public static void Save()
        {
            lock (s_Lock) { Get(); Write(); }
        }
    }
}
