// The start: a console program that does Unity's part for the game and no more. Unity's player would set up its
// data folders, run the [RuntimeInitializeOnLoadMethod] methods, load the first scene ("start") and run the
// objects in it; here the start does that with the engine stand-in, runs the backend stand-in on loopback, and
// prints the game's log (Debug.Log goes to the console).
//
//   dotnet run --project start -- [LINK] [--seconds N] [--data FOLDER] [-sharecode CODE]
//
// --seconds N   stop after N seconds of running (default: run until the game calls Application.Quit or Ctrl+C).
// --data DIR    the engine's data folder (persistent data, streaming assets, resources); default GameData under
//               the working folder.
// Every argument also reaches the game as it is, through Environment.GetCommandLineArgs(): AppManager tries the
// first argument as a deep link and takes "-sharecode CODE" from anywhere; it ignores the start's own options.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using LansaLix;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Debug = UnityEngine.Debug;

namespace Start
{
    internal static class Program
    {
        private const float FrameSeconds = 1f / 60f;

        /// <summary>
        /// The objects of the first scene, in the order their Awake runs. AppManager comes first: its Awake reads
        /// the build number and the environment config and makes the platform services that the managers' Start
        /// methods use. The managers are the ones that register with DepInjector and that the boot (AppManager,
        /// AnalyticsManager) and the main menu (MainMenuScreen, LoadingScreen) reach, with what they map in turn.
        /// Left out for want of content: the screens (LoadingScreen included), StoryManager (the Ink master story),
        /// RichPresenceManager (its presence states; without them it throws inside other managers' DepInjector
        /// registration), and the battle managers (CardManager, CombatManager ...) of the game scene.
        /// </summary>
        private static readonly Type[][] BootObjects =
        {
            new[] { typeof(AppManager) },
            new[] { typeof(SaveManager) },
            new[] { typeof(PreferencesManager) },
            new[] { typeof(GameStateManager) },
            new[] { typeof(ScreenManager) },
            new[] { typeof(AssetLoadingManager) },
            // SoundManager plays through the CoreAudioSystem on its own object.
            new[] { typeof(LansaLix.Audio.CoreAudioSystem), typeof(SoundManager) },
            new[] { typeof(InputManager) },
            new[] { typeof(LanguageManager) },
            new[] { typeof(GraphicsSettingsManager) },
            new[] { typeof(AnalyticsManager) },
            new[] { typeof(RunHistoryManager) },
            new[] { typeof(FileCacheManager) },
            new[] { typeof(AchievementManager) },
            new[] { typeof(DiscordManager) },
            new[] { typeof(PubSubManager) },
            new[] { typeof(BattleModeManager) },
        };

        private static int Main(string[] args)
        {
            float seconds = float.PositiveInfinity;
            string dataFolder = Path.Combine(Directory.GetCurrentDirectory(), "GameData");
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--seconds" && i + 1 < args.Length)
                {
                    if (!float.TryParse(args[++i], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) || seconds < 0f)
                    {
                        Console.Error.WriteLine("--seconds needs a number of seconds, got " + args[i]);
                        return 2;
                    }
                }
                else if (args[i] == "--data" && i + 1 < args.Length)
                {
                    dataFolder = args[++i];
                }
            }

            EngineLoop.LogToConsole = true;
            EngineLoop.SetDataFolder(dataFolder);
            Say("data folder " + Path.GetFullPath(dataFolder));
            try
            {
                List<GameObject> bootObjects = Boot();
                Say("deep link after Awake: " + Describe(AppManager.DeepLinkData));
                Run(seconds, bootObjects);
            }
            finally
            {
                BackendStandIn.Stop();
            }
            return 0;
        }

        private static bool s_RuntimeInitialized;

        /// <summary>
        /// What the player does before the first frame, in the data folder already set: the build number, the
        /// backend stand-in with EnvironmentConfig.json pointing at it, the [RuntimeInitializeOnLoadMethod]
        /// methods (once a process), the first scene and its objects. The tests boot through this too.
        /// </summary>
        internal static List<GameObject> Boot()
        {
            WriteBuildNumber();

            string backendUrl = BackendStandIn.Start();
            string configPath = BackendStandIn.WriteEnvironmentConfig(Application.streamingAssetsPath);
            Say("backend stand-in running at " + backendUrl + ", " + configPath + " points the game at it");

            if (!s_RuntimeInitialized)
            {
                EngineLoop.RunRuntimeInitializeMethods(typeof(AppManager).Assembly);
                s_RuntimeInitialized = true;
            }

            // The player opens the first scene before its objects wake.
            SceneManager.LoadScene("start", LoadSceneMode.Single);
            EngineLoop.Step(0f);

            return CreateBootObjects();
        }

        private static void Say(string text)
        {
            Console.WriteLine("[start] " + text);
        }

