// Stand-in for the Unity engine (UnityEngine): Mesh, MeshFilter and the renderers (Renderer, MeshRenderer,
// SpriteRenderer, TrailRenderer). Nothing is drawn; materials, sorting, property blocks, colours and sizes are
// kept, and bounds are worked out from the mesh or sprite and the transform.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private int[] m_Triangles = new int[0];
        private Bounds m_Bounds;

        public Mesh() { }

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); }
        }

        public int vertexCount { get { return m_Vertices.Length; } }

        public int[] triangles
        {
            get { return (int[])m_Triangles.Clone(); }
            // Indices are not checked against the vertex count. Unity reports an error and keeps
            // the old triangles when an index refers past the vertices.
            set { m_Triangles = value != null ? (int[])value.Clone() : new int[0]; }
        }

        public Vector2[] uv { get; set; }
        public Color[] colors { get; set; }

        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = new Bounds(); return; }
            Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
            for (int i = 1; i < m_Vertices.Length; i++) b.Encapsulate(m_Vertices[i]);
            m_Bounds = b;
        }

        public void Clear()
        {
            m_Vertices = new Vector3[0];
            m_Triangles = new int[0];
            uv = null;
            colors = null;
            m_Bounds = new Bounds();
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        /// <summary>Unity gives the filter its own copy of a shared mesh on first access.</summary>
        public Mesh mesh
        {
            get
            {
                // Unlike Unity, no copy is made: the shared mesh itself is returned, so changes
                // made through it reach every filter that shares it. Only a missing mesh is
                // replaced, by a new empty one that becomes the shared mesh.
                if (sharedMesh == null) sharedMesh = new Mesh();
                return sharedMesh;
            }
            set { sharedMesh = value; }
        }
    }

    public class Renderer : Component
    {
        private bool m_Enabled = true;
        private Material[] m_SharedMaterials = new Material[0];
        private bool m_OwnsMaterials;
        private MaterialPropertyBlock m_Block;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        /// <summary>
        /// This is always false. Unity gives true while any camera renders this renderer.
        /// </summary>
        public bool isVisible { get { return false; } }

        public int sortingLayerID { get; set; }

        public string sortingLayerName
        {
            get { return sortingLayerID == 0 ? "Default" : sortingLayerID.ToString(); }
            // Layer names are not looked up. A name other than Default becomes its string hash
            // code as the id, and reading the name back gives that number as text. Unity instead
            // returns the layer's own name.
            set { sortingLayerID = value == "Default" || string.IsNullOrEmpty(value) ? 0 : value.GetHashCode(); }
        }

        public int sortingOrder { get; set; }

        public Material sharedMaterial
        {
            get { return m_SharedMaterials.Length > 0 ? m_SharedMaterials[0] : null; }
            set
            {
                if (m_SharedMaterials.Length == 0) m_SharedMaterials = new Material[1];
                m_SharedMaterials[0] = value;
                m_OwnsMaterials = false;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_SharedMaterials.Clone(); }
            set { m_SharedMaterials = value != null ? (Material[])value.Clone() : new Material[0]; m_OwnsMaterials = false; }
        }

        /// <summary>The renderer's own material: on first access the shared materials are copied, as Unity does.</summary>
        public Material material
        {
            get
            {
                MakeOwnMaterials();
                return m_SharedMaterials.Length > 0 ? m_SharedMaterials[0] : null;
            }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get { MakeOwnMaterials(); return (Material[])m_SharedMaterials.Clone(); }
            set { sharedMaterials = value; }
        }

        private void MakeOwnMaterials()
        {
            if (m_OwnsMaterials) return;
            for (int i = 0; i < m_SharedMaterials.Length; i++)
            {
                Material m = m_SharedMaterials[i];
                if (m != null)
                {
                    Material copy = new Material(m);
                    copy.name = m.name + " (Instance)";
                    m_SharedMaterials[i] = copy;
                }
            }
            m_OwnsMaterials = true;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) { m_Block = null; return; }
            if (m_Block == null) m_Block = new MaterialPropertyBlock();
            m_Block.m_Props.CopyFrom(properties.m_Props);
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            if (dest == null) throw new ArgumentNullException("dest");
            if (m_Block == null) dest.Clear();
            else dest.m_Props.CopyFrom(m_Block.m_Props);
        }

        public bool HasPropertyBlock() { return m_Block != null; }

        /// <summary>World-space bounds of what the renderer draws.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds local;
                if (!TryGetLocalBounds(out local)) return new Bounds(transform.position, Vector3.zero);
                Vector3 min = local.min, max = local.max;
                Bounds world = new Bounds(transform.TransformPoint(min), Vector3.zero);
                for (int i = 1; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
                    world.Encapsulate(transform.TransformPoint(corner));
                }
                return world;
            }
        }

        internal virtual bool TryGetLocalBounds(out Bounds local)
        {
            local = new Bounds();
            return false;
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override bool TryGetLocalBounds(out Bounds local)
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter != null && filter.sharedMesh != null)
            {
                local = filter.sharedMesh.bounds;
                return true;
            }
            local = new Bounds();
            return false;
        }
    }

    public enum SpriteDrawMode
    {
        Simple = 0,
        Sliced = 1,
        Tiled = 2
    }

    public sealed class SpriteRenderer : Renderer
    {
        private Sprite m_Sprite;
        private Vector2 m_Size;
        private Color m_Color = Color.white;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set
            {
                m_Sprite = value;
                if (value != null && drawMode == SpriteDrawMode.Simple) m_Size = value.bounds.size;
            }
        }

        public Color color { get { return m_Color; } set { m_Color = value; } }
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }

        /// <summary>Drawn size in local units (Sliced/Tiled modes); in Simple mode the sprite's own size.</summary>
        public Vector2 size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }

        internal override bool TryGetLocalBounds(out Bounds local)
        {
            if (m_Sprite == null) { local = new Bounds(); return false; }
            local = m_Sprite.bounds;
            if (drawMode != SpriteDrawMode.Simple) local = new Bounds(local.center, new Vector3(m_Size.x, m_Size.y, 0f));
            return true;
        }
    }

    public sealed class TrailRenderer : Renderer
    {
        public TrailRenderer()
        {
            time = 5f;
            emitting = true;
        }

        /// <summary>How long, in seconds, a trail point lives.</summary>
        public float time { get; set; }
        public bool emitting { get; set; }

        /// <summary>Removes the trail drawn so far; no trail is drawn here, so there is nothing to remove.</summary>
        public void Clear() { }
    }
}
