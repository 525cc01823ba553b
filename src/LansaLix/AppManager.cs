/*
 * Boots the application as a single persistent object. Awake keeps only the first instance, then
 * opens a timestamped log, logs build and hardware details, loads the environment config, creates
 * the platform services object, spawns cross-scene prefabs and collects any deep link from a
 * temp-folder file or the command line, in that order. Start then tracks a boot event, registers
 * with DepInjector, starts a repeating native check and waits for an authorization token before it
 * requests startup data; that data is published through a static property and a signal. Most state
 * is static, so other code can read the platform services, deep link, build number and startup
 * data without a reference. Exceptions logged by Unity go to a rate-limited error report, which
 * attaches the log and the active save file.
 */
using DG.Tweening;
using LansaLix;
using LansaLix.Analytics;
using LansaLix.Logging;
using LansaLix.Networking;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Tayx.Graphy;
using Tayx.Graphy.Utils;
using UnityEngine;
using UnityEngine.AddressableAssets;
using static LansaLix.CrossScenePrefabList;
using Debug = UnityEngine.Debug;
using SystemInfo = UnityEngine.SystemInfo;

namespace LansaLix
{
    /// <summary>
    /// Implements IClient so that DepInjector can hand it the SaveManager provider through
    /// NewProviderAvailable.
    /// </summary>
    public class AppManager : MonoBehaviour, IClient
    {
        #region Member Variables
        [SerializeField]
        [Tooltip("Prefabs in this list will be automatically spawned into the level on Awake()")]
        private CrossScenePrefabList _crossScenePrefabs;

        /// <summary>
        /// Objects kept alive across scene loads. NonSerialized means the list is not saved with
        /// the component and starts empty on each run.
        /// </summary>
        [NonSerialized]
        private List<GameObject> _crossSceneInstances = new List<GameObject>(10);

        /// <summary>
        /// Set by the first Awake. Any later AppManager destroys its own GameObject, so only one
        /// instance runs the setup.
        /// </summary>
        private static AppManager _instance = null;

        /// <summary>
        /// Filled and cleared through DepInjector callbacks. It stays null until a SaveManager
        /// provider is mapped, and error reports are dropped while it is null.
        /// </summary>
        private static SaveManager _saveManager;

        public static PlayerStatsManager PlayerStatsManager = new PlayerStatsManager();

        /// <summary>
        /// The earliest time another error report may be sent. MinValue lets the first report
        /// through at once.
        /// </summary>
        private static DateTime _whenNextErrorReportAllowed = DateTime.MinValue;
        /// <summary>
        /// Minutes added to the current time each time a report passes the check. Reports that
        /// arrive inside this window are discarded, not queued.
        /// </summary>
        private static int _errorReportCooldownMinutes = 5;
        #endregion

        #region Properties

        /// <summary>
        /// Null until LoadEnvironmentConfig runs during Awake.
        /// </summary>
        public static EnvironmentConfig EnvironmentConfig { get; private set; }

        /// <summary>
        /// The build number that's set at build time. We save this separately so we don't have to
        /// constantly load it from the asset bundle
        /// </summary>
        public static string BuildNumber { get; private set; } = "-1";

        /// <summary>
        /// Null until the startup request's callback runs. Code that needs it should listen to
        /// StartUpDataReceivedSignal rather than read it at start.
        /// </summary>
        public static StartUpData StartUpData { get; private set; }

        /// <summary>
        /// Replaced as a whole by ReadDeepLinkFile and then by ParseCommandLine, so the later
        /// source wins. A fresh instance has link type Invalid, the enum's zero value.
        /// </summary>
        public static DeepLinkData DeepLinkData { get; set; } = new DeepLinkData();

        [SerializeField]
        private GameObject _performanceGraphPrefab;

        /// <summary>
        /// Dispatched after StartUpData has been assigned, each time a startup response arrives.
        /// </summary>
        public static Signal StartUpDataReceivedSignal = new Signal();

        /// <summary>
        /// Whether the ss_id callback should be sent.
        /// </summary>
        public static bool ShouldSetSsId { get; private set; }

        /// <summary>
        /// Assigned in Awake. Update, SendErrorTracking and
        /// CrossScenePrefabList.ShouldInstantiatePrefab dereference it, so none of them may run
        /// before Awake.
        /// </summary>
        public static IPlatformServices PlatformServices { get; private set; }

        #endregion

        #region Methods

        #region Startup

