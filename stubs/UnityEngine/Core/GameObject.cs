// Stand-in for the Unity engine (UnityEngine): GameObject, a named holder of components with a Transform,
// active state that follows its parents, component lookup by class or interface (also in children and parents),
// AddComponent that honours [RequireComponent] and runs Awake/OnEnable when the object is active.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [ThreadStatic] internal static GameObject s_Constructing;

        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_DontDestroyOnLoad;
        internal bool m_Destroying;

        private string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, null) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = false;
            if (components != null)
            {
                foreach (Type t in components)
                {
                    if (t == typeof(RectTransform)) rect = true;
                }
            }
            m_Transform = (Transform)CreateComponent(rect ? typeof(RectTransform) : typeof(Transform));
            m_Components.Add(m_Transform);
            m_Scene = EngineLoop.SceneForNewObjects();
            EngineLoop.Register(this);
            if (components != null)
            {
                foreach (Type t in components)
                {
                    if (t == typeof(Transform) || t == typeof(RectTransform)) continue;
                    AddComponent(t);
                }
            }
        }

        /// <summary>A bare object for Instantiate: a Transform (or RectTransform) and nothing else, no life cycle yet.</summary>
        internal GameObject(string name, bool rectTransform)
        {
            this.name = name;
            m_Transform = (Transform)CreateComponent(rectTransform ? typeof(RectTransform) : typeof(Transform));
            m_Components.Add(m_Transform);
            m_Scene = EngineLoop.SceneForNewObjects();
            EngineLoop.Register(this);
        }

        public GameObject gameObject { get { return this; } }

        public Transform transform { get { return m_Transform; } }

        /// <summary>
        /// This stub stores any int as the layer, while Unity accepts only layers 0 to 31 and logs
        /// an error for any other value.
        /// </summary>
        public int layer { get; set; }

        public string tag
        {
            get { return m_Tag; }
            // This stub accepts any non-empty string as a tag. Unity throws for a tag that is not
            // defined in its tag list.
            set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        /// <summary>
        /// A tag that is not defined just compares false in this stub, while Unity also logs an
        /// error for it.
        /// </summary>
        public bool CompareTag(string tag) { return m_Tag == tag; }

        internal SceneManagement.Scene m_Scene;

        /// <summary>The scene of the hierarchy's root (the active scene when that root was made).</summary>
        public SceneManagement.Scene scene
        {
            get { return m_Transform != null ? m_Transform.root.m_GameObject.m_Scene : m_Scene; }
        }

        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed) return false;
                Transform t = m_Transform;
                while (t != null)
                {
                    GameObject go = t.m_GameObject;
                    if (go == null || !go.m_ActiveSelf) return false;
                    t = t.m_Parent;
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_Destroyed || m_ActiveSelf == value) return;
            bool wasActive = activeInHierarchy;
            m_ActiveSelf = value;
            bool nowActive = activeInHierarchy;
            if (wasActive && !nowActive) LifeCycle.Deactivate(this);
            else if (!wasActive && nowActive) LifeCycle.Activate(this);
        }

        // ---- components ----

        internal Component CreateComponent(Type type)
        {
            GameObject previous = s_Constructing;
            s_Constructing = this;
            try
            {
                Component c = (Component)Activator.CreateInstance(type, true);
                c.m_GameObject = this;
                return c;
            }
            finally
            {
                s_Constructing = previous;
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null) throw new ArgumentNullException("componentType");
            if (!typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogError("AddComponent asking for \"" + componentType.Name + "\" which is not a Component");
                return null;
            }
            if (componentType.IsAbstract || componentType.IsInterface)
            {
                Debug.LogError("Cannot add component of abstract type " + componentType.Name);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(m_Transform is RectTransform))
                {
                    ReplaceTransform((RectTransform)CreateComponent(typeof(RectTransform)));
                }
                return m_Transform;
            }
            // This stub does not check [DisallowMultipleComponent], so it adds a second component
            // of such a type. Unity refuses it and returns null.
            foreach (RequireComponent rc in (RequireComponent[])Attribute.GetCustomAttributes(componentType, typeof(RequireComponent), true))
            {
                AddRequired(rc.m_Type0);
                AddRequired(rc.m_Type1);
                AddRequired(rc.m_Type2);
            }
            Component c = CreateComponent(componentType);
            m_Components.Add(c);
            LifeCycle.ComponentAdded(c);
            return c;
        }

        private void AddRequired(Type t)
        {
            if (t == null || t.IsAbstract || t.IsInterface) return;
            if (GetComponent(t) == null) AddComponent(t);
        }

        private void ReplaceTransform(RectTransform rt)
        {
            Transform old = m_Transform;
            rt.CopyFrom(old);
            int idx = m_Components.IndexOf(old);
            m_Components[idx] = rt;
            m_Transform = rt;
            old.m_Destroyed = true;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
            {
                if (!c.m_Destroyed && c is T) return (T)(object)c;
            }
            return default(T);
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public bool TryGetComponent(Type type, out Component component)
        {
            component = GetComponent(type);
            return component != null;
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> list = new List<Component>();
            foreach (Component c in m_Components)
            {
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) list.Add(c);
            }
            return list.ToArray();
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in m_Components)
            {
                if (!c.m_Destroyed && c is T) results.Add((T)(object)c);
            }
        }

        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            return FindInChildren(this, type, includeInactive);
        }

        private static Component FindInChildren(GameObject go, Type type, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy) return null;
            Component c = go.GetComponent(type);
            if (c != null) return c;
            foreach (Transform child in go.m_Transform.m_Children)
            {
                c = FindInChildren(child.m_GameObject, type, includeInactive);
                if (c != null) return c;
            }
            return null;
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        }

        public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            List<Component> list = new List<Component>();
            CollectInChildren(this, type, includeInactive, list);
            return list.ToArray();
        }

        private static void CollectInChildren<T>(GameObject go, Type type, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (Component c in go.m_Components)
            {
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) list.Add((T)(object)c);
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                CollectInChildren(child.m_GameObject, type, includeInactive, list);
            }
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            CollectInChildren(this, typeof(T), includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectInChildren(this, typeof(T), includeInactive, results);
        }

        public Component GetComponentInParent(Type type) { return GetComponentInParent(type, false); }

        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            Transform t = m_Transform;
            while (t != null)
            {
                GameObject go = t.m_GameObject;
                if (includeInactive || go.activeInHierarchy)
                {
                    Component c = go.GetComponent(type);
                    if (c != null) return c;
                }
                t = t.m_Parent;
            }
            return null;
        }

        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            return (T)(object)GetComponentInParent(typeof(T), includeInactive);
        }

        public Component[] GetComponentsInParent(Type type) { return GetComponentsInParent(type, false); }

        public Component[] GetComponentsInParent(Type type, bool includeInactive)
        {
            List<Component> list = new List<Component>();
            CollectInParent(type, includeInactive, list);
            return list.ToArray();
        }

        private void CollectInParent<T>(Type type, bool includeInactive, List<T> list)
        {
            Transform t = m_Transform;
            while (t != null)
            {
                GameObject go = t.m_GameObject;
                if (includeInactive || go.activeInHierarchy)
                {
                    foreach (Component c in go.m_Components)
                    {
                        if (!c.m_Destroyed && type.IsInstanceOfType(c)) list.Add((T)(object)c);
                    }
                }
                t = t.m_Parent;
            }
        }

        public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            CollectInParent(typeof(T), includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectInParent(typeof(T), includeInactive, results);
        }

        // ---- finding ----

        /// <summary>Finds an active GameObject by name, or by a path with '/' (a leading '/' means a root object).</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.IndexOf('/') >= 0)
            {
                bool rootOnly = name[0] == '/';
                string path = rootOnly ? name.Substring(1) : name;
                int slash = path.IndexOf('/');
                string first = slash < 0 ? path : path.Substring(0, slash);
                string rest = slash < 0 ? null : path.Substring(slash + 1);
                foreach (GameObject go in EngineLoop.LiveGameObjects())
                {
                    if (!go.activeInHierarchy || go.name != first) continue;
                    if (rootOnly && go.m_Transform.m_Parent != null) continue;
                    Transform found = rest == null ? go.m_Transform : go.m_Transform.Find(rest);
                    if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                }
                return null;
            }
            foreach (GameObject go in EngineLoop.LiveGameObjects())
            {
                if (go.name == name && go.activeInHierarchy) return go;
            }
            return null;
        }

        // ---- destruction ----

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            if (activeInHierarchy) LifeCycle.Deactivate(this);
            Transform parent = m_Transform.m_Parent;
            DestroyTree(this);
            if (parent != null) parent.RemoveChild(m_Transform);
            m_Transform.m_Parent = null;
        }

        private static void DestroyTree(GameObject go)
        {
            if (go.m_Destroyed || go.m_Destroying) return;
            go.m_Destroying = true;
            // OnDestroy runs while the objects still compare non-null, as in Unity.
            foreach (Component c in go.m_Components.ToArray())
            {
                LifeCycle.ComponentDestroyed(c);
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                DestroyTree(child.m_GameObject);
            }
            foreach (Component c in go.m_Components)
            {
                c.m_Destroyed = true;
            }
            go.m_Destroyed = true;
            EngineLoop.Unregister(go);
        }
    }
}
