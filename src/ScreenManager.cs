/*
 * Tracks every UI screen by ScreenName, loads each screen's Unity scene additively when it is
 * first requested, and turns screens on and off. It also keeps the active screens in a
 * priority-ordered stack that drives canvas sorting, interactability, visibility and input
 * routing. A request enters through SetScreenActive, which either queues a LoadScreen task on the
 * LoadingScreen or calls DoSetScreenActive directly. DoSetScreenActive records the wanted state in
 * a ScreenData and then either applies it to an already registered screen or starts a scene load
 * and parks the callback. When the loaded screen calls RegisterScreen, SetScreenObjectActive
 * applies the state, rebuilds the stack and fires the parked callback. Input listeners are
 * attached only after DepInjector supplies the InputManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using LansaLix;
using LansaLix.Loading;
using LansaLix.Logging;
using Debug = LansaLix.Logging.Log;

/// <summary>
/// Acts as an IProvider so other code can receive it through DepInjector, and as an IClient so it
/// is handed the InputManager, SaveManager and CameraControls through NewProviderAvailable.
/// </summary>
public sealed class ScreenManager : MonoBehaviour, IProvider, IClient
{
    /// <summary>
    /// Dispatched at the end of every SetScreenObjectActive, so listeners hear about each change
    /// that reaches a registered screen, not about requests still loading.
    /// </summary>
    public Signal screenChangedSignal = new Signal();

    /// <summary>
    /// Maps a ScreenName to its scene name and load mode. Lookups take the first match. A screen
    /// with no entry can never have its scene loaded here, and SetScreenActive sends it straight to
    /// DoSetScreenActive.
    /// </summary>
    [SerializeField] private List<ScreenScene> screenScenes;
    /// <summary>
    /// Each entry is queued as a PreloadAdditiveScreen task in Start, and its scene is added to
    /// scenesToKeepLoaded once the preload callback runs.
    /// </summary>
    [SerializeField] private List<ScreenName> screensToPreloadAndKeepLoaded;
    /// <summary>
    /// Each entry is queued as a LoadScreen task with active set to true, so these screens are
    /// loaded and shown at startup and their scenes are then kept loaded.
    /// </summary>
    [SerializeField] private List<ScreenName> screensToAlwaysLoadAndKeepLoaded;
    /// <summary>
    /// Only the configured scene names of these screens go into scenesToKeepLoaded. Nothing is
    /// loaded or activated for them.
    /// </summary>
    [SerializeField] private List<ScreenName> screensToAlwaysKeepLoaded;
    
    /// <summary>
    /// Scene names that UnloadOtherScenes must skip. Filled in Start and in startup load callbacks.
    /// Membership is tested with Contains, so a name added twice does no harm.
    /// </summary>
    private List<string> scenesToKeepLoaded = new List<string>();
        
    /// <summary>
    /// One ScreenData per ScreenName, created lazily by GetScreenData and never removed. An entry
    /// outlives its scene: UnregisterScreen only clears the screen reference.
    /// </summary>
    private List<ScreenData> screens = new List<ScreenData>();
    /// <summary>
    /// Holds only registered screens whose active flag is set, keyed by ScreenPriority and iterated
    /// in ascending enum order (Bottom first, LoadingScreen last).
    /// </summary>
    private SortedDictionary<ScreenPriority, List<ScreenData>> activeScreensByPriority = new SortedDictionary<ScreenPriority, List<ScreenData>>();
    /// <summary>
    /// Flattened and reversed copy of activeScreensByPriority made by RefreshScreenStack. Index 0
    /// is the topmost screen, and input, interactability, visibility and selection all walk it
    /// top-down.
    /// </summary>
    private List<ScreenData> activeScreensSorted = new List<ScreenData>();

    private SaveManager saveManager;
    private InputManager inputManager;
    
    private CameraControls gameCameraControls;
    
    private LoadingScreen loadingScreen;
    
    private UIElementTooltipManager uiTooltipManager;

    /// <summary>
    /// Serializable bundle of shake settings so inspector-configured values can be passed to the
    /// ShakeCamera overload in one argument.
    /// </summary>
    [Serializable]
    public class CameraShakeParams
    {
        public float duration = 0.25f;
        public float intensity = 0.5f;
        public int vibrato = 100;
        public float randomness = 180f;
    }
    
    /// <summary>
    /// Startup order matters. The manager registers as a provider and subscribes to scene events
    /// before anything loads, so OnSceneLoaded sees the first scenes. The Loading screen is
    /// requested first, and the preload and load tasks are then queued on LoadingScreen behind it.
    /// </summary>
    private void Start()
    {
        AppManager.LogManagerStartBegin(GetType());

        DepInjector.AddProvider(this);
        
        SceneManager.sceneLoaded += OnSceneLoaded;
        SceneManager.sceneUnloaded += OnSceneUnloaded;

        // Load LoadingScreen
        SetScreenActive(ScreenName.Loading, true, (IScreen screen) =>
        {
            // Until this callback runs, loadingScreen is null, which is why OnSceneLoaded and
            // OnSceneUnloaded use ?. on it. The Loading screen's scene joins scenesToKeepLoaded.
            loadingScreen = screen as LoadingScreen;
            // Keep common scene always loaded
            scenesToKeepLoaded.Add(loadingScreen.gameObject.scene.name);
        });
        
        // Preload screens
        for (int i = 0; i < screensToPreloadAndKeepLoaded.Count; i++)
        {
            // Copying the element into a local inside the loop gives each lambda its own screen
            // name; capturing i would make every callback read the final loop value.
            var screenName = screensToPreloadAndKeepLoaded[i];
            
            LoadingScreen.AddTask(new PreloadAdditiveScreen(screenName, () =>
            {
                // By the time the preload callback runs, the screen is looked up by name from its
                // registered ScreenData to find which scene it lives in.
                var screenMonoBehaviour = GetScreen(screenName) as MonoBehaviour;
                
                scenesToKeepLoaded.Add(screenMonoBehaviour.gameObject.scene.name);
            }));
        }

        // Load common screens
        for (int i = 0; i < screensToAlwaysLoadAndKeepLoaded.Count; i++)
        {
            LoadingScreen.AddTask(new LoadScreen(screensToAlwaysLoadAndKeepLoaded[i], true, screen =>
            {
                var screenMonoBehaviour = screen as MonoBehaviour;

                // Keep common scene always loaded
                scenesToKeepLoaded.Add(screenMonoBehaviour.gameObject.scene.name);
            }));
        }

        // Keep always-loaded screens in memory, but don't force them to load or even be active
        foreach (var screensToAlwaysKeepLoaded in screensToAlwaysKeepLoaded)
        {
            // GetScreenScene returns null when the name has no ScreenScene entry.
            scenesToKeepLoaded.Add(GetScreenScene(screensToAlwaysKeepLoaded).sceneName);
        }
        
        AppManager.LogManagerStartEnd(GetType());
    }

    /// <summary>
    /// Mirrors Start and NewProviderAvailable: provider registration, scene events and the three
    /// input listeners are all detached.
    /// </summary>
    private void OnDestroy()
    {
        DepInjector.Remove<ScreenManager>(this);
        
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
        
        CoreSignals.ControlMappingTriggered.RemoveListener(OnInputMappingSignaled);
        CoreSignals.InputModeChanged.RemoveListener(OnInputModeChanged);
        UISignals.GameUITriggered.RemoveListener(OnGameUISignaled);
    }

    /// <summary>
    /// Called once per provider that becomes available. The input listeners are attached only when
    /// the InputManager is mapped, because every handler they reach dereferences inputManager.
    /// </summary>
    public void NewProviderAvailable(IProvider provider)
    {
        if (DepInjector.MapProvider(provider, ref inputManager))
        {
            CoreSignals.ControlMappingTriggered.AddListener(OnInputMappingSignaled);
            CoreSignals.InputModeChanged.AddListener(OnInputModeChanged);
            UISignals.GameUITriggered.AddListener(OnGameUISignaled);
        }

        DepInjector.MapProvider(provider, ref saveManager);
        DepInjector.MapProvider(provider, ref gameCameraControls);
    }

    public void NewProviderFullyInstalled(IProvider provider)
    {
    }

    /// <summary>
    /// Only camera controls are unmapped here; ShakeCamera null-checks gameCameraControls, so
    /// shakes silently stop once it is removed.
    /// </summary>
    public void ProviderRemoved(IProvider provider)
    {
        DepInjector.UnmapProvider(provider, ref gameCameraControls);
    }

    /// <summary>
    /// Called by a screen once it exists. If no request was ever made for this name, the ScreenData
    /// is created active, so a screen that appears on its own is shown. Loading is cleared, the
    /// stored state is applied, and the parked loadCallback (possibly several delegates combined
    /// with +=) runs once and is discarded.
    /// </summary>
    public void RegisterScreen(IScreen screen)
    {
        AppManager.LogBlackScreenTrace(screen.GetScreenName(), "RegisterScreen");

        ScreenData screenData = GetScreenData(screen.GetScreenName(), true, true);

        screenData.screen = screen;
        screenData.loading = false;
        
        // Keeps the HUD's tooltip manager so OnGameUISignaled can pass it every input before the
        // screens see it.
        if (screen is Hud hud)
        {
            uiTooltipManager = hud.TooltipManager;
        }

        SetScreenObjectActive(screenData);
        
        if (screenData.loadCallback != null)
        {
            screenData.loadCallback(screenData.screen);
            screenData.loadCallback = null;
        }
    }

    /// <summary>
    /// Keeps the ScreenData with its active flag, so a later RegisterScreen for the same name
    /// reapplies the last requested state. Unknown names do nothing.
    /// </summary>
    public void UnregisterScreen(IScreen screen)
    {
        ScreenData screenData = GetScreenData(screen.GetScreenName(), false);

        if (screenData != null)
        {
            screenData.screen = null;
        }
    }

    /// <summary>
    /// Any open dialogs on an existing main menu are closed before it is shown. If the main menu is
    /// not registered yet, the ?. skips the close.
    /// </summary>
    public void ReturnToMainMenu()
    {
        (GetScreen(ScreenName.MainMenu) as MainMenuScreen)?.CloseDialogs();

        SetScreenActive(ScreenName.MainMenu, true);
    }
    
    /// <summary>
    /// The challenge details screen is shown only from inside the LoadClassSelectionAssets
    /// completion callback, so it never opens before those assets are ready.
    /// </summary>
    public void ShowChallengeDetailsScreen(ScreenActiveCallback callback = null)
    {
        LoadingScreen.AddTask(new LoadClassSelectionAssets(() => { ShowScreen(ScreenName.ChallengeDetails, callback); }));
    }

    /// <summary>
    /// The player's camera-shake setting from SaveManager is passed along with the shake values,
    /// and CameraControls decides what to do with it. Nothing happens while no camera controls are
    /// mapped.
    /// </summary>
    public void ShakeCamera(float duration, float intensity, int vibrato, float randomness)
    {
        if (gameCameraControls != null)
        {
            gameCameraControls.Shake(saveManager.GetCameraShakeEnabled(), duration, intensity, vibrato, randomness);
        }
    }

    public void ShakeCamera(CameraShakeParams shakeParams)
    {
        ShakeCamera(shakeParams.duration, shakeParams.intensity, shakeParams.vibrato, shakeParams.randomness);
    }

    /// <summary>
    /// Returns true only for a screen that is neither loading nor registered and whose configured
    /// scene is not loaded. A name with no ScreenData at all returns true straight away, before the
    /// scene configuration is checked. For example, a registered Map returns false, while a
    /// never-requested Settings returns true.
    /// </summary>
    public bool IsCandidateForPreloading(ScreenName name)
    {
        var screenData = GetScreenData(name, false);

        if (screenData == null)
        {
            return true;
        }

        if (screenData.loading || screenData.screen != null)
        {
            return false;
        }

        ScreenScene scene = GetScreenScene(name);

        if (scene == null || GetSceneLoaded(scene.sceneName))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Linear search of screens. Only when createIfNull is set is a missing entry created, with
    /// activeIfCreate as its initial active flag. RegisterScreen is the only caller that creates
    /// entries as active.
    /// </summary>
    private ScreenData GetScreenData(ScreenName name, bool createIfNull, bool activeIfCreate = false)
    {
        for (var i = 0; i < screens.Count; i++)
        {
            var screenData = screens[i];

            if (screenData.name == name)
            {
                return screenData;
            }
        }

        if (createIfNull)
        {
            return CreateScreenData(name, activeIfCreate);
        }

        return null;
    }

    /// <summary>
    /// New entries start with loading false and allowInitialization true, and are appended, so
    /// search order follows creation order.
    /// </summary>
    private ScreenData CreateScreenData(ScreenName name, bool active)
    {
        ScreenData screenData = new ScreenData();

        screenData.name = name;
        screenData.screen = null;
        screenData.active = active;

        screens.Add(screenData);

        return screenData;
    }

    /// <summary>
    /// Returns null when the name has no ScreenScene entry; callers treat that as "nothing to
    /// load".
    /// </summary>
    private ScreenScene GetScreenScene(ScreenName name)
    {
        return screenScenes.Find(s => s.name == name);
    }

    /// <summary>
    /// Pushes the ScreenData state onto the registered screen and then rebuilds everything derived
    /// from the active set. Unregistered or unknown entries are ignored; their state is applied
    /// later by RegisterScreen.
    /// </summary>
    private void SetScreenObjectActive(ScreenData screenData)
    {
        if (screenData == null || screenData.screen == null) return;
        
        AppManager.LogBlackScreenTrace(screenData.screen.GetScreenName(), $"SetScreenObjectActive {screenData.active}");

        // Set InitializationAllowed for various components that would check it within their screens' SetVisible/SetAllowInitialization methods.
        if (screenData.active)
        {
            screenData.screen.SetAllowInitialization(screenData.allowInitialization);
        }
        
        // Initialization permission is set before SetScreenActive, because components read it
        // while the screen activates.
        screenData.screen.SetScreenActive(screenData.active);

        // The entry is removed first and re-added only while active. This keeps the priority
        // dictionary in step with the active flag and picks up a changed priority.
        IEnumerableUtility.Remove(activeScreensByPriority, screenData);

        if (screenData.active)
        {
            IEnumerableUtility.Add(activeScreensByPriority, screenData.screen.GetScreenPriority(), screenData);
        }

        // UpdateInteractable only walks active screens, so a screen leaving the stack must be made
        // non-interactable here or it would keep its last interactable state.
        if (!screenData.active)
        {
            screenData.screen.SetScreenInteractable(false);
        }

        // RefreshScreenStack must run first, since UpdateInteractable and UpdateVisible both read
        // activeScreensSorted.
        RefreshScreenStack();

        UpdateInteractable();
        UpdateVisible();

        screenChangedSignal.Dispatch();

        InputManager.cursorStyleRequest.Dispatch(InputManager.CursorStyle.Default);
    }

    public void ShowScreen(ScreenName name, ScreenActiveCallback screenActiveCallback = null)
    {
        SetScreenActive(name, true, screenActiveCallback);
    }
    
    /// <summary>
    /// singleScreenHistory[0] is the current Single screen, so the search starts at index 1. With
    /// history [Game, Map, MainMenu], passing null picks Map, and passing [MainMenu] picks
    /// MainMenu. If nothing matches, MainMenu is shown.
    /// </summary>
    public void BackToPreviousScreen(List<ScreenName> acceptableScreens = null)
    {
        ScreenName screenName = ScreenName.MainMenu;
        for (int s = 1; s < singleScreenHistory.Count; s++)
        {
            if (acceptableScreens == null || acceptableScreens.Contains(singleScreenHistory[s]))
            {
                screenName = singleScreenHistory[s];
                break;
            }
        }

        ShowScreen(screenName, null);
    }

    /// <summary>
    /// Screens whose scene is configured as Single or AdditiveFullScreen, and whose active flag
    /// actually changes, are opened through a LoadScreen task on the LoadingScreen queue. Closing
    /// them, and every other request, runs DoSetScreenActive at once with synchronous scene loading
    /// and initialization allowed.
    /// </summary>
    public void SetScreenActive(ScreenName name, bool active, ScreenActiveCallback screenActiveCallback = null)
    {
        AppManager.LogBlackScreenTrace(name, $"SetScreenActive {active}");
        Log.Verbose(LogGroups.Gameplay, $"{(active ? "Showing" : "Hiding")} screen {name}");
        ScreenScene scene = GetScreenScene(name);
        
        // Only load UNLOADED scenes in immediate mode. Screens in already-loaded scenes should still be opened in an async manner to play transition animations.
        if (scene != null && scene.loadMode != LoadScreenMode.Additive && GetScreenActive(name) != active)
        {
            AppManager.LogBlackScreenTrace(name, "SetScreenActive 2");
            if (active)
            {
                LoadingScreen.AddTask(new LoadScreen(name, active, screenActiveCallback));
            }
            else
            {
                DoSetScreenActive(name, false, false, true, screenActiveCallback);
            }
        }
        else
        {
            AppManager.LogBlackScreenTrace(name, "SetScreenActive 3");
            DoSetScreenActive(name, active, false, true, screenActiveCallback);
        }
        
        // Each time a Single screen is shown, its name moves to the front of the history, so each
        // name appears at most once with the most recent first. This happens even when the show
        // was only queued.
        if (scene != null && scene.loadMode == LoadScreenMode.Single & active)
        {
            singleScreenHistory.Remove(name);
            singleScreenHistory.Insert(0, name);
        }
    }

    /// <summary>
    /// Entry point for a LoadScreen task: applies the task's name, active flag, initialization
    /// permission and callback, and loads the scene asynchronously if needed.
    /// </summary>
    public void SetScreenActiveFromLoadingScreen(LoadScreen loadingScreenTask)
    {
        DoSetScreenActive(loadingScreenTask.name, loadingScreenTask.active, true, loadingScreenTask.DoesAllowScreenInitialization(), loadingScreenTask.screenActiveEndTaskCallback);
    }

    /// <summary>
    /// The requested state is stored before any scene load starts, so when the screen later
    /// registers, RegisterScreen applies exactly this active flag and initialization permission.
    /// After that, the callback is run now, parked until registration, or run with null, depending
    /// on whether the screen exists.
    /// </summary>
    private void DoSetScreenActive(ScreenName name, bool active, bool loadSceneAsync, bool allowInitialization = true, ScreenActiveCallback screenActiveCallback = null)
    {
        AppManager.LogBlackScreenTrace(name, "DoSetScreenActive");
        ScreenData screenData = GetScreenData(name, true);
        screenData.active = active;
        screenData.allowInitialization = allowInitialization;

        // Activating a Single screen deactivates every other active screen first, additive ones
        // included, unless a screen reports that it handled the change itself.
        if (active)
        {
            var scene = GetScreenScene(screenData.name);
            if (scene?.loadMode == LoadScreenMode.Single)
            {
                AppManager.LogBlackScreenTrace(name, "DoSetScreenActive 2");
                // close down other screens, since only one single screen supported at a time
                CloseOtherScreens(screenData.name);
            }
        }

        // Already registered: the state is applied now and the caller's callback gets the live
        // screen.
        if (screenData.screen != null)
        {
            AppManager.LogBlackScreenTrace(name, "DoSetScreenActive 3");
            SetScreenObjectActive(screenData);
            
            if (screenActiveCallback != null)
            {
                screenActiveCallback(screenData.screen);
            }
        }
        else if (active) 
        {
            AppManager.LogBlackScreenTrace(name, "DoSetScreenActive 4");
            // A load is already in progress, so this callback is combined with the pending one and
            // both fire on registration.
            if (screenData.loading)
            {
                AppManager.LogBlackScreenTrace(name, "DoSetScreenActive 5");
                screenData.loadCallback += screenActiveCallback;
            }
            else if (TryToLoadScreenFromScene(name, loadSceneAsync))
            {
                AppManager.LogBlackScreenTrace(name, "DoSetScreenActive 6");
                screenData.loading = true;
                screenData.loadCallback = screenActiveCallback;
            }
            else
            {
                // No load was possible (no scene config, or the scene is loaded but no screen
                // registered). Callbacks queued through OnScreenActivated run now with a null
                // screen and are cleared. The caller's own screenActiveCallback is not invoked on
                // this path.
                AppManager.LogBlackScreenTrace(name, "DoSetScreenActive 7");
                if (activateCallbacks.TryGetValue(name, out var callbackList))
                {
                    foreach (ScreenActiveCallback callback in callbackList)
                    {
                        callback(screenData.screen);
                    }
                    callbackList.Clear();
                }
            }
            
            // Callback was not assigned OnScreenActivated() because the screen was not loaded. Do the assignment now.
            if (screenData.loading && activateCallbacks.ContainsKey(name))
            {
                AppManager.LogBlackScreenTrace(name, "DoSetScreenActive 8");
                var callbackList = activateCallbacks[name];
                foreach (ScreenActiveCallback callback in callbackList)
                {
                    screenData.loadCallback += callback;
                }
                callbackList.Clear();
            }
        }
        else
        {
            AppManager.LogBlackScreenTrace(name, "DoSetScreenActive 9");
            // Hiding a screen that never registered still calls back, with null, so callers
            // waiting on the callback are not left hanging.
            if (screenActiveCallback != null)
            {
                screenActiveCallback(null);
            }
        }

        // The list is copied and cleared before any callback runs. Callbacks that call
        // OnScreenCompleted again for this name therefore add to the fresh list for the next
        // deactivation instead of changing the list being iterated.
        if (!active && HasDeactivateCallbacks(name))
        {
            List<ScreenActiveCallback> deactivateCallbackList = new List<ScreenActiveCallback>(deactivateCallbacks[name]);
            deactivateCallbacks[name].Clear();
            foreach (ScreenActiveCallback callback in deactivateCallbackList)
            {
                callback(screenData.screen);
            }
        }
    }
    
    /// <summary>
    /// Toggles on the recorded active flag, which is already true while a screen is still loading,
    /// not on whether the screen is visible.
    /// </summary>
    public void ToggleScreenActive(ScreenName name, ScreenActiveCallback callback = null)
    {
        SetScreenActive(name, !GetScreenActive(name), callback);
    }
    /// <summary>
    /// Runs the callback now if the screen is registered and active. If it is active and still
    /// loading, the callback is chained onto the load. Otherwise it waits in activateCallbacks
    /// until DoSetScreenActive next activates this name.
    /// </summary>
    public void OnScreenActivated(ScreenName name, ScreenActiveCallback callback)
    {
        ScreenData screenData = GetScreenData(name, false);

        if (screenData != null && screenData.screen != null && screenData.active)
        {
            callback(screenData.screen);
        }

        else if (screenData != null && screenData.loading && screenData.active)
        {
            screenData.loadCallback += callback;
        }

        else
        {
            if (!activateCallbacks.ContainsKey(name))
            {
                activateCallbacks[name] = new List<ScreenActiveCallback>();
            }
            activateCallbacks[name].Add(callback);
        }
    }

    /// <summary>
    /// Callbacks stored here are one-shot: DoSetScreenActive runs and clears them on the next
    /// deactivation of this name.
    /// </summary>
    public void OnScreenCompleted(ScreenName name, ScreenActiveCallback callback)
    {
        if (!deactivateCallbacks.ContainsKey(name))
        {
            deactivateCallbacks[name] = new List<ScreenActiveCallback>();
        }

        deactivateCallbacks[name].Add(callback);
    }

    public bool HasDeactivateCallbacks(ScreenName name)
    {
        return deactivateCallbacks.TryGetValue(name, out var callbacks) && callbacks.Count > 0;
    }

    /// <summary>
    /// True only when a scene load was actually started. False for a name without a ScreenScene
    /// entry or whose scene is already loaded.
    /// </summary>
    private bool TryToLoadScreenFromScene(ScreenName name, bool loadSceneAsync)
    {
        AppManager.LogBlackScreenTrace(name, $"TryToLoadScreenFromScene {loadSceneAsync}");
        ScreenScene screenScene = GetScreenScene(name);

        return screenScene != null && LoadSceneIfNotLoaded(screenScene, screenScene.loadMode, loadSceneAsync);
    }

    /// <summary>
    /// Scenes are always loaded additively in Unity terms. Single mode is emulated by unloading the
    /// other non-kept screen scenes first. Returns true exactly when a load call was issued.
    /// </summary>
    private bool LoadSceneIfNotLoaded(ScreenScene screenScene, LoadScreenMode loadSceneMode, bool loadSceneAsync)
    {
        AppManager.LogBlackScreenTrace(screenScene.name, "LoadSceneIfNotLoaded");
        if (!GetSceneLoaded(screenScene.sceneName))
        {
            AppManager.LogBlackScreenTrace(screenScene.name, "LoadSceneIfNotLoaded 2");
            if (loadSceneMode == LoadScreenMode.Single)
            {
                AppManager.LogBlackScreenTrace(screenScene.name, "LoadSceneIfNotLoaded 3");
                UnloadOtherScenes(screenScene.name);
            }

            if (loadSceneAsync)
            {
                AppManager.LogBlackScreenTrace(screenScene.name, "LoadSceneIfNotLoaded 4");
                SceneManager.LoadSceneAsync(screenScene.sceneName, LoadSceneMode.Additive);
            }
            else
            {
                AppManager.LogBlackScreenTrace(screenScene.name, "LoadSceneIfNotLoaded 5");
                SceneManager.LoadScene(screenScene.sceneName, LoadSceneMode.Additive);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// GetSceneByName gives an invalid Scene for a name that is not loaded or known, so both checks
    /// are needed.
    /// </summary>
    private bool GetSceneLoaded(string sceneName)
    {
        var scene = SceneManager.GetSceneByName(sceneName);
        return scene.IsValid() && scene.isLoaded;
    }

    /// <summary>
    /// A Single screen's scene becomes Unity's active scene, which decides where newly created
    /// objects go and which scene's lighting settings apply. The loading screen's camera is
    /// rechecked after every load and unload.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        AppManager.LogBlackScreenTrace(ScreenName.Loading, "OnSceneLoaded " + scene.name);

        var screenScene = screenScenes.Find(s => s.sceneName == scene.name);

        if (screenScene != null)
        {
            if (screenScene.loadMode == LoadScreenMode.Single)
            {
                SceneManager.SetActiveScene(scene);
            }
        }

        loadingScreen?.UpdateCameraEnabled();
    }
    
    private void OnSceneUnloaded(Scene scene)
    {
        AppManager.LogBlackScreenTrace(ScreenName.Loading, "OnSceneUnloaded " + scene.name);
        loadingScreen?.UpdateCameraEnabled();
    }

    /// <summary>
    /// Only scenes belonging to a known ScreenData are considered, and each is skipped if it is the
    /// target, is kept, or is not loaded. Scenes no screen was ever requested for stay loaded,
    /// apart from the "start" scene handled below.
    /// </summary>
    private void UnloadOtherScenes(ScreenName targetScreenName)
    {
        foreach (var screenData in screens)
        {
            // Skip the screen that's about to open
            if (screenData.name == targetScreenName)
            {
                continue;
            }
            
            var screenScene = GetScreenScene(screenData.name);
            
            if (screenScene != null && !scenesToKeepLoaded.Contains(screenScene.sceneName) && GetSceneLoaded(screenScene.sceneName))
            {
                UnloadScene(screenData, false);
            }
        }
        
        // Unload common start scene
        var startScene = SceneManager.GetSceneByName("start");

        if (startScene.IsValid())
        {
            SceneManager.UnloadSceneAsync(startScene);
        }
    }
    
    /// <summary>
    /// Because of the Conditional attributes, calls to this method are compiled out unless one of
    /// those two symbols is defined. It gathers every loaded scene name, removes the kept scenes
    /// and the scenes of the given screens, and asserts that nothing remains.
    /// </summary>
    [Conditional("LANSALIX_DEVELOPMENT"), Conditional("LANSALIX_STAGING")]
    private void VerifyScenesLoaded(params ScreenName[] screensOkToBeLoaded)
    {
        var scenesLoaded = new HashSet<string>(Enumerable.Range(0, SceneManager.sceneCount)
            .Select(sceneIndex => SceneManager.GetSceneAt(sceneIndex))
            .Where(scene => scene.isLoaded)
            .Select(scene => scene.name));
        
        // Only keep scenes that are in user-specified and hard-coded lists of scenes
        scenesLoaded.ExceptWith(scenesToKeepLoaded);
        scenesLoaded.ExceptWith(screensOkToBeLoaded.Select(screenName => GetScreenScene(screenName)?.sceneName));
        
        Debug.Assert(scenesLoaded.Count == 0, LogGroups.Engine, $"UnloadOtherScenes: We don't expect these scenes to be loaded: " + string.Join(", ", scenesLoaded));
    }
    
    /// <summary>
    /// Looks up without creating an entry, so an unknown name reaches the private overload as null
    /// and nothing happens.
    /// </summary>
    public void UnloadScene(ScreenName screenName)
    {
        UnloadScene(GetScreenData(screenName, false), true);
    }

    /// <summary>
    /// Unloads a scene only when the screen's own canvas scene is valid and has the configured
    /// name. A screen that never registered has no canvas, so its scene is the default, invalid
    /// Scene and is left loaded here.
    /// </summary>
    private void UnloadScene(ScreenData screenData, bool screenNotLoadedAllowed = false)
    {
        if (screenData == null)
        {
            return;
        }

        var screenScene = GetScreenScene(screenData.name);

        if (screenScene == null)
        {
            return;
        }

        if (!GetSceneLoaded(screenScene.sceneName))
        {
            return;
        }

        var scene = screenData.scene;

        if (!scene.IsValid())
        {
            return;
        }

        if (scene.name != screenScene.sceneName)
        {
            return;
        }

        SceneManager.UnloadSceneAsync(scene);
    }

    /// <summary>
    /// Each other active screen first gets HandleBaseScreenChange; if that returns true, the screen
    /// stays active and deals with the change itself. The rest are hidden through SetScreenActive.
    /// </summary>
    private void CloseOtherScreens(ScreenName newScreenName)
    {
        foreach (var screenData in screens)
        {
            var name = screenData.name;
            if (name != newScreenName && screenData.active)
            {
                var wasHandled = false;
                
                if (screenData.screen != null)
                {
                    wasHandled = screenData.screen.HandleBaseScreenChange();
                }

                if (!wasHandled)
                {
                    SetScreenActive(name, false);
                }
            }
        }
    }

    /// <summary>
    /// Reports the requested flag, which can be true while the screen is still loading or was never
    /// registered.
    /// </summary>
    public bool GetScreenActive(ScreenName name)
    {
        var screenData = GetScreenData(name, false);
        return screenData != null && screenData.active;
    }

    /// <summary>
    /// False until the screen is registered, since only the screen itself can answer
    /// AllowUINavigation.
    /// </summary>
    public bool GetScreenNavigatable(ScreenName name)
    {
        var screenData = GetScreenData(name, false);
        return screenData != null && screenData.screen != null && screenData.screen.AllowUINavigation();
    }

    // Whether some kind of map is being displayed, along with possibly other info overlaid on the map
    private static readonly List<ScreenName> BASE_GAMEPLAY_SCREENS = new List<ScreenName>
    { ScreenName.Map, ScreenName.Game, ScreenName.StoryEvent, ScreenName.BattleIntro, ScreenName.GameOver };
    
    /// <summary>
    /// True if any listed screen is flagged active, loading or not.
    /// </summary>
    public bool IsGameplayScreenActive()
    {
        return BASE_GAMEPLAY_SCREENS.Any(screenName => GetScreenActive(screenName));
    }

    /// <summary>
    /// Walks the stack from the top. Reaching the HUD first means the object is under it, answered
    /// by whether the HUD state is Normal. Reaching a screen whose scene holds the object first
    /// returns false. For example, with [Dialog, Hud, Map], an object in Map's scene depends on the
    /// HUD state, while one in Dialog's scene returns false.
    /// </summary>
    public bool IsObjectUnderHud(GameObject gameObject)
    {
        foreach (var screenData in activeScreensSorted)
        {
            if (screenData == null)
            {
                continue;
            }

            if (screenData.name == ScreenName.Hud)
            {
                return GetHudState() == Hud.State.Normal;
            }

            var candidateScene = screenData.scene;

            if (gameObject.scene == candidateScene)
            {
                break;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Returns the configured name of the topmost active Single or AdditiveFullScreen screen, or
    /// NONE when only Additive screens are active.
    /// </summary>
    public ScreenName GetTopFullScreen()
    {
        foreach (var screenData in activeScreensSorted)
        {
            ScreenScene scene = GetScreenScene(screenData?.name ?? default(ScreenName));

            if (scene != null && scene.loadMode != LoadScreenMode.Additive)
            {
                return scene.name;
            }
        }

        return ScreenName.NONE;
    }

    public IScreen GetScreen(ScreenName name)
    {
        var screenData = GetScreenData(name, false);
        return screenData != null ? screenData.screen : null;
    }

    /// <summary>
    /// The topmost registered screen that reports a state other than NONE decides the HUD state.
    /// </summary>
    public Hud.State GetHudState()
    {
        foreach (var screenData in activeScreensSorted)
        {
            if (screenData != null && screenData.screen != null)
            {
                var hudState = screenData.screen.GetHudState();
                if (hudState != Hud.State.NONE)
                {
                    return hudState;
                }
            }
        }

        return Hud.State.NONE;
    }
    
    /// <summary>
    /// The dialog content is applied inside the activation callback, so it runs immediately if the
    /// Dialog screen is registered or after its scene loads otherwise.
    /// </summary>
    public void ShowNotificationDialog(string content, Action callback = null, Dialog.Anchor anchor = Dialog.Anchor.Center)
    {
        SetScreenActive(ScreenName.Dialog, true, screen => (screen as DialogScreen).ShowNotificationDialog(content, callback, anchor));
    }

    public void ShowConfirmationDialog(string content, Action confirmCallback = null, Action cancelCallback = null, Dialog.Anchor anchor = Dialog.Anchor.Center, bool defaultIsButton1 = false)
    {
        SetScreenActive(ScreenName.Dialog, true,
            screen => (screen as DialogScreen).ShowConfirmationDialog(content, confirmCallback, cancelCallback, anchor, defaultIsButton1));
    }

    public void ShowDialog(Dialog.Data data, CutoutOverlay.Data cutoutData = null)
    {
        SetScreenActive(ScreenName.Dialog, true, screen =>
        {
            var dialogScreen = screen as DialogScreen;
            dialogScreen.ShowDialog(data);
            if (cutoutData != null)
            {
                dialogScreen.ShowCutout(cutoutData);
            }
        });
    }

    /// <summary>
    /// The close and base-change hooks are added with +=, keeping the caller's callbacks, while
    /// dialogInstantiated is assigned and replaces any callback already in data. The coroutine
    /// resumes when either flag is set.
    /// </summary>
    public IEnumerator WaitForDialog(Dialog.Data data, CutoutOverlay.Data cutoutData = null, bool continueIfBaseScreenChanges = false)
    {
        bool dialogClosed = false;
        data.callbackClose += () => dialogClosed = true;

        bool baseScreenChanged = false;
        data.callbackBaseScreenChanged += () => baseScreenChanged = true;

        Dialog dialog = null;
        data.dialogInstantiated = (Dialog dialogInst) => dialog = dialogInst;

        ShowDialog(data, cutoutData);

        yield return new WaitUntil(() => dialogClosed || baseScreenChanged);

        if (cutoutData != null)
        {
            (GetScreen(ScreenName.Dialog) as DialogScreen)?.ClearCutout();
        }

        // Without continueIfBaseScreenChanges, the coroutine is parked forever when the base
        // screen changes, on the expectation that its owner is unloaded with the old screen.
        if (baseScreenChanged && !continueIfBaseScreenChanges)
        {
            yield return new WaitForeverExpectingToBeUnloaded($"WaitForDialog: [{data.content}] Base screen has changed, which has left a coroutine waiting infinitely.  In the caller to WaitForDialog, set continueIfBaseScreenChanges to true and set callbackBaseScreenChanged if special handling needs to be done.");
        }
    }
    
    /// <summary>
    /// Button 1 is a localized Cancel that closes the dialog. The optional callbacks are wrapped in
    /// lambdas using ?., so passing null is fine.
    /// </summary>
    public void ShowWaitingDialog(string message, Action<Dialog> onDialogInstantiated = null, Action onCancel = null)
    {
        var data = new Dialog.Data
        {
            content = message,
            button1Text = "Cancel".Localize(),
            closeAutomatically = true,
            dialogInstantiated = (dialog) =>
            {
                onDialogInstantiated?.Invoke(dialog);
            },
            callback1 = () =>
            {
                onCancel?.Invoke();
            }
        };

        ShowDialog(data);
    }
    
    /// <summary>
    /// Sorting orders are given in ascending priority, so a higher priority draws above a lower
    /// one. Only ScreenSpaceOverlay canvases are numbered, and the Loading screen is left out.
    /// After each priority list the counter jumps by 10. For example, if the dictionary holds only
    /// Bottom with two overlay canvases and Hud with one, they get 0, 1 and 12. Reversing the
    /// flattened list makes the last-numbered screen the first in activeScreensSorted.
    /// </summary>
    private void RefreshScreenStack()
    {
        // update sorted screens list

        activeScreensSorted = activeScreensByPriority.SelectMany(kvp => kvp.Value).Reverse().ToList();

        // update sorting orders

        var sortIndex = 0;

        foreach (var kvp in activeScreensByPriority)
        {
            var screenDatas = kvp.Value;

            foreach (var screenData in screenDatas)
            {
                var canvas = screenData.canvas;

                if (canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay && screenData.name != ScreenName.Loading)
                {
                    canvas.sortingOrder = sortIndex;
                    sortIndex += 1;
                }
            }

            sortIndex += 10;
        }
    }

    /// <summary>
    /// Non-enum mapping IDs are ignored. The UI component handed on depends on the control: the
    /// component under the pointer for presses and double clicks, the selected component for Submit
    /// and navigation, and null otherwise. Scroll wheel input is dropped while the mouse is outside
    /// the game window.
    /// </summary>
    private void OnInputMappingSignaled(CoreInputControlMapping mapping)
    {
        if (!mapping.id.IsEnum()) return;
        IGameUIComponent gameUIComponent = null;
        switch ((InputManager.Controls)mapping.GetID())
        {
            case InputManager.Controls.PointerPress:
            case InputManager.Controls.DoubleClicked:
                gameUIComponent = InputManager.GetGameUIComponentAtPosition(mapping.data.GetPos());
                break;
            case InputManager.Controls.Submit:
                gameUIComponent = inputManager.GetSelectedGameUIComponent(true);
                break;
            case InputManager.Controls.ScrollUp:
            case InputManager.Controls.ScrollDown:
            case InputManager.Controls.Left:
            case InputManager.Controls.Right:
            case InputManager.Controls.Up:
            case InputManager.Controls.Down:
                gameUIComponent = inputManager.GetSelectedGameUIComponent(false);
                break;
            case InputManager.Controls.ScrollWheel:
                if (Input.mousePosition.x.INRANGE(0, Screen.width) == false) return;
                if (Input.mousePosition.y.INRANGE(0, Screen.height) == false) return;
                break;
        }

        OnGameUISignaled(mapping, gameUIComponent);
    }

    /// <summary>
    /// Also registered directly on GameUITriggered. Feedback is handled here. Otherwise the tooltip
    /// manager sees the input without consuming it, and the screens are then offered it top-down
    /// until one returns true.
    /// </summary>
    private void OnGameUISignaled(CoreInputControlMapping mapping, IGameUIComponent triggeredUI)
    {

        // IMPORTANT: We dont want to forward any inputs (e.g. closing dialogs) while the app is shutting down. Skip this step completely.
        if (LoadingScreen.IsApplicationQuitting())
        {
            Debug.Verbose(LogGroups.LoadingScreen, $"According to {nameof(LoadingScreen)}.{nameof(LoadingScreen.IsApplicationQuitting)}(), the game is shutting down - skip forwarding all inputs");
            return;
        }

        InputManager.Controls triggeredMappingID = inputManager.ResolveTriggeredMappingID(mapping, triggeredUI);

        // Capture screenshot and show feedback window
        if (triggeredMappingID == InputManager.Controls.Feedback)
        {
            StartCoroutine(TakeScreenshotAndShowFeedbackUI());
            return;
        }

        if (uiTooltipManager && uiTooltipManager.isActiveAndEnabled)
        {
            uiTooltipManager.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID, inputManager);
        }

        foreach (var screenData in activeScreensSorted)
        {
            if (screenData != null && screenData.screen != null && screenData.screen.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
            {
                return;
            }
        }
    }
    
    /// <summary>
    /// Unity writes the capture during the frame, so waiting for the end of the frame lets the
    /// feedback window open after the shot is taken and stay out of it.
    /// </summary>
    private IEnumerator TakeScreenshotAndShowFeedbackUI()
    {
        // Capture a screenshot, and update our feedback window with it
        ScreenCapture.CaptureScreenshot(FeedbackEntryUI.ScreenshotPathFilePathRaw);

        // Wait for screenshot action to complete
        yield return new WaitForEndOfFrame();

        // Close debug windows if they're open
        saveManager?.CloseAllDebugWindows();

        // Show feedback UI
        ToggleScreenActive(ScreenName.FeedbackEntry);
    }

    /// <summary>
    /// Meant for screens to call from their own input handling: Settings or Cancel toggles the
    /// settings screen and returns true to mark the input as consumed.
    /// </summary>
    public bool HandleCommonInputs(InputManager.Controls triggeredMappingID)
    {
        // Open settings from anywhere
        if (triggeredMappingID == InputManager.Controls.Settings ||
            triggeredMappingID == InputManager.Controls.Cancel)
        {
            ToggleScreenActive(ScreenName.Settings);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Keyboard counts as a controller here. Entering keyboard or gamepad from any other device
    /// picks a default selection, preferring the mouse highlight. Switching between keyboard and
    /// gamepad keeps the selection. Leaving them drops the selection unless it is an input field.
    /// Every registered active screen is then told about the change.
    /// </summary>
    private void OnInputModeChanged(InputDeviceType deviceID, InputDeviceType previousDeviceID)
    {
        var isControllerInputDevice = (deviceID == InputDeviceType.Keyboard || deviceID == InputDeviceType.Gamepad); 
        
        // If we just got into a controller mode, set the default selection
        if (isControllerInputDevice)
        {
            switch (previousDeviceID)
            {
                case InputDeviceType.Keyboard:
                case InputDeviceType.Gamepad:
                    // Keep current selection since we're basically switching from keyboard to gamepad. Just update the highlighting.
                    break;
                default:
                    SelectDefaultGameObject(true, true);
                    break;
                    
            }
        }
        
        // Clear game object selection when entering mouse mode
        else if (previousDeviceID == InputDeviceType.Keyboard || previousDeviceID == InputDeviceType.Gamepad)
        {
            var selectedUIObject = inputManager.GetSelectedGameUIComponent(false);
            if ((selectedUIObject as GameUISelectableInputField) == null)
            {
                inputManager.DeselectedEventSystemGameObject();
            }
        }
        
        // Forward input mode change to all screens
        foreach (var screenData in activeScreensSorted)
        {
            if (screenData != null && screenData.screen != null)
            {
                screenData.screen.OnInputModeChanged(deviceID, previousDeviceID);
            }
        }
    }

    /// <summary>
    /// Screens are made interactable from the top down until the first one that blocks
    /// interactions. That screen stays interactable and all below it do not. With [Dialog(blocks),
    /// Hud, Map], only Dialog is interactable. An unselectable selection is then dropped, and with
    /// navigation input a selection is chosen in the active screen.
    /// </summary>
    public void UpdateInteractable()
    {
        var isActive = true;
        foreach (var screenData in activeScreensSorted)
        {
            if (screenData != null && screenData.screen != null)
            {
                screenData.screen.SetScreenInteractable(isActive);

                if (isActive && screenData.screen.DoesBlockInteractions())
                {
                    isActive = false;
                }
            }
        }

        if (inputManager.GetSelectedGameUIComponent(false).CanBeSelected() == false)
        {
            inputManager.DeselectedEventSystemGameObject();
        }

        if (inputManager.currentInputModeUsesNavigation)
        {
            SelectGameUIInActiveScreen();
        }
    }

    /// <summary>
    /// Only Single and AdditiveFullScreen screens are affected: the topmost of them is made visible
    /// and every lower one is hidden. Additive screens keep whatever visibility they set
    /// themselves.
    /// </summary>
    private void UpdateVisible()
    {
        var isVisible = true;

        foreach (var screenData in activeScreensSorted)
        {
            ScreenScene screenScene = screenData != null ? GetScreenScene(screenData.name) : null;

            if (screenScene != null && screenData.screen != null)
            {
                if (screenScene.loadMode == LoadScreenMode.Single ||
                    screenScene.loadMode == LoadScreenMode.AdditiveFullScreen)
                {
                    screenData.screen.SetVisible(isVisible);
                    isVisible = false;
                }
            }
        }
    }

    /// <summary>
    /// reselect is passed on only when keeping the current selection or when falling back to
    /// GetDefaultGameUISelectable; the mouse-highlight path ignores it.
    /// </summary>
    public void SelectDefaultGameObject(bool keepCurSelection = false, bool useCurHighlighted = false, bool reselect = false)
    {
        // Only select when we're in a controller mode
        if (inputManager.currentInputModeUsesNavigation == false) return;
        
        // If keepCurSelection is true, we don't need to do anything since we already have a selection
        if (keepCurSelection && inputManager.GetSelectedGameUIComponent(false).CanBeSelected())
        {
            if (reselect)
                inputManager.ReselectSelectedUI();
            return;
        }
        
        // If keepCurSelection is false but useCurHighlighted is true, try setting the current highlight as the selection
        if (useCurHighlighted && InputManager.curHighlightedByMouse.CanBeSelected())
        {
            inputManager.SelectGameUIComponent(InputManager.curHighlightedByMouse, true, false);
            return;
        }
        
        // If we don't have a valid selection when we should, set the first valid selection
        inputManager.SelectGameUIComponent(GetDefaultGameUISelectable(), true, reselect);
    }
    
    /// <summary>
    /// Fallback chain: the first navigable screen from the top that offers a default, then the
    /// event system's default, then any active Unity Selectable that is an IGameUIComponent and can
    /// be selected, and finally null.
    /// </summary>
    public IGameUIComponent GetDefaultGameUISelectable()
    {
        if (activeScreensSorted.Count == 0) return null; // Sanity check, we should always have at least one screen active
        
        foreach (var screenData in activeScreensSorted)
        {
            if (screenData != null && screenData.screen != null && screenData.screen.AllowUINavigation())
            {
                var defaultSel = screenData.screen.GetUIToSelectWhenInteractable();
                if (defaultSel != null)
                {
                    return defaultSel;
                }
            }
        }
        
        Debug.Warning(LogGroups.UI, $"No default selectable found in any of these screens: " + activeScreensSorted.Select(s => s.name).Print(", "));

        var eventSysDefaultGameUISelectable = inputManager.GetEventSystemDefaultGameUIComponent();
        if (eventSysDefaultGameUISelectable.CanBeSelected()) return eventSysDefaultGameUISelectable;
        
        // Final fallback: just pick the first selectable possible
        foreach (var selectableCandidate in Selectable.allSelectablesArray)
        {
            if (selectableCandidate is IGameUIComponent gameUISelectableCandidate && gameUISelectableCandidate.CanBeSelected())
            {
                return gameUISelectableCandidate;
            }
        }

        return null;
    }

    /// <summary>
    /// Only the topmost navigable screen can keep the current selection. If that screen offers no
    /// candidate, the search moves down to the next navigable screen.
    /// </summary>
    private void SelectGameUIInActiveScreen()
    {
        var curSelectGameObj = inputManager.GetSelectedGameUIComponent(false)?.component?.gameObject;
        
        foreach (var screenData in activeScreensSorted)
        {
            if (screenData != null && screenData.screen != null && screenData.screen.AllowUINavigation())
            {
                if (curSelectGameObj != null && curSelectGameObj.scene == screenData.scene)
                {
                    return; // Current screen has selection and navigation allowed, don't change the selection
                }
                
                // Can the screen accept a UI selectable?
                var candidateSelectable = screenData.screen.GetUIToSelectWhenInteractable(false);
                if (candidateSelectable != null)
                {
                    inputManager.SelectGameUIComponent(candidateSelectable, true, false);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Inspector-authored link between a ScreenName and its scene. It defaults to Additive mode.
    /// </summary>
    [Serializable]
    private class ScreenScene
    {
        public ScreenName name;
        public LoadScreenMode loadMode = LoadScreenMode.Additive;
        public string sceneName = string.Empty;
    }

    /// <summary>
    /// Runtime record for one screen: the requested flags, the registered instance (null until
    /// RegisterScreen), and the callback to run when loading finishes.
    /// </summary>
    private class ScreenData
    {
        public ScreenName name;
        public IScreen screen;
        public bool active;
        public bool allowInitialization = true;
        public bool loading;
        public ScreenActiveCallback loadCallback;

        /// <summary>
        /// The canvas is found on first access from the screen's component or its parents and
        /// cached. It stays null while the screen is unregistered, and Unity's == null also
        /// re-fetches it after the cached canvas is destroyed.
        /// </summary>
        private Canvas _canvas;
        public Canvas canvas
        {
            get
            {
                if (this._canvas == null && this.screen is Component component)
                {
                    this._canvas = component.GetComponentInParent<Canvas>();
                }
                return this._canvas;
            }
        }
        /// <summary>
        /// Falls back to the default Scene, which is invalid, when the screen has no canvas;
        /// UnloadScene and the selection and HUD checks rely on this.
        /// </summary>
        public Scene scene => this.canvas.OrNull()?.gameObject.scene ?? default;
        public override string ToString() => $"{this.name}[{this.screen}, {this.active}]";
    }

    /// <summary>
    /// Single screens close other screens, unload non-kept scenes, enter the history and become the
    /// active scene. AdditiveFullScreen screens go through the loading queue and the visibility
    /// pass without closing anything. Additive screens are simply loaded on top.
    /// </summary>
    public enum LoadScreenMode
    {
        Single = 0,
        Additive,
        AdditiveFullScreen,
    }

    public delegate void ScreenActiveCallback(IScreen screen);

    /// <summary>
    /// Declaration order is stacking order: later members sort above earlier ones in
    /// activeScreensSorted and receive higher canvas sorting orders.
    /// </summary>
    public enum ScreenPriority
    {
        Bottom,
        Low,
        Normal,
        High,
        Hud,
        AboveHud,
        Top,
        LoadingScreen,
    }

    /// <summary>
    /// One-shot callbacks per screen name, run and cleared by DoSetScreenActive on the next
    /// deactivation.
    /// </summary>
    private Dictionary<ScreenName, List<ScreenActiveCallback>> deactivateCallbacks = new Dictionary<ScreenName, List<ScreenActiveCallback>>();
    /// <summary>
    /// Callbacks waiting for a screen that is not yet active. They are moved into loadCallback when
    /// a load starts, or run with null when activation cannot load anything.
    /// </summary>
    private Dictionary<ScreenName, List<ScreenActiveCallback>> activateCallbacks = new Dictionary<ScreenName, List<ScreenActiveCallback>>();

    /// <summary>
    /// Names of shown Single screens, most recent first, each at most once; BackToPreviousScreen
    /// reads from index 1.
    /// </summary>
    private List<ScreenName> singleScreenHistory = new List<ScreenName>();
}