        /// <summary>
        /// For each entry the platform allows, this reuses a scene object that has the prefab's
        /// name or instantiates a new one, so a copy already present is not duplicated.
        /// </summary>
        protected virtual void AllocateSystems()
        {
            DontDestroyOnLoad(this);

            if (_crossScenePrefabs != null)
            {
                foreach (PrefabItem entry in _crossScenePrefabs.toList)
                {
                    if (_crossScenePrefabs.ShouldInstantiatePrefab(entry))
                    {
                        // GameObject.Find matches by name and only sees active objects, so this
                        // reuse depends on the rename below.
                        GameObject obj = GameObject.Find(entry.prefab.name);

                        if (obj == null)
                        {
                            obj = GameObject.Instantiate(entry.prefab);
                            // Instantiate appends "(Clone)" to the name. Resetting the name keeps
                            // later name lookups matching.
                            obj.name = entry.prefab.name;
                        }

                        _crossSceneInstances.Add(obj);
                        DontDestroyOnLoad(obj);
                    }
                }
            }
        }

        protected virtual void DeallocateSystems()
        {
        }

        /// <summary>
        /// Called from Start. Registering with DepInjector is what lets it deliver providers,
        /// including the SaveManager, to NewProviderAvailable.
        /// </summary>
        protected virtual void InitializeSystems()
        {
            LogBlackScreenTrace(ScreenName.Loading, "AppManager.InitializeSystems");
            DepInjector.AddClient(this);

            // Runs for this object's lifetime and repeats every 5 seconds.
            StartCoroutine(CheckFlux());

            LogBlackScreenTrace(ScreenName.Loading, "AppManager.InitializeSystems 2");
        }

        private IEnumerator DelayedGraphySetup()
        {
            yield return null;  // https://forum.unity.com/threads/camera-settarget-can-only-be-called-from-the-main-thread-whatever-that-means.965754/

            GraphyManager.Instance.AudioListener = GetComponent<AudioListener>();
            GraphyManager.Instance.SetPreset(GraphyManager.ModulePreset.FPS_FULL_RAM_FULL_AUDIO_FULL_ADVANCED_FULL);
            GraphyManager.Instance.Disable();
        }

        protected virtual void DeinitializeSystems()
        {
            DepInjector.RemoveClient(this);
        }

        /// <summary>
        /// Runs from OnDestroy: it unregisters from DepInjector before the deallocation hook.
        /// </summary>
        public virtual void Dispose()
        {
            DeinitializeSystems();
            DeallocateSystems();
        }

        public static void ResetDeepLinkData()
        {
            DeepLinkData = new DeepLinkData();
        }

        /// <summary>
        /// The Conditional attribute means calls to this method are compiled only when UNITY_EDITOR
        /// is defined.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        protected virtual void ParseEnvironmentEditorOnly()
        {
        }

        /// <summary>
        /// args[0] is the executable path, so only a length above 1 means there are real arguments.
        /// A valid deep link in args[1] wins and stops the parsing. Otherwise each "-sharecode X"
        /// pair, with the flag matched case-insensitively, sets a Challenge link, and if the pair
        /// repeats the last one wins. Example: "app.exe -ShareCode ABC" sets Sharecode to "ABC".
        /// </summary>
        protected virtual void ParseCommandLine()
        {
            string[] args = Environment.GetCommandLineArgs();
            if (args.Length > 1)
            {
                Log.Verbose(LogGroups.Gameplay, $"Command line arguments: {string.Join(" ", args)}");

                DeepLinkData deepLinkData = new DeepLinkData();
                if (DeepLinkParser.TryGetDeepLinkData(args[1], out deepLinkData))
                {
                    DeepLinkData = deepLinkData;
                    return;
                }

                for (int i = 0; i < args.Length; i++)
                {
                    string sharecode;
                    // The length check makes sure a value follows the flag. A trailing
                    // "-sharecode" is ignored.
                    if (args[i].ToLowerInvariant() == "-sharecode" && args.Length > i+1)
                    {
                        sharecode = args[i + 1];
                        DeepLinkData = new DeepLinkData() { LinkType = DeepLinkData.DeepLinkType.Challenge, Sharecode = sharecode };
                    }
                }
            }
        }