        /// <summary>
        /// AppManager.LoadBuildNumber reads Resources "build_number": it is the start's own version.
        /// </summary>
        private static void WriteBuildNumber()
        {
            string resources = Path.Combine(Application.dataPath, "Resources");
            Directory.CreateDirectory(resources);
            File.WriteAllText(Path.Combine(resources, "build_number.txt"), typeof(Program).Assembly.GetName().Version.ToString());
        }

        /// <summary>
        /// Makes the scene's objects as a scene load does: every object exists, with its fields as Unity's
        /// serializer leaves them, before the first Awake; Awake/OnEnable then run object by object when it is
        /// activated, and Start runs for all of them in the first frame. The managers live across scene loads,
        /// like the cross-scene systems AppManager keeps.
        /// </summary>
        private static List<GameObject> CreateBootObjects()
        {
            var objects = new List<GameObject>();
            foreach (Type[] components in BootObjects)
            {
                var go = new GameObject(components[components.Length - 1].Name);
                go.SetActive(false);
                foreach (Type type in components)
                {
                    Component component = go.AddComponent(type);
                    SerializedDefaults.Fill(component);
                }
                objects.Add(go);
            }

            // Game content lives in asset files that are not part of the code; SaveManager is handed an empty
            // AllGameData so that its Start (SubtypeManager.Initialize) finds the data objects it reads.
            SerializedDefaults.Set(objects[1].GetComponent<SaveManager>(), "allGameData", EmptyContent.AllGameData());

            foreach (GameObject go in objects)
            {
                if (go.GetComponent<AppManager>() == null)
                {
                    UnityEngine.Object.DontDestroyOnLoad(go);
                }
                go.SetActive(true);
            }
            return objects;
        }

        /// <summary>
        /// Steps frames in real time, so that the backend's answers arrive while the game waits for them, until
        /// the game quits or the time is up; then closes the game as closing its window would.
        /// </summary>
        private static void Run(float seconds, List<GameObject> bootObjects)
        {
            // Ctrl+C closes the game like its window's close button; a second one ends the process.
            bool interrupted = false;
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = !interrupted;
                interrupted = true;
            };

