// Stand-in for the Unity engine (UnityEngine.SceneManagement): Scene, LoadSceneMode and SceneManager. Scenes have no
// content here: SceneManager records which scenes are loaded and which is active, and raises sceneLoaded,
// sceneUnloaded and activeSceneChanged as Unity does. Loads and unloads take effect in the next frame (LoadSceneAsync
// waits for allowSceneActivation); a Single load unloads every other scene. Unloading a scene destroys the root
// GameObjects that belong to it, except those marked DontDestroyOnLoad. New GameObjects belong to the active scene.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    [Serializable]
    public struct Scene : IEquatable<Scene>
    {
        [SerializeField] private int m_Handle;

        internal Scene(int handle) { m_Handle = handle; }

        public int handle { get { return m_Handle; } }

        public bool IsValid() { return SceneManager.Find(m_Handle) != null; }

        public string name
        {
            get { SceneManager.SceneRecord r = SceneManager.Find(m_Handle); return r != null ? r.name : null; }
        }

        public string path
        {
            get { SceneManager.SceneRecord r = SceneManager.Find(m_Handle); return r != null ? r.path : null; }
        }

        public int buildIndex
        {
            get { SceneManager.SceneRecord r = SceneManager.Find(m_Handle); return r != null ? r.buildIndex : -1; }
        }

        public bool isLoaded
        {
            get { SceneManager.SceneRecord r = SceneManager.Find(m_Handle); return r != null && r.isLoaded; }
        }

        public static bool operator ==(Scene lhs, Scene rhs) { return lhs.m_Handle == rhs.m_Handle; }
        public static bool operator !=(Scene lhs, Scene rhs) { return lhs.m_Handle != rhs.m_Handle; }
        public override bool Equals(object other) { return other is Scene && Equals((Scene)other); }
        public bool Equals(Scene other) { return m_Handle == other.m_Handle; }
        public override int GetHashCode() { return m_Handle; }
    }

    public static class SceneManager
    {
        internal sealed class SceneRecord
        {
            public int handle;
            public string name;
            public string path;
            public int buildIndex;
            public bool isLoaded;
            public bool unloading;
        }

        private static readonly List<SceneRecord> s_Scenes = new List<SceneRecord>();
        private static readonly Dictionary<string, int> s_BuildIndices = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private static int s_NextHandle;
        private static SceneRecord s_Active;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        internal static SceneRecord Find(int handle)
        {
            if (handle == 0) return null;
            foreach (SceneRecord r in s_Scenes) if (r.handle == handle) return r;
            return null;
        }

        /// <summary>Loaded scenes and scenes being loaded, as Unity counts them.</summary>
        public static int sceneCount { get { return s_Scenes.Count; } }

        public static Scene GetSceneAt(int index)
        {
            if (index < 0 || index >= s_Scenes.Count) throw new ArgumentException("Index out of range: " + index);
            return new Scene(s_Scenes[index].handle);
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (SceneRecord r in s_Scenes)
            {
                if (string.Equals(r.name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(r.path, name, StringComparison.OrdinalIgnoreCase))
                    return new Scene(r.handle);
            }
            return new Scene();
        }

        public static Scene GetActiveScene()
        {
            return s_Active != null ? new Scene(s_Active.handle) : new Scene();
        }

        public static bool SetActiveScene(Scene scene)
        {
            SceneRecord r = Find(scene.handle);
            if (r == null || !r.isLoaded) throw new ArgumentException("SceneManager.SetActiveScene failed; scene '" + scene.name + "' is not loaded and therefore cannot be set active");
            ChangeActive(r);
            return true;
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            SceneRecord r = BeginLoad(sceneName);
            MainThreadDispatcher.Post(() => CompleteLoad(r, mode, null));
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            SceneRecord r = BeginLoad(sceneName);
            AsyncOperation op = new AsyncOperation();
            // Progress jumps straight to 0.9, and the load completes in the first frame in which
            // allowSceneActivation is true. Unity reports progress that grows while it reads the
            // scene's content.
            op.SetProgress(0.9f);
            MainThreadDispatcher.EveryFrame(() =>
            {
                if (!op.allowSceneActivation) return true;
                CompleteLoad(r, mode, op);
                return false;
            });
            return op;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            SceneRecord r = Find(scene.handle);
            if (r == null) throw new ArgumentException("Scene to unload is invalid");
            if (r.unloading) return null;
            int loaded = 0;
            foreach (SceneRecord s in s_Scenes) if (s.isLoaded && !s.unloading) loaded++;
            if (loaded <= 1 && r.isLoaded)
            {
                Debug.LogError("Unloading the last loaded scene " + r.name + "(build index: " + r.buildIndex + "), is not supported. Please use SceneManager.LoadScene()/EditorSceneManager.OpenScene() to switch to another scene.");
                return null;
            }
            r.unloading = true;
            AsyncOperation op = new AsyncOperation();
            MainThreadDispatcher.EnsureRunner();
            MainThreadDispatcher.Post(() =>
            {
                Unload(r);
                op.MarkDone();
            });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            Scene s = GetSceneByName(sceneName);
            if (!s.IsValid()) throw new ArgumentException("Scene to unload is invalid");
            return UnloadSceneAsync(s);
        }

        /// <summary>Forgets every scene (for EngineLoop.Reset between tests); no events are raised.</summary>
        internal static void ResetState()
        {
            s_Scenes.Clear();
            s_BuildIndices.Clear();
            s_Active = null;
        }

        // ---- internals ----

        private static SceneRecord BeginLoad(string sceneName)
        {
            if (string.IsNullOrEmpty(sceneName)) throw new ArgumentException("Scene name is null or empty");
            MainThreadDispatcher.EnsureRunner();
            int buildIndex;
            // Any non-empty name loads here. The first request for a name gives it the next free
            // build index (0, 1, 2 in order of first use). Unity refuses a scene that is not
            // listed in the build settings and takes build indices and paths from that list.
            if (!s_BuildIndices.TryGetValue(sceneName, out buildIndex))
            {
                buildIndex = s_BuildIndices.Count;
                s_BuildIndices[sceneName] = buildIndex;
            }
            SceneRecord r = new SceneRecord
            {
                handle = ++s_NextHandle,
                name = sceneName,
                path = "Assets/Scenes/" + sceneName + ".unity",
                buildIndex = buildIndex,
                isLoaded = false
            };
            s_Scenes.Add(r);
            return r;
        }

        private static void CompleteLoad(SceneRecord r, LoadSceneMode mode, AsyncOperation op)
        {
            if (!s_Scenes.Contains(r)) return;
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneRecord other in s_Scenes.ToArray())
                {
                    if (other != r && (other.isLoaded || other.unloading)) Unload(other);
                }
            }
            r.isLoaded = true;
            if (mode == LoadSceneMode.Single || s_Active == null) ChangeActive(r);
            UnityAction<Scene, LoadSceneMode> loaded = sceneLoaded;
            if (loaded != null) loaded(new Scene(r.handle), mode);
            if (op != null) op.MarkDone();
        }

        private static void Unload(SceneRecord r)
        {
            if (!s_Scenes.Contains(r)) return;
            Scene scene = new Scene(r.handle);
            foreach (Object o in Object.FindObjectsOfType(typeof(GameObject), true))
            {
                GameObject go = (GameObject)o;
                if (go.transform.parent == null && go.scene == scene && !go.m_DontDestroyOnLoad) Object.Destroy(go);
            }
            r.isLoaded = false;
            if (s_Active == r)
            {
                SceneRecord next = null;
                foreach (SceneRecord s in s_Scenes) if (s != r && s.isLoaded) { next = s; break; }
                ChangeActive(next);
            }
            UnityAction<Scene> unloaded = sceneUnloaded;
            if (unloaded != null) unloaded(scene);
            s_Scenes.Remove(r);
        }

        private static void ChangeActive(SceneRecord r)
        {
            if (s_Active == r) return;
            Scene previous = s_Active != null ? new Scene(s_Active.handle) : new Scene();
            s_Active = r;
            UnityAction<Scene, Scene> changed = activeSceneChanged;
            if (changed != null) changed(previous, r != null ? new Scene(r.handle) : new Scene());
        }
    }
}