        /// <summary>
        /// Runs only on platforms that report deep link support. The native call writes a failure
        /// reason into a 2048-character buffer, so a non-empty buffer means failure. A thrown
        /// exception is logged instead of aborting Awake.
        /// </summary>
        private void RegisterMtLinkHandler()
        {
            if(PlatformServices.SupportsFeature(PlatformFeature.DeepLinks))
            {
                try
                {
                    StringBuilder outputMsg = new StringBuilder(2048);
                    HadesNativeWindowsUtil.RegisterUriSchemeMtLinkHandler(outputMsg, 2048);

                    if (outputMsg.Length > 0)
                    {
                        Log.Error(LogGroups.Engine, $"Failed to register deeplink handler. Reason: {outputMsg}");
                    }
                }
                catch(Exception e)
                {
                    Log.Error(LogGroups.Engine, $"Failed to register deeplink handler. Reason: {e}");
                }
            }
        }

        /// <summary>
        /// Reads at most one pending link file from the system temp folder. A null result, whether
        /// from no file, an unreadable file or an unparsable link, leaves DeepLinkData unchanged.
        /// </summary>
        private void ReadDeepLinkFile()
        {
            DeepLinkData deepLinkData = DeepLinkWatcher.PollDeepLinkFileOnce(System.IO.Path.GetTempPath());
            if (deepLinkData != null)
            {
                DeepLinkData = deepLinkData;
            }
        }

        private void InitDOTween()
        {
            // Reserves pools for 1000 tweeners and 500 sequences up front, so DOTween starts at
            // that size rather than growing during play.
            DOTween.SetTweensCapacity(1000, 500);
        }

        /// <summary>
        /// Subscribed in OnEnable. Only Exception-type messages are handled: each is logged with
        /// the coroutine callstack appended and passed to the rate-limited error report.
        /// </summary>
        protected virtual void LogMessageReceivedHandler(string logString, string stackTrace, LogType type)
        {
            if(type == LogType.Exception)
            {
                string msg = $"{logString}{Environment.NewLine}{stackTrace}{Environment.NewLine}CoroutineController callstack:{Environment.NewLine}{CoroutineController.CurrentExecuting}{Environment.NewLine}";
                Log.Error(LogGroups.Engine, msg);
                SendErrorTracking(msg);
            }
        }

        /// <summary>
        /// Loads only once, because "-1" marks the value as unset and any other value makes later
        /// calls return immediately. A missing resource yields "editor" or "unknown", and that also
        /// stops further attempts.
        /// </summary>
        public static void LoadBuildNumber()
        {
            if (BuildNumber == "-1")
            {
                var buildFile = Resources.Load<TextAsset>("build_number");
                if (buildFile != null)
                {
                    BuildNumber = buildFile.text;
                    SlackMessenger.BuildNumber = BuildNumber;
                    // The text has already been copied into a string, so the asset can be
                    // unloaded.
                    Resources.UnloadAsset(buildFile);
                }
                else
                {
                    BuildNumber = UnityEngine.Application.isEditor ? "editor" : "unknown";
                }
            }
        }

        /// <summary>
        /// Replaces the static config on every call.
        /// </summary>
        public static void LoadEnvironmentConfig(string configPath = "")
        {
            EnvironmentConfig = EnvironmentConfig.LoadFromFile(configPath);
        }

        #region IClient Implementation

        /// <summary>
        /// DepInjector calls this once per provider. MapProvider fills _saveManager by ref and
        /// returns true when this provider matched; player stats are then initialized with it and
        /// with the platform services.
        /// </summary>
        public void NewProviderAvailable(IProvider newProvider)
        {
            if(DepInjector.MapProvider(newProvider, ref _saveManager))
            {
                PlayerStatsManager.Initialize(_saveManager, AppManager.PlatformServices);
            }
        }

        public void NewProviderFullyInstalled(IProvider provider)
        {
        }

        /// <summary>
        /// Lets DepInjector unmap the removed provider from _saveManager by ref.
        /// </summary>
        public void ProviderRemoved(IProvider removeProvider)
        {
            DepInjector.UnmapProvider(removeProvider, ref _saveManager);
        }

        #endregion

        #endregion

        #region MonoBehaviour
        public virtual void Awake()
        {
            // The first instance wins. A later instance destroys its GameObject and returns before
            // touching any static state.
            if (_instance == null)
            {
                _instance = this;
            }
            else
            {
                Destroy(gameObject);
                return;
            }

            // This boot's log file, in the debug-logs folder under the persistent data; error reports and
            // feedback attach it.
            Log.LogPath = System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, "debug-logs", $"{DateTime.Now:yyyy-MM-dd-HH-mm-ss}.log");

