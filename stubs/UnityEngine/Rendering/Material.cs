// Stand-in for the Unity engine (UnityEngine): Shader, Material, MaterialPropertyBlock and
// UnityEngine.Rendering.ShaderPropertyType. Nothing is rendered: shader properties set on a material or a property
// block are kept (by property id, Shader.PropertyToID) and read back; keywords are recorded.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        private static readonly HashSet<string> s_GlobalKeywords = new HashSet<string>();

        private Shader(string name) { this.name = name; }

        /// <summary>The shader of that name; shader assets are not here, so any name gives a (remembered) shader object.</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (s_Shaders)
            {
                Shader s;
                // Unity's Shader.Find returns null when no shader of that name exists. This stub
                // instead makes a new one and keeps it, so every non-empty name gives a shader.
                if (!s_Shaders.TryGetValue(name, out s) || s == null)
                {
                    s = new Shader(name);
                    s_Shaders[name] = s;
                }
                return s;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                int id;
                if (!s_Ids.TryGetValue(name ?? "", out id))
                {
                    id = s_Ids.Count + 1;
                    s_Ids[name ?? ""] = id;
                }
                return id;
            }
        }

        public static void EnableKeyword(string keyword) { lock (s_GlobalKeywords) { s_GlobalKeywords.Add(keyword); } }
        public static void DisableKeyword(string keyword) { lock (s_GlobalKeywords) { s_GlobalKeywords.Remove(keyword); } }
        public static bool IsKeywordEnabled(string keyword) { lock (s_GlobalKeywords) { return s_GlobalKeywords.Contains(keyword); } }
    }

    /// <summary>Shader property values by id, over four dictionaries; used by Material and MaterialPropertyBlock.</summary>
    internal sealed class ShaderPropertyStore
    {
        internal readonly Dictionary<int, float> floats;
        internal readonly Dictionary<int, Vector4> vectors;
        internal readonly Dictionary<int, Color> colors;
        internal readonly Dictionary<int, Texture> textures;

        internal ShaderPropertyStore()
            : this(new Dictionary<int, float>(), new Dictionary<int, Vector4>(), new Dictionary<int, Color>(), new Dictionary<int, Texture>())
        {
        }

        internal ShaderPropertyStore(Dictionary<int, float> floats, Dictionary<int, Vector4> vectors, Dictionary<int, Color> colors, Dictionary<int, Texture> textures)
        {
            this.floats = floats;
            this.vectors = vectors;
            this.colors = colors;
            this.textures = textures;
        }

        internal void CopyFrom(ShaderPropertyStore other)
        {
            Clear();
            foreach (KeyValuePair<int, float> kv in other.floats) floats[kv.Key] = kv.Value;
            foreach (KeyValuePair<int, Vector4> kv in other.vectors) vectors[kv.Key] = kv.Value;
            foreach (KeyValuePair<int, Color> kv in other.colors) colors[kv.Key] = kv.Value;
            foreach (KeyValuePair<int, Texture> kv in other.textures) textures[kv.Key] = kv.Value;
        }

        internal void Clear()
        {
            floats.Clear();
            vectors.Clear();
            colors.Clear();
            textures.Clear();
        }

        internal bool IsEmpty { get { return floats.Count == 0 && vectors.Count == 0 && colors.Count == 0 && textures.Count == 0; } }

        internal float GetFloat(int id) { float v; return floats.TryGetValue(id, out v) ? v : 0f; }

        internal Color GetColor(int id)
        {
            Color c;
            if (colors.TryGetValue(id, out c)) return c;
            Vector4 v;
            if (vectors.TryGetValue(id, out v)) return v;
            return new Color(0f, 0f, 0f, 0f);
        }

        internal Vector4 GetVector(int id)
        {
            Vector4 v;
            if (vectors.TryGetValue(id, out v)) return v;
            Color c;
            if (colors.TryGetValue(id, out c)) return c;
            return Vector4.zero;
        }

        internal Texture GetTexture(int id) { Texture t; return textures.TryGetValue(id, out t) ? t : null; }

        internal void SetColor(int id, Color c) { colors[id] = c; vectors.Remove(id); }
        internal void SetVector(int id, Vector4 v) { vectors[id] = v; colors.Remove(id); }

        internal bool Has(int id)
        {
            return floats.ContainsKey(id) || vectors.ContainsKey(id) || colors.ContainsKey(id) || textures.ContainsKey(id);
        }
    }

    public class Material : Object
    {
        private static readonly int s_ColorId = Shader.PropertyToID("_Color");
        private static readonly int s_MainTexId = Shader.PropertyToID("_MainTex");

        // Kept as plain collections so that a copied Material (Instantiate) gets its own values.
        private Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        private Dictionary<int, Vector4> m_Vectors = new Dictionary<int, Vector4>();
        private Dictionary<int, Color> m_Colors = new Dictionary<int, Color>();
        private Dictionary<int, Texture> m_Textures = new Dictionary<int, Texture>();
        private HashSet<string> m_Keywords = new HashSet<string>();

        internal ShaderPropertyStore m_Props { get { return new ShaderPropertyStore(m_Floats, m_Vectors, m_Colors, m_Textures); } }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
            renderQueue = -1;
        }

        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException("source");
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            m_Props.CopyFrom(source.m_Props);
            foreach (string k in source.m_Keywords) m_Keywords.Add(k);
        }

        public Shader shader { get; set; }

        public int renderQueue { get; set; }

        public Color color
        {
            get { return GetColor(s_ColorId); }
            set { SetColor(s_ColorId, value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture(s_MainTexId); }
            set { SetTexture(s_MainTexId, value); }
        }

        public string[] shaderKeywords
        {
            get { string[] k = new string[m_Keywords.Count]; m_Keywords.CopyTo(k); return k; }
            set { m_Keywords.Clear(); if (value != null) foreach (string k in value) m_Keywords.Add(k); }
        }

        public void EnableKeyword(string keyword) { m_Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return m_Keywords.Contains(keyword); }

        /// <summary>Shader sources are not here: a property counts as present once it has been given a value.</summary>
        public bool HasProperty(string name) { return m_Props.Has(Shader.PropertyToID(name)); }
        public bool HasProperty(int nameID) { return m_Props.Has(nameID); }

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { m_Props.floats[nameID] = value; }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return m_Props.GetFloat(nameID); }

        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public int GetInt(int nameID) { return (int)GetFloat(nameID); }

        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { m_Props.SetColor(nameID, value); }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return m_Props.GetColor(nameID); }

        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { m_Props.SetVector(nameID, value); }
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int nameID) { return m_Props.GetVector(nameID); }

        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { m_Props.textures[nameID] = value; }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return m_Props.GetTexture(nameID); }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null) throw new ArgumentNullException("mat");
            m_Props.CopyFrom(mat.m_Props);
            m_Keywords.Clear();
            foreach (string k in mat.m_Keywords) m_Keywords.Add(k);
        }
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly ShaderPropertyStore m_Props = new ShaderPropertyStore();

        public bool isEmpty { get { return m_Props.IsEmpty; } }

        public void Clear() { m_Props.Clear(); }

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { m_Props.floats[nameID] = value; }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return m_Props.GetFloat(nameID); }

        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetInt(int nameID, int value) { SetFloat(nameID, value); }

        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { m_Props.SetColor(nameID, value); }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return m_Props.GetColor(nameID); }

        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { m_Props.SetVector(nameID, value); }
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int nameID) { return m_Props.GetVector(nameID); }

        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { m_Props.textures[nameID] = value; }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return m_Props.GetTexture(nameID); }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShaderPropertyType
    {
        Color = 0,
        Vector = 1,
        Float = 2,
        Range = 3,
        Texture = 4
    }
}
