// Stand-in for the Unity engine (UnityEngine): the frame loop that Unity's player runs, driven here by the start
// and the tests. This class is the stand-in's own (Unity has no such class).
//
//   EngineLoop.SetDataFolder(string root)    sets Application.dataPath (<root>/Data), streamingAssetsPath
//                                            (<root>/Data/StreamingAssets), persistentDataPath (<root>/persistent),
//                                            temporaryCachePath (<root>/cache) and creates the folders.
//   EngineLoop.Step(float deltaSeconds)      runs one frame: Time advances (delta * timeScale); Start for scripts
//                                            not started yet; FixedUpdate for each fixed step due (then
//                                            WaitForFixedUpdate coroutines); Start for scripts made meanwhile;
//                                            Update; the OnFrame hooks; coroutines waiting on null /
//                                            WaitForSeconds / polled conditions; LateUpdate; WaitForEndOfFrame
//                                            coroutines; the Destroy calls due; a pending Application.Quit().
//                                            While it runs, the thread's SynchronizationContext is Unity's
//                                            (UnitySynchronizationContext): awaits begun in the frame resume in a
//                                            later frame, after Update.
//                                            Does nothing once IsQuitting.
//   EngineLoop.RunFrames(int frames, float deltaSeconds)       Step `frames` times (stops early when quitting).
//   EngineLoop.RunUntil(Func<bool> condition, float maxSeconds, float deltaSeconds = 1/60f)
//                                            Steps until condition() is true (checked before each frame), the game
//                                            quits, or maxSeconds of unscaled frame time passed; returns condition().
//   EngineLoop.IsQuitting                    true once Application.Quit() went through (no wantsToQuit refused).
//   EngineLoop.Reset()                       for tests: destroys every object (OnDisable/OnDestroy run), drops
//                                            coroutines and pending destroys, sets Time back to 0 and the quit state
//                                            back. Keeps the data folder, the OnFrame hooks and Application's events.
//   EngineLoop.OnFrame                       event other stand-ins hook into; raised every frame after Update.
//   EngineLoop.SetFocus(bool focused)        sets Application.isFocused and sends OnApplicationFocus(bool).
//   EngineLoop.RunRuntimeInitializeMethods(params Assembly[] assemblies)
//                                            calls the static [RuntimeInitializeOnLoadMethod] methods, as the player
//                                            does at start (BeforeSceneLoad ones first).
//   EngineLoop.LogToConsole                  Debug.Log* also writes to the console (default true).
//   EngineLoop.OpenedUrls                    what Application.OpenURL was asked to open.
//   EngineLoop.LiveGameObjects()             every GameObject not destroyed (for other stand-ins, e.g. Resources).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine.StandIn
{
    public static class EngineLoop
    {
        private static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();
        private static int s_DeadObjects;
        private static bool s_QuitRequested;
        private static bool s_InStep;

        /// <summary>True while a frame runs (false between frames, where tests and the start act).</summary>
        internal static bool InStep { get { return s_InStep; } }
        private static float s_FixedAccumulator;
        private static string s_Root;

        public static readonly List<string> OpenedUrls = new List<string>();

        public static event Action OnFrame;

        public static bool LogToConsole { get; set; } = true;

        public static bool IsQuitting { get; private set; }

        // ---- data folder ----

        public static void SetDataFolder(string root)
        {
            s_Root = Path.GetFullPath(root);
            Directory.CreateDirectory(DataPath);
            Directory.CreateDirectory(StreamingAssetsPath);
            Directory.CreateDirectory(PersistentDataPath);
            Directory.CreateDirectory(TemporaryCachePath);
        }

        private static string Root
        {
            get
            {
                if (s_Root == null) SetDataFolder(Path.Combine(AppContext.BaseDirectory, "GameData"));
                return s_Root;
            }
        }

        internal static string DataPath { get { return Path.Combine(Root, "Data"); } }
        internal static string StreamingAssetsPath { get { return Path.Combine(Root, "Data", "StreamingAssets"); } }
        internal static string PersistentDataPath { get { return Path.Combine(Root, "persistent"); } }
        internal static string TemporaryCachePath { get { return Path.Combine(Root, "cache"); } }

        // ---- registry ----

        internal static void Register(GameObject go)
        {
            s_GameObjects.Add(go);
        }

        internal static void Unregister(GameObject go)
        {
            s_DeadObjects++;
        }

        internal static void RegisterBehaviour(MonoBehaviour mb)
        {
            if (mb.m_Registered) return;
            mb.m_Registered = true;
            s_Behaviours.Add(mb);
        }

        internal static SceneManagement.Scene SceneForNewObjects()
        {
            return SceneManagement.SceneManager.GetActiveScene();
        }

        public static IEnumerable<GameObject> LiveGameObjects()
        {
            int count = s_GameObjects.Count;
            for (int i = 0; i < count && i < s_GameObjects.Count; i++)
            {
                GameObject go = s_GameObjects[i];
                if (!go.m_Destroyed) yield return go;
            }
        }

        internal static int RootIndex(GameObject go)
        {
            int index = 0;
            foreach (GameObject g in s_GameObjects)
            {
                if (g.m_Destroyed || g.m_Transform.m_Parent != null) continue;
                if (ReferenceEquals(g, go)) return index;
                index++;
            }
            return 0;
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            s_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        // ---- frame loop ----

        public static void Step(float deltaSeconds)
        {
            if (IsQuitting || s_InStep) return;
            s_InStep = true;
            System.Threading.SynchronizationContext previousContext = UnitySynchronizationContext.Enter();
            try
            {
                Time.Advance(deltaSeconds);
                RunPendingStarts();

                s_FixedAccumulator += Time.s_DeltaTime;
                int fixedSteps = 0;
                // At most 10 fixed steps run per frame, and once that cap is hit the leftover time
                // is dropped; Unity instead bounds the catch-up through Time.maximumDeltaTime.
                while (s_FixedAccumulator >= Time.fixedDeltaTime && fixedSteps < 10)
                {
                    s_FixedAccumulator -= Time.fixedDeltaTime;
                    fixedSteps++;
                    Time.s_InFixedStep = true;
                    try
                    {
                        CallOnAll("FixedUpdate");
                    }
                    finally
                    {
                        Time.s_InFixedStep = false;
                    }
                    CoroutineScheduler.RunFixedPhase();
                }
                if (fixedSteps == 10) s_FixedAccumulator = 0f;

                RunPendingStarts();
                CallOnAll("Update");
                RaiseOnFrame();
                CoroutineScheduler.RunUpdatePhase();
                CallOnAll("LateUpdate");
                CoroutineScheduler.RunEndOfFramePhase();
                RunPendingDestroys();
                if (s_QuitRequested) ProcessQuit();
                Compact();
            }
            finally
            {
                s_InStep = false;
                System.Threading.SynchronizationContext.SetSynchronizationContext(previousContext);
            }
        }

        public static void RunFrames(int frames, float deltaSeconds)
        {
            for (int i = 0; i < frames && !IsQuitting; i++) Step(deltaSeconds);
        }

        public static bool RunUntil(Func<bool> condition, float maxSeconds, float deltaSeconds = 1f / 60f)
        {
            float elapsed = 0f;
            while (!condition())
            {
                if (IsQuitting || elapsed >= maxSeconds) return condition();
                Step(deltaSeconds);
                elapsed += deltaSeconds;
            }
            return true;
        }

        private static void RaiseOnFrame()
        {
            Action hooks = OnFrame;
            if (hooks == null) return;
            foreach (Action h in hooks.GetInvocationList())
            {
                try
                {
                    h();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private static void RunPendingStarts()
        {
            bool again = true;
            int rounds = 0;
            while (again && rounds++ < 100)
            {
                again = false;
                int count = s_Behaviours.Count;
                for (int i = 0; i < count; i++)
                {
                    MonoBehaviour mb = s_Behaviours[i];
                    if (mb.m_Started || mb.m_Destroyed || !mb.m_Awoken || !mb.m_EnableCalled) continue;
                    if (!mb.isActiveAndEnabled) continue;
                    LifeCycle.CallStart(mb);
                }
                for (int i = count; i < s_Behaviours.Count; i++)
                {
                    MonoBehaviour mb = s_Behaviours[i];
                    if (!mb.m_Started && mb.m_Awoken && mb.m_EnableCalled) again = true;
                }
            }
        }

        /// <summary>Calls the message on every started, enabled, active script that has it.</summary>
        private static void CallOnAll(string message)
        {
            int count = s_Behaviours.Count;
            for (int i = 0; i < count; i++)
            {
                MonoBehaviour mb = s_Behaviours[i];
                if (mb.m_Destroyed || !mb.m_EnableCalled || !mb.m_Started) continue;
                if (!MessageCache.Has(mb, message) || !mb.isActiveAndEnabled) continue;
                MessageCache.Send(mb, message);
            }
        }

        private static void RunPendingDestroys()
        {
            int guard = 0;
            while (s_PendingDestroy.Count > 0 && guard++ < 100)
            {
                float now = Time.time;
                List<KeyValuePair<Object, float>> due = new List<KeyValuePair<Object, float>>();
                for (int i = s_PendingDestroy.Count - 1; i >= 0; i--)
                {
                    if (s_PendingDestroy[i].Value <= now)
                    {
                        due.Add(s_PendingDestroy[i]);
                        s_PendingDestroy.RemoveAt(i);
                    }
                }
                if (due.Count == 0) return;
                due.Reverse();
                foreach (KeyValuePair<Object, float> entry in due)
                {
                    if (entry.Key.m_Destroyed) continue;
                    try
                    {
                        entry.Key.DestroyNow();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        private static void Compact()
        {
            if (s_DeadObjects > 0)
            {
                s_GameObjects.RemoveAll(g => g.m_Destroyed);
                s_DeadObjects = 0;
            }
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            CoroutineScheduler.Compact();
        }

        // ---- quitting, focus ----

        internal static void RequestQuit()
        {
            s_QuitRequested = true;
        }

        private static void ProcessQuit()
        {
            s_QuitRequested = false;
            if (!Application.AskWantsToQuit()) return;
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (mb.m_Destroyed || !mb.m_Awoken || mb.m_GameObject == null || !mb.m_GameObject.activeInHierarchy) continue;
                MessageCache.Send(mb, "OnApplicationQuit");
            }
            Application.RaiseQuitting();
            IsQuitting = true;
            DestroyAll();
        }

        public static void SetFocus(bool focused)
        {
            Application.s_Focused = focused;
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (mb.m_Destroyed || !mb.m_Awoken || mb.m_GameObject == null || !mb.m_GameObject.activeInHierarchy) continue;
                MessageCache.Send(mb, "OnApplicationFocus", focused);
            }
        }

        // ---- start-up, reset ----

        public static void RunRuntimeInitializeMethods(params Assembly[] assemblies)
        {
            List<KeyValuePair<MethodInfo, RuntimeInitializeLoadType>> methods = new List<KeyValuePair<MethodInfo, RuntimeInitializeLoadType>>();
            foreach (Assembly assembly in assemblies)
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = Array.FindAll(e.Types, t => t != null);
                }
                foreach (Type t in types)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        RuntimeInitializeOnLoadMethodAttribute a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (a == null || m.GetParameters().Length != 0 || m.ContainsGenericParameters) continue;
                        methods.Add(new KeyValuePair<MethodInfo, RuntimeInitializeLoadType>(m, a.loadType));
                    }
                }
            }
            // Every load type runs in this one call, sorted by phase, so AfterSceneLoad methods
            // run straight after the others; in a Unity player they run only once the first scene
            // has loaded and its objects have been awoken.
            methods.Sort((x, y) => Order(x.Value).CompareTo(Order(y.Value)));
            foreach (KeyValuePair<MethodInfo, RuntimeInitializeLoadType> entry in methods)
            {
                MessageCache.Invoke(null, entry.Key, null);
            }
        }

        private static int Order(RuntimeInitializeLoadType t)
        {
            switch (t)
            {
                case RuntimeInitializeLoadType.SubsystemRegistration: return 0;
                case RuntimeInitializeLoadType.AfterAssembliesLoaded: return 1;
                case RuntimeInitializeLoadType.BeforeSplashScreen: return 2;
                case RuntimeInitializeLoadType.BeforeSceneLoad: return 3;
                default: return 4;
            }
        }

        public static void Reset()
        {
            DestroyAll();
            s_PendingDestroy.Clear();
            CoroutineScheduler.Clear();
            s_GameObjects.Clear();
            s_Behaviours.Clear();
            s_DeadObjects = 0;
            s_QuitRequested = false;
            s_FixedAccumulator = 0f;
            IsQuitting = false;
            Application.s_Focused = true;
            lock (OpenedUrls) OpenedUrls.Clear();
            Time.Reset();
            UnityEngine.SceneManagement.SceneManager.ResetState();
            MainThreadDispatcher.Clear();
        }

        private static void DestroyAll()
        {
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                if (go.m_Destroyed || go.m_Transform.m_Parent != null) continue;
                try
                {
                    go.DestroyNow();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                if (go.m_Destroyed) continue;
                try
                {
                    go.DestroyNow();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            s_GameObjects.RemoveAll(g => g.m_Destroyed);
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
        }
    }
}