            // Must come before the boot log line below, which prints BuildNumber.
            LoadBuildNumber();

            Log.Debug(LogGroups.Engine, $"Booting AppManager on build #{BuildNumber}");
            Log.Debug(LogGroups.Engine, $"OS: {SystemInfo.operatingSystem}");
            Log.Debug(LogGroups.Engine, $"System Language: {UnityEngine.Application.systemLanguage}");
            Log.Debug(LogGroups.Engine, $"CPU: {SystemInfo.processorType} - Cores: {SystemInfo.processorCount} - Freq: {SystemInfo.processorFrequency}");
            Log.Debug(LogGroups.Engine, $"System Memory: {SystemInfo.systemMemorySize}");
            Log.Debug(LogGroups.Engine, $"GPU: {SystemInfo.graphicsDeviceVendor} - {SystemInfo.graphicsDeviceName} - {SystemInfo.graphicsDeviceVersion} - Shader Level: {SystemInfo.graphicsShaderLevel} - Memory: {SystemInfo.graphicsMemorySize}");

            LoadEnvironmentConfig();

            // The platform component lives on its own persistent GameObject. PlatformServices must
            // be set here because the later steps of Awake, and Update, use it.
            GameObject platformObj = new GameObject("GogClientHades");
            DontDestroyOnLoad(platformObj);
            PlatformServices = platformObj.AddComponent<GogClientHades>();
            PlatformServices.InitializePlatform();

            // Run after save dir root is determined

            FileSystemUtils.LogFreeSpace(PlatformServices.SaveDir.GetRootDirectory());
            FileSystemUtils.LogAssemblyCsharpHash();
            // Must run after PlatformServices exists, because ShouldInstantiatePrefab asks it for
            // the platform restrictions.
            AllocateSystems();

            RegisterMtLinkHandler();
            ReadDeepLinkFile();

            // Runs after the file read, so a link passed as an argument overrides one found in the
            // temp folder.
            ParseCommandLine();

            InitDOTween();

            // Sends every Addressables asset bundle path through AssetLoadingManager before
            // loading.
            Addressables.ModifyAssetBundlePathFn = (path) => AssetLoadingManager.ModifyAssetBundlePath(path);
        }

        private void OnDestroy()
        {
            Dispose();
        }

        /// <summary>
        /// Runs after Awake. The DepInjector registration happens here, so _saveManager is still
        /// null throughout Awake.
        /// </summary>
        public virtual void Start()
        {
            LansaLix.Analytics.Analytics.Track("GameBoot", new AnalyticsProps(){
                { "Platform", new AnalyticsValueString(PlatformServices.GetPlatformName())}
            });

            InitializeSystems();

            StartCoroutine(GetStartUpData());
        }

        /// <summary>
        /// Gives the platform service its per-frame update.
        /// </summary>
        public virtual void Update()
        {
            PlatformServices.UpdatePlatform();
        }

        public virtual void OnApplicationFocus(bool focus)
        {
        }

        /// <summary>
        /// Pairs with OnEnable. Without removing the handler, the static event would keep calling
        /// this instance after it is disabled.
        /// </summary>
        private void OnDisable()
        {
            UnityEngine.Application.logMessageReceived -= LogMessageReceivedHandler;
        }

        private void OnEnable()
        {
            UnityEngine.Application.logMessageReceived += LogMessageReceivedHandler;

        }

        /// <summary>
        /// Formats the exception the same way LogMessageReceivedHandler does, with the coroutine
        /// callstack, and sends it through the same cooldown.
        /// </summary>
        public static void SendErrorTracking(Exception exception)
        {
            SendErrorTracking($"{exception.Message}{Environment.NewLine}{exception.StackTrace}{Environment.NewLine}CoroutineController callstack:{Environment.NewLine}{CoroutineController.CurrentExecuting}{Environment.NewLine}");
        }