            Stopwatch clock = Stopwatch.StartNew();
            double last = 0;
            while (!EngineLoop.IsQuitting && !interrupted && clock.Elapsed.TotalSeconds < seconds)
            {
                double now = clock.Elapsed.TotalSeconds;
                EngineLoop.Step((float)Math.Min(now - last, 0.1));
                last = now;
                double spare = FrameSeconds - (clock.Elapsed.TotalSeconds - now);
                if (spare > 0)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(spare));
                }
            }
            if (EngineLoop.IsQuitting)
            {
                Say("the game quit after " + clock.Elapsed.TotalSeconds.ToString("0.0", CultureInfo.InvariantCulture) + " s");
                Report(bootObjects);
                return;
            }
            Say(interrupted ? "interrupted" : seconds.ToString(CultureInfo.InvariantCulture) + " s passed");
            Report(bootObjects);
            Say("closing the game");
            Application.Quit();
            EngineLoop.Step(FrameSeconds);
        }

        private static string Describe(DeepLinkData link)
        {
            if (link == null)
            {
                return "none";
            }
            return link.LinkType + (string.IsNullOrEmpty(link.Sharecode) ? "" : ", share code " + link.Sharecode) + (string.IsNullOrEmpty(link.RunId) ? "" : ", run " + link.RunId);
        }

        /// <summary>
        /// Where the boot got to: the game's state that the boot sets, how each boot object is wired to the
        /// others (its fields that hold a DepInjector provider), and what reached the backend stand-in.
        /// </summary>
        private static void Report(List<GameObject> bootObjects)
        {
            Say("build number " + AppManager.BuildNumber + ", platform " + (AppManager.PlatformServices == null ? "none" : AppManager.PlatformServices.GetPlatformName() + " player " + AppManager.PlatformServices.GetPlayerUniquePlatformID()));
            Say("environment " + (AppManager.EnvironmentConfig == null ? "not read" : AppManager.EnvironmentConfig.Environment + ", api root " + AppManager.EnvironmentConfig.ApiRoot));
            Say("deep link " + Describe(AppManager.DeepLinkData));
            Say("authorization token " + (string.IsNullOrEmpty(HadesNetworkCaller.AuthorizationToken) ? "none" : "received") + ", start-up data " + (AppManager.StartUpData == null ? "not received" : "received"));

            var components = new List<Component>();
            foreach (GameObject go in bootObjects)
            {
                components.AddRange(go.GetComponents<MonoBehaviour>());
            }
            if (AppManager.PlatformServices is Component platform)
            {
                components.Add(platform);
            }
            foreach (Component component in components)
            {
                if (component == null)
                {
                    Say(component.GetType().Name + ": destroyed");
                    continue;
                }
                var links = new List<string>();
                for (Type t = component.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!typeof(IProvider).IsAssignableFrom(field.FieldType) && field.FieldType != typeof(IPlatformServices))
                        {
                            continue;
                        }
                        object value = field.GetValue(field.IsStatic ? null : component);
                        if (ReferenceEquals(value, component))
                        {
                            continue;
                        }
                        bool set = value != null && !(value is UnityEngine.Object o && o == null);
                        links.Add(field.Name + (set ? "=" + value.GetType().Name : "=none"));
                    }
                }
                Say(component.GetType().Name + (links.Count == 0 ? "" : ": " + string.Join(", ", links)));
            }

            foreach (BackendStandIn.ReceivedRequest request in BackendStandIn.Requests)
            {
                Say("backend got " + request.Method + " " + request.Path + request.Query + " -> " + request.Status);
            }
            foreach (BackendStandIn.AnalyticsEvent e in BackendStandIn.AnalyticsEvents)
            {
                Say("backend got analytics event " + e.Name + " from " + e.DistinctId);
            }
        }
    }

    /// <summary>
    /// Game content as an empty project would have it: the data objects the boot reads, with nothing in them.
    /// </summary>
    internal static class EmptyContent
    {
        public static AllGameData AllGameData()
        {
            SubtypeManager subtypes = Make<SubtypeManager>();
            BalanceData balance = Make<BalanceData>();
            SerializedDefaults.Set(balance, "subtypesData", subtypes);
            AllGameData all = Make<AllGameData>();
            SerializedDefaults.Set(all, "balanceData", balance);
            return all;
        }

        private static T Make<T>() where T : ScriptableObject
        {
            T asset = ScriptableObject.CreateInstance<T>();
            asset.name = typeof(T).Name;
            SerializedDefaults.Fill(asset);
            return asset;
        }
    }

    /// <summary>
    /// What Unity's serializer gives the fields of an object the scene (or asset) holds no values for: serialized
    /// strings are empty, not null; serialized lists and arrays are empty; fields of [Serializable] classes hold an
    /// instance (to Unity's depth limit); references to engine objects stay null. Then OnAfterDeserialize.
    /// </summary>
    internal static class SerializedDefaults
    {
        private const int MaxDepth = 7;
        private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static void Fill(object target)
        {
            FillFields(target, 0);
            if (target is ISerializationCallbackReceiver receiver)
            {
                receiver.OnAfterDeserialize();
            }
        }

        /// <summary>Sets a serialized field, as a reference set in the scene would be.</summary>
        public static void Set(object target, string fieldName, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(fieldName, Fields);
                if (field != null)
                {
                    field.SetValue(target, value);
                    return;
                }
            }
            throw new MissingFieldException(target.GetType().Name, fieldName);
        }

        private static void FillFields(object target, int depth)
        {
            for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(Fields))
                {
                    if (!IsSerialized(field))
                    {
                        continue;
                    }
                    Type type = field.FieldType;
                    object value = field.GetValue(target);
                    if (value == null)
                    {
                        value = DefaultValue(type, depth);
                        if (value != null)
                        {
                            field.SetValue(target, value);
                        }
                    }
                    else if (IsPlainData(type) && depth < MaxDepth)
                    {
                        // A struct comes back boxed: fill the copy and put it back.
                        FillFields(value, depth + 1);
                        if (type.IsValueType)
                        {
                            field.SetValue(target, value);
                        }
                    }
                }
            }
        }

        private static object DefaultValue(Type type, int depth)
        {
            if (type == typeof(string))
            {
                return string.Empty;
            }
            if (type.IsArray)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Activator.CreateInstance(type);
            }
            if (IsPlainData(type) && !type.IsValueType && depth < MaxDepth && type.GetConstructor(Type.EmptyTypes) != null)
            {
                object instance = Activator.CreateInstance(type);
                FillFields(instance, depth + 1);
                return instance;
            }
            return null;
        }

        private static bool IsSerialized(FieldInfo field)
        {
            if (field.IsInitOnly || field.IsLiteral || field.IsNotSerialized)
            {
                return false;
            }
            if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)
            {
                return false;
            }
            return IsSerializableType(field.FieldType);
        }

        private static bool IsSerializableType(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(UnityEngine.Object).IsAssignableFrom(type))
            {
                return true;
            }
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 && IsSerializableType(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializableType(type.GetGenericArguments()[0]);
            }
            return IsPlainData(type);
        }

        /// <summary>A [Serializable] class or struct of the game's (not an engine object, not a System type).</summary>
        private static bool IsPlainData(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type.IsPointer || type.IsByRef || type.IsAbstract || type.IsInterface)
            {
                return false;
            }
            if (typeof(UnityEngine.Object).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(type) || type == typeof(string))
            {
                return false;
            }
            if (type.Namespace != null && type.Namespace.StartsWith("System", StringComparison.Ordinal))
            {
                return false;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return false;
            }
            return type.IsDefined(typeof(SerializableAttribute), false);
        }
    }
}