        /// <summary>
        /// Does nothing when mod support is enabled. The cooldown window starts before the save
        /// manager check, so a report dropped for lack of a save manager still blocks others for 5
        /// minutes. Example: with reports at 10:00 and 10:03, only the first is processed and the
        /// next one allowed comes after 10:05.
        /// </summary>
        private static void SendErrorTracking(string errorText)
        {
            if (PlatformServices.IsModSupportEnabled())
                return;

            if (DateTime.Now < _whenNextErrorReportAllowed)
                return;

            _whenNextErrorReportAllowed = DateTime.Now.AddMinutes(_errorReportCooldownMinutes);

            ErrorTrackingData data = ScriptableObject.CreateInstance<ErrorTrackingData>();
            data.Initialize(AnalyticsManager.User.UserId, errorText);

            if (_saveManager == null)
            {
                Debug.LogError("Cannot find save manager! Cannot send error!");
                Log.Error(LogGroups.Engine, "Cannot find save manager! Cannot send error!");
                return;
            }

            // The active run type is switched to Class when none is set, so a save path exists
            // to attach.
            RunType runType = _saveManager.GetRunType();
            if (runType == RunType.None) runType = RunType.Class;
            _saveManager.SetActiveRunType(runType);

            string savePath = _saveManager.ActiveSavePath;

            List<FormDataFile> additionalFiles = new List<FormDataFile>();
            FormData formData = new FormData();

            // Each attachment is added only when FormData returns one, so the report still goes
            // out without a missing log or save file.
            FormDataFile logFile = formData.GetLogFile();
            FormDataFile saveFile = formData.GetSaveFile(savePath);

            if (logFile != null)
            {
                additionalFiles.Add(logFile);
            }

            if (saveFile != null)
            {
                additionalFiles.Add(saveFile);
            }

            HadesNetworkCaller.SaveErrorTracking(data, additionalFiles);
        }

        /// <summary>
        /// Repeats forever with a 5-second wait between checks. Once the native check returns true,
        /// ShouldSetSsId stays true, because nothing here resets it. A missing native library is
        /// ignored silently; other failures are logged on every cycle.
        /// </summary>
        private IEnumerator CheckFlux()
        {
            LogBlackScreenTrace(ScreenName.Loading, "AppManager.CheckFlux");
            for (; ; )
            {
                try
                {
                    if (HadesNativeWindowsUtil.CheckTheFluxCapacitor())
                    {
                        ShouldSetSsId = true;
                    }
                }
                catch (DllNotFoundException)
                {
                }
                catch (Exception e)
                {
                    Log.Error(LogGroups.Engine, $"Failed to check flux. Reason: {e}");
                }

                yield return CoreUtil.WaitForSecondsOrBreak(5.0f);
            }

        }

        /// <summary>
        /// Waits until HadesNetworkCaller holds a non-empty authorization token, then requests
        /// startup data once. If no token ever arrives, the coroutine waits indefinitely.
        /// </summary>
        private IEnumerator GetStartUpData()
        {
            LogBlackScreenTrace(ScreenName.Loading, "AppManager.GetStartUpData");
            yield return new WaitUntil(() => { return !string.IsNullOrEmpty(HadesNetworkCaller.AuthorizationToken); });
            LogBlackScreenTrace(ScreenName.Loading, "AppManager.GetStartUpData 2");


            HadesNetworkCaller.GetStartUpData((startUp) =>
            {
                StartUpData = startUp;
                StartUpDataReceivedSignal.Dispatch();
            });
        }

        public static void LogManagerStartBegin(Type type)
        {
            Log.Debug(LogGroups.Engine, $"{type.Name}.Start Begin");
        }

        public static void LogManagerStartEnd(Type type)
        {
            Log.Debug(LogGroups.Engine, $"{type.Name}.Start End");
        }

        /// <summary>
        /// Logs only traces for the Loading screen; other screen names are ignored.
        /// </summary>
        public static void LogBlackScreenTrace(ScreenName name, string msg)
        {
            if (ScreenName.Loading == name)
            {
                Log.Debug(LogGroups.Engine, $"BlackScreenTrace: LoadingScreen: {msg}");
            }
        }

        /// <summary>
        /// traceCount rises once for each new frame on which any caller arrives and is never reset,
        /// so logging stops from the sixth such frame on. Example: calls on frames 10, 10 and 11
        /// log with counts 1, 1 and 2.
        /// </summary>
        public static void LogManagerUpdate(Type type, string msg = "")
        {
            if(traceFrame != Time.frameCount)
            {
                ++traceCount;
                traceFrame = Time.frameCount;
            }

            if (traceCount > 5)
                return;

            Log.Debug(LogGroups.Engine, $"{type.Name}.Update {msg} ({traceCount} {Time.frameCount})");
        }

        /// <summary>
        /// Static, so the frame count is shared by every manager type that calls LogManagerUpdate.
        /// </summary>
        static int traceCount;
        static int traceFrame;
        #endregion

        #endregion
    }
}
