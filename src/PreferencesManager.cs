/*
 * Keeps the game's settings in two JSON-backed stores, one saved per signed-in player and one per
 * machine, and exposes each setting as a property on a single MonoBehaviour reachable through the
 * static Instance. Both stores share PreferencesBase: until a load assigns the backing object,
 * reads come from a separate default object and each setter returns without writing. A typical
 * setter writes the field, dispatches that setting's Signal and then queues a save task that
 * carries a JSON snapshot. Start creates the stores and starts both loads. A player ID change
 * clears both stores, reloads them and dispatches their signals again so listeners pick up the new
 * values.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LansaLix;
using LansaLix.Loading;
using LansaLix.Logging;
using static LansaLix.Platform;
using UnityEngine;
using Log = LansaLix.Logging.Log;

/// <summary>
/// Registered with DepInjector only from the local store's first load callback, and removed again
/// in OnDestroy.
/// </summary>
public sealed class PreferencesManager : MonoBehaviour, IProvider 
{
    /// <summary>
    /// Color table set in the Inspector; AccessibilityColors reaches it through the static
    /// Instance, so those lookups need Start to have run first.
    /// </summary>
    [SerializeField] private ColorDisplayData colorDisplayData;

    /// <summary>
    /// Matches any character that is not a hex digit; GetColor deletes every match before parsing.
    /// </summary>
    private const string AccessibilityColorRegex = "[^a-fA-F0-9]";
    public const string UnknownField = "UNKNOWN";

    /// <summary>
    /// Serialized inside the primary preferences, so the four custom hex strings are saved per
    /// player. Its methods take the color mode and color table from Instance rather than from
    /// fields of their own.
    /// </summary>
    [Serializable]
    public sealed class AccessibilityColors
    {
        [SerializeField] string positiveColor = "#FFFFFF";
        [SerializeField] string negativeColor = "#FFFFFF";
        [SerializeField] string persistentColor = "#FFFFFF";
        [SerializeField] string triggerColor = "#FFFFFF";

        /// <summary>
        /// Returns the default color defined by the game for the defined colorType.
        /// </summary>
        public Color GetDefaultColor(ColorDisplayData.ColorType colorType)
        {
            return Instance.colorDisplayData.GetDefaultColor(colorType);
        }

        /// <summary>
        /// Depending on the gameplay colorblind mode, returns the appropriate
        /// color to use based on the description stored in ColorDefinitions.cs
        /// </summary>
        /// <param name="colorType">The type of color desired from the gameplay</param>
        public Color GetColor(ColorDisplayData.ColorType colorType)
        {
            // Any mode other than Custom uses the color table's entry for that mode and ignores
            // the stored strings.
            var mode = Instance.ColorblindMode;
            if (mode != AccessibilityColorMode.Custom)
            {
                return Instance.colorDisplayData.GetColor(colorType, mode);
            }

            // A ColorType with no case below keeps this fallback string and takes the parse path,
            // not the default-color branch.
            var defaultColor = "#FFFFFF";
            switch (colorType)
            {
                case ColorDisplayData.ColorType.Positive:
                    defaultColor = positiveColor;
                    break;
                case ColorDisplayData.ColorType.Negative:
                    defaultColor = negativeColor;
                    break;
                case ColorDisplayData.ColorType.Persistent:
                    defaultColor = persistentColor;
                    break;
                case ColorDisplayData.ColorType.Trigger:
                    defaultColor = triggerColor;
                    break;
            }

            // A null or empty stored string skips parsing and returns the game's default color for
            // the type.
            if (string.IsNullOrEmpty(defaultColor))
            {
                return Instance.colorDisplayData.GetDefaultColor(colorType);
            }

            // Removes every non-hex character and puts back a single leading '#'. Example: " #12
            // 34Ab " becomes "#1234Ab", while "xyz" becomes just "#".
            defaultColor = "#" + Regex.Replace(defaultColor, AccessibilityColorRegex, string.Empty);
            var parsedColor = Color.white;
            // If parsing fails, as it does for a bare "#", control falls through to the game's
            // default color below.
            if (ColorUtility.TryParseHtmlString(defaultColor, out parsedColor))
            {
                return parsedColor;
            }

            return Instance.colorDisplayData.GetDefaultColor(colorType);
        }
    }

    /// <summary>
    /// Per-player store: IsSavedPerUser returns true, so loading is skipped while no player ID is
    /// present and each save asserts that a player is signed in.
    /// </summary>
    private sealed class PreferencesPrimary : PreferencesBase<PreferencesPrimary.PreferenceItems>
    {
        public override string GetPreferencesDirectory()
        {
            return SaveDir.GetPreferencesDirectory();
        }

        public override string GetPreferencesProductionDirectory()
        {
            return SaveDir.GetProductionSaveDir().GetPreferencesDirectory();
        }

        public override string GetPreferencesFileName()
        {
            return "preferences.json";
        }

        protected override bool IsSavedPerUser()
        {
            return true;
        }

        /// <summary>
        /// The field initializers are the values seen before a load and for any field the saved
        /// JSON lacks.
        /// </summary>
        [Serializable]
        public sealed class PreferenceItems
        {
            [SerializeField] public SoundManager.GameAudioSettings audioSettings = SoundManager.GameAudioSettings.CreateDefault();

            [SerializeField] public SaveManager.GameSpeed gameSpeed;
            [SerializeField] public bool battlePreviewEnabled = false;
            [SerializeField] public bool roomDragScroll = true;
            [SerializeField] public bool loreTooltipsEnabled = false;
            [SerializeField] public bool tipTooltipsEnabled = true;
            [SerializeField] public UserKeyMappings keyMappings = new UserKeyMappings();
            [SerializeField] public string language = string.Empty;
            [SerializeField] public bool livePresenceUIEnabled = true;
            /// <summary>
            /// Starts at 100; the ScrollSensitivity setter stores and dispatches values without any
            /// range check.
            /// </summary>
            [SerializeField] public int scrollSensitivity = 100;
            [SerializeField] public bool battleBackgroundStaticEnabled = false;
            [SerializeField] public bool enableCameraShake = true;
            [SerializeField] public bool googlyEyesEnabled = false;
            [SerializeField] public bool streamerMode = false;
            [SerializeField] public AccessibilityColors accessibilityColors = new AccessibilityColors();
            /// <summary>
            /// Under Default the game's color table is used; only Custom reads accessibilityColors.
            /// </summary>
            [SerializeField] public AccessibilityColorMode colorMode = AccessibilityColorMode.Default;
            /// <summary>
            /// Stays Unset until SetUIScaleMode is called; GetUIScaleMode substitutes the
            /// platform's initial mode for it.
            /// </summary>
            [SerializeField] public UIScaleMode uiScaleMode = UIScaleMode.Unset;
            [SerializeField] public bool crossNetworkPlayEnabled = true;
        }
    }
        
    /// <summary>
    /// Per-machine store: IsSavedPerUser returns false, so it loads and saves even when no player
    /// is signed in, and writes preferences-local.json under the local preferences directory.
    /// </summary>
    private sealed class PreferencesLocal : PreferencesBase<PreferencesLocal.PreferenceLocalItems>
    {
        public override string GetPreferencesDirectory()
        {
            return SaveDir.GetPreferencesLocalDirectory();
        }

        public override string GetPreferencesProductionDirectory()
        {
            return SaveDir.GetProductionSaveDir().GetPreferencesLocalDirectory();
        }

        public override string GetPreferencesFileName()
        {
            return "preferences-local.json";
        }

        protected override bool IsSavedPerUser()
        {
            return false;
        }

        [Serializable]
        public sealed class PreferenceLocalItems
        {
            [SerializeField] public VideoPlaybackBackend pcVideoPlaybackBackend = VideoPlaybackBackend.AVProVideo;
            [SerializeField] public float safeZoneAdjustPct;
            /// <summary>
            /// Becomes true on the first accepted SafeZoneAdjustPct write and is saved along with
            /// it, which tells a chosen zero apart from a value never set.
            /// </summary>
            [SerializeField] public bool hasSafeZoneBeenSet;
            [SerializeField] public GraphicsSettingsManager.ScreenSettings screenSettings = GraphicsSettingsManager.ScreenSettings.CreateDefault();
            [SerializeField] public GraphicsSettingsManager.GraphicsQuality graphicsQuality = GraphicsSettingsManager.GraphicsQuality.CreateDefault();
        }
    }
    
    /// <summary>
    /// Shared load and save logic. T must be a class with a parameterless constructor, because both
    /// the default object and each freshly loaded object are built with new T() and then filled by
    /// JsonUtility.
    /// </summary>
    private abstract class PreferencesBase<T> where T : class, new()
    {
        /// <summary>
        /// Returned by Preferences while nothing is loaded. The manager's setters refuse to write
        /// while IsUsingDefault is true.
        /// </summary>
        private T _preferencesDefault = new T();

        /// <summary>
        /// Together with _loadingUser this lets StartLoadingPreferences ignore repeated requests
        /// for the same player while a load is queued; a request for a different player queues a
        /// second load.
        /// </summary>
        private bool _loading;
        private string _loadingUser;
        /// <summary>
        /// Null means not loaded yet or cleared by Clear; LoadPreferencesAsync assigns it before it
        /// reads the file.
        /// </summary>
        private T _preferences;

        public T Preferences => IsUsingDefault() ? _preferencesDefault : _preferences;

        public abstract string GetPreferencesDirectory();

        public abstract string GetPreferencesProductionDirectory();

        public abstract string GetPreferencesFileName();

        protected abstract bool IsSavedPerUser();

        public bool IsUsingDefault()
        {
            return _preferences == null;
        }

        /// <summary>
        /// Makes Preferences fall back to the defaults and reopens StartLoadingPreferences for a
        /// new load; _loading is left as it is.
        /// </summary>
        public void Clear()
        {
            _preferences = null;
        }

        /// <summary>
        /// Queues a load task for the current player ID. doneCallback runs either straight away
        /// from one of the early returns below or from the task's final lambda.
        /// </summary>
        public void StartLoadingPreferences(Action doneCallback = null)
        {
            // A load that is already done or in flight for this player makes no new task. The
            // callback runs at once, so a caller arriving during a load is told before that load
            // finishes.
            if (_preferences != null || _loading && _loadingUser == AppManager.PlatformServices.GetPlayerUniquePlatformID())
            {
                doneCallback?.Invoke();
                return;
            }

            // A per-player store with nobody signed in stays on defaults. The callback still runs,
            // so handlers such as NotifyAllPrimaryChanged dispatch the default values.
            if (IsSavedPerUser() && !AppManager.PlatformServices.HasPlayerID())
            {
                doneCallback?.Invoke();
                return;
            }

            // Set before the task is queued, so a second call for the same player takes the early
            // return above.
            _loading = true;
            _loadingUser = AppManager.PlatformServices.GetPlayerUniquePlatformID();

            var restrictId = new SaveDataFileTaskBase.RestrictId(SaveDataFileTaskBase.FileType.Prefs, null, SaveDataFileTaskBase.FileOp.Load);

            // The first lambda does the load, the error lambda logs file errors with the save
            // error text key, and the last lambda clears _loading and then forwards doneCallback.
            // Start's provider registration and the notify-all handlers run from there.
            LoadingScreen.AddTask(new SaveDataFileTask(async loadingTask => { await LoadPreferencesAsync(loadingTask); },LoadingScreen.DisplayStyle.Spinner, "Load-" + GetType().Name, AppManager.PlatformServices.GetPlayerUniquePlatformID(), restrictId, false, (Exception ex) =>
            {
                SaveManager.LogFileIOError(ex, nameof(Loctable.SaveManager_SaveErrorText));
            }, () =>
            {
                _loading = false;
                doneCallback?.Invoke();
            }));
        }

        private async Task LoadPreferencesAsync(SaveDataFileTaskBase loadingTask)
        {
            // If the task's user check fails, _preferences stays null and the store keeps serving
            // defaults.
            if (!loadingTask.IsValidUser(IsSavedPerUser()))
            {
                return;
            }

            // From here IsUsingDefault is false, so the manager's getters return constructor
            // values and its setters accept writes even while the file read below is still
            // pending.
            _preferences = new T();

            var filePath = System.IO.Path.Combine(GetPreferencesDirectory(), GetPreferencesFileName());

            // Awaited before the existence check, so FileExists and the read see filePath as it is
            // after this call.
            await SaveManager.CopyDataFileFromProduction(filePath, System.IO.Path.Combine(GetPreferencesProductionDirectory(), GetPreferencesFileName()));

            var operationSucceeded = await SaveDataIO.FileExists(filePath);
            if (operationSucceeded)
            {
                Log.Verbose(LogGroups.Engine, $"Initial load of preferences file: {filePath}");

                try
                {
                    // Overwriting the new object keeps constructor values for any field the JSON
                    // lacks. Example: a file without scrollSensitivity leaves it at 100.
                    JsonUtility.FromJsonOverwrite(await SaveDataIO.ReadAllText(filePath), _preferences);
                }
                catch (Exception ex)
                {
                    // Preferences resolves to _preferences here because it was assigned above, so
                    // the file is rewritten from that object's current contents.
                    Log.Error(LogGroups.Engine, $"Error loading preferences (defaults will be used): {filePath}\n\n{ex}");
                    // if we are loading a not normal data file, then resave it!
                    await SavePreferencesAsync(loadingTask, JsonUtility.ToJson(Preferences));
                }
            }
            else
            {
                // When no file exists, the constructor values are written out so the next load
                // finds a file.
                Log.Verbose(LogGroups.Engine, $"Initial creation of preferences file: {filePath}");

                await SavePreferencesAsync(loadingTask, JsonUtility.ToJson(Preferences));
            }
        }

        /// <summary>
        /// Takes the JSON snapshot at call time, so each setter call queues its own save holding
        /// the values of that moment; later edits are carried by later saves.
        /// </summary>
        public void StartSavingPreferences()
        {
            Log.Assert(!IsSavedPerUser() || AppManager.PlatformServices.HasPlayerID(), LogGroups.Save, "StartSavingPreferences: No player is signed in");

            var finalPreferenceData = JsonUtility.ToJson(Preferences);

            var restrictId = new SaveDataFileTaskBase.RestrictId(SaveDataFileTaskBase.FileType.Prefs, null, SaveDataFileTaskBase.FileOp.Save);

            LoadingScreen.AddTask(new SaveDataFileTask(async loadingTask => { await SavePreferencesAsync(loadingTask, finalPreferenceData); }, LoadingScreen.DisplayStyle.Background, "Save-" + GetType().Name, AppManager.PlatformServices.GetPlayerUniquePlatformID(), restrictId, true));
        }

        private async Task SavePreferencesAsync(SaveDataFileTaskBase loadingTask, string dataAsJson)
        {
            if (!loadingTask.IsValidUser(IsSavedPerUser()))
            {
                return;
            }

            // When the task reports that saves are too frequent, this write is dropped. Every
            // snapshot holds the complete JSON, so any later save still writes all values.
            if (await (loadingTask?.RestrictFrequencyOfSaves() ?? Task.FromResult(false)))
            {
                return;
            }

            // IO exceptions are logged and swallowed, so the load path that calls this carries on
            // and the in-memory values stay as they were set.
            try
            {
                // Creates the directory on first save so the write below has a target.
                if (!await SaveDataIO.DirectoryExists(GetPreferencesDirectory()))
                {
                    await SaveDataIO.DirectoryCreate(GetPreferencesDirectory());
                }

                var destinationFile = System.IO.Path.Combine(GetPreferencesDirectory(), GetPreferencesFileName());
                await SaveDataIO.WriteAllTextWithBackup(destinationFile, dataAsJson);
            }
            catch (Exception ex)
            {
                SaveManager.LogFileIOError(ex, nameof(Loctable.SaveManager_SaveErrorText));
            }
        }
    }

    /// <summary>
    /// Dispatched with the whole audio settings object after any audio setter and from
    /// NotifyAllPrimaryChanged.
    /// </summary>
    public Signal<SoundManager.GameAudioSettings> audioPreferencesChanged = new Signal<SoundManager.GameAudioSettings>();
    /// <summary>
    /// Reads through Preferences, so before a load this returns the default object's audio
    /// settings.
    /// </summary>
    public SoundManager.GameAudioSettings AudioSettings => _preferencesPrimary.Preferences.audioSettings;

    public enum VideoPlaybackBackend 
    {
        AVProVideo,
        Unity
    }
    /// <summary>
    /// Kept in the per-machine file; the setter saves but dispatches no signal.
    /// </summary>
    public VideoPlaybackBackend VideoBackend
    {
        get => _preferencesLocal.Preferences.pcVideoPlaybackBackend;
        set
        {
            if (_preferencesLocal.IsUsingDefault())
            {
                return;
            }
                    
            _preferencesLocal.Preferences.pcVideoPlaybackBackend = value;
            _preferencesLocal.StartSavingPreferences();
        }
    }

    public Signal<SaveManager.GameSpeed> gameSpeedChanged = new Signal<SaveManager.GameSpeed>();
    public Signal<bool> battlePreviewChanged = new Signal<bool>();

    public Signal<GraphicsSettingsManager.ScreenSettings> screenSettingsPreferenceChanged = new Signal<GraphicsSettingsManager.ScreenSettings>();
    public Signal<GraphicsSettingsManager.GraphicsQuality> graphicsQualityPreferenceChanged = new Signal<GraphicsSettingsManager.GraphicsQuality>();
    public Signal<UserKeyMappings> keyMappingsChanged = new Signal<UserKeyMappings>();
    public Signal<string> languageChanged = new Signal<string>();
    public Signal<int> scrollSensitivityChanged = new Signal<int>();

    public Signal<bool> battleBackgroundStaticChanged = new Signal<bool>();

    public Signal<bool> enableCameraShakeChanged = new Signal<bool>();

    public Signal<bool> streamerModeChanged = new Signal<bool>();

    public Signal<UIScaleMode> uiScaleModeChanged = new Signal<UIScaleMode>();

    /// <summary>
    /// Set in Start and cleared in OnDestroy only while it still points at this instance, so
    /// destroying an older manager does not wipe a newer one's assignment.
    /// </summary>
    public static PreferencesManager Instance = null;

    public bool GlobalAudioMuted
    {
        // does NOT mute Mixer bus! The mixer bus mute is a SEPARATE variable

        get => AudioSettings.globalMuted;
        set
        {
            if (_preferencesPrimary.IsUsingDefault())
            {
                return;
            }
            _preferencesPrimary.Preferences.audioSettings.globalMuted = value;
            audioPreferencesChanged.Dispatch(_preferencesPrimary.Preferences.audioSettings);
            _preferencesPrimary.StartSavingPreferences();
        }
    }

    public bool SfxAudioMuted
    {
        get => AudioSettings.sfxMuted;
        set
        {
            if (_preferencesPrimary.IsUsingDefault())
            {
                return;
            }
            _preferencesPrimary.Preferences.audioSettings.sfxMuted = value;
            audioPreferencesChanged.Dispatch(_preferencesPrimary.Preferences.audioSettings);
            _preferencesPrimary.StartSavingPreferences();
        }
    }


    public bool MusicAudioMuted
    {
        get => AudioSettings.musicMuted;
        set
        {
            if (_preferencesPrimary.IsUsingDefault())
            {
                return;
            }
            _preferencesPrimary.Preferences.audioSettings.musicMuted = value;
            audioPreferencesChanged.Dispatch(_preferencesPrimary.Preferences.audioSettings);
            _preferencesPrimary.StartSavingPreferences();
        }
    }

    public bool MutedInBackground
    {
        get => AudioSettings.mutedInBackground;
        set
        {
            if (_preferencesPrimary.IsUsingDefault())
            {
                return;
            }
            _preferencesPrimary.Preferences.audioSettings.mutedInBackground = value;
            audioPreferencesChanged.Dispatch(_preferencesPrimary.Preferences.audioSettings);
            _preferencesPrimary.StartSavingPreferences();
        }
    }

    /// <summary>
    /// Volumes are stored exactly as given; nothing here clamps them.
    /// </summary>
    public float GlobalAudioVolume
    {
        get => AudioSettings.globalVolume;
        set
        {
            if (_preferencesPrimary.IsUsingDefault())
            {
                return;
            }
            _preferencesPrimary.Preferences.audioSettings.globalVolume = value;
            audioPreferencesChanged.Dispatch(_preferencesPrimary.Preferences.audioSettings);
            _preferencesPrimary.StartSavingPreferences();
        }
    }

    public float SfxAudioVolume
    {
        get => AudioSettings.sfxVolume;
        set
        {
            if (_preferencesPrimary.IsUsingDefault())
            {
                return;
            }
            _preferencesPrimary.Preferences.audioSettings.sfxVolume = value;
            audioPreferencesChanged.Dispatch(_preferencesPrimary.Preferences.audioSettings);
            _preferencesPrimary.StartSavingPreferences();
        }
    }

    public float MusicAudioVolume
    {
        get => AudioSettings.musicVolume;
        set
        {
            if (_preferencesPrimary.IsUsingDefault())
            {
                return;
            }
            _preferencesPrimary.Preferences.audioSettings.musicVolume = value;
            audioPreferencesChanged.Dispatch(_preferencesPrimary.Preferences.audioSettings);
            _preferencesPrimary.StartSavingPreferences();
        }
    }

    public SaveManager.GameSpeed GameSpeedMode
    {
        get => _preferencesPrimary.Preferences.gameSpeed;
        set
        {
            if (_preferencesPrimary.IsUsingDefault())
            {
                return;
            }
            _preferencesPrimary.Preferences.gameSpeed = value;
            gameSpeedChanged?.Dispatch(_preferencesPrimary.Preferences.gameSpeed);
            _preferencesPrimary.StartSavingPreferences();
        }
    }

    public enum AccessibilityColorMode
    {
        Default,
        RedGreen,
        BlueYellow,
        Custom = 99
    }

    /// <summary>
    /// The setter saves but dispatches no signal. AccessibilityColors.GetColor reads this on every
    /// call, so the new mode applies from the next lookup.
    /// </summary>
    public AccessibilityColorMode ColorblindMode
    {
        get => _preferencesPrimary.Preferences.colorMode;
        set
        {
            if (_preferencesPrimary.IsUsingDefault())
            {
                return;
            }
            _preferencesPrimary.Preferences.colorMode = value;
            _preferencesPrimary.StartSavingPreferences();
        }
    }

    /// <summary>
    /// In battle mode, the passed activeGameSpeed is flipped: Ultra goes to SuperUltra, SuperUltra
    /// goes to Ultra, and any other speed is left alone. Otherwise the stored speed cycles Normal,
    /// Fast, Ultra, SuperUltra and back to Normal, and activeGameSpeed is ignored. Example: stored
    /// Fast outside battle becomes Ultra. Each change goes through GameSpeedMode, so it is dropped
    /// while defaults are in use.
    /// </summary>
    public void ToggleGameSpeed(SaveManager.GameSpeed activeGameSpeed, bool isBattleMode)
    {
        if (isBattleMode)
        {
            switch (activeGameSpeed)
            {
                case SaveManager.GameSpeed.Ultra:
                {
                    GameSpeedMode = SaveManager.GameSpeed.SuperUltra;
                    break;
                }
                case SaveManager.GameSpeed.SuperUltra:
                {
                    GameSpeedMode = SaveManager.GameSpeed.Ultra;
                    break;
                }
            }
        }
        else
        {
            switch (_preferencesPrimary.Preferences.gameSpeed)
            {
                case SaveManager.GameSpeed.Normal:
                {
                    GameSpeedMode = SaveManager.GameSpeed.Fast;
                    break;
                }
                case SaveManager.GameSpeed.Fast:
                {
                    GameSpeedMode = SaveManager.GameSpeed.Ultra;
                    break;
                }
                case SaveManager.GameSpeed.Ultra:
                {
                    GameSpeedMode = SaveManager.GameSpeed.SuperUltra;
                    break;
                }
                case SaveManager.GameSpeed.SuperUltra:
                {
                    GameSpeedMode = SaveManager.GameSpeed.Normal;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// This setter and the others below that dispatch nothing only save, so consumers see a change
    /// only by reading the getter again.
    /// </summary>
    public bool RoomDragScroll 
    {
        get => _preferencesPrimary.Preferences.roomDragScroll;
        set
        {
            if (_preferencesPrimary.IsUsingDefault())
            {
                return;
            }
            _preferencesPrimary.Preferences.roomDragScroll = value;
            _preferencesPrimary.StartSavingPreferences();
        }
    }

    public bool LoreTooltipsEnabled
    {
        get => _preferencesPrimary.Preferences.loreTooltipsEnabled;
        set
        {
            if (_preferencesPrimary.IsUsingDefault())
            {
                return;
            }
            _preferencesPrimary.Preferences.loreTooltipsEnabled = value;
            _preferencesPrimary.StartSavingPreferences();
        }
    }

    public bool TipTooltipsEnabled
    {
        get => _preferencesPrimary.Preferences.tipTooltipsEnabled;
        set
        {
            if (_preferencesPrimary.IsUsingDefault())
            {
                return;
            }
            _preferencesPrimary.Preferences.tipTooltipsEnabled = value;
            _preferencesPrimary.StartSavingPreferences();
        }
    }

    public bool BattleBackgroundStaticEnabled
    {
        get => _preferencesPrimary.Preferences.battleBackgroundStaticEnabled;
        set
        {
            if (_preferencesPrimary.IsUsingDefault())
            {
                return;
            }
            _preferencesPrimary.Preferences.battleBackgroundStaticEnabled = value;
            battleBackgroundStaticChanged?.Dispatch(_preferencesPrimary.Preferences.battleBackgroundStaticEnabled);
            _preferencesPrimary.StartSavingPreferences();
        }
    }

    public bool CameraShakeEnabled
    {
        get => _preferencesPrimary.Preferences.enableCameraShake;
        set
        {
            if (_preferencesPrimary.IsUsingDefault())
            {
                return;
            }
            _preferencesPrimary.Preferences.enableCameraShake = value;
            enableCameraShakeChanged?.Dispatch(_preferencesPrimary.Preferences.enableCameraShake);
            _preferencesPrimary.StartSavingPreferences();
        }
    }

    public bool GooglyEyesEnabled
    {
        get => _preferencesPrimary.Preferences.googlyEyesEnabled;
        set
        {
            if (_preferencesPrimary.IsUsingDefault())
            {
                return;
            }
            _preferencesPrimary.Preferences.googlyEyesEnabled = value;
            _preferencesPrimary.StartSavingPreferences();
        }
    }

    public bool StreamerModeEnabled
    {
        get => _preferencesPrimary.Preferences.streamerMode;
        set
        {
            if (_preferencesPrimary.IsUsingDefault())
            {
                return;
            }
            _preferencesPrimary.Preferences.streamerMode = value;
            streamerModeChanged?.Dispatch(_preferencesPrimary.Preferences.streamerMode);
            _preferencesPrimary.StartSavingPreferences();
        }
    }

    /// <summary>
    /// Routes through the ScreenSettings setter, so the defaults guard,
    /// screenSettingsPreferenceChanged and the local save all apply there.
    /// </summary>
    public GraphicsSettingsManager.ResolutionSetting ScreenResolution
    {
        get => ScreenSettings.resolution;
        set
        {
            var newScreenSettings = ScreenSettings;
            newScreenSettings.resolution = value;
            ScreenSettings = newScreenSettings;
        }
    }

    /// <summary>
    /// The setter builds a new ResolutionSetting with Create from the current resolution and the
    /// new flag, then stores it through ScreenResolution.
    /// </summary>
    public bool FullScreen
    {
        get => ScreenResolution.fullScreen;
        set => ScreenResolution = GraphicsSettingsManager.ResolutionSetting.Create(ScreenResolution, value);
    }

    public GraphicsSettingsManager.ScreenSettings ScreenSettings
    {
        get => _preferencesLocal.Preferences.screenSettings;
        set
        {
            if (_preferencesLocal.IsUsingDefault())
            {
                return;
            }
            _preferencesLocal.Preferences.screenSettings = value;
            screenSettingsPreferenceChanged.Dispatch(_preferencesLocal.Preferences.screenSettings);
            _preferencesLocal.StartSavingPreferences();
        }
    }

    public GraphicsSettingsManager.GraphicsQuality GraphicsQuality
    {
        get => _preferencesLocal.Preferences.graphicsQuality;
        set
        {
            if (_preferencesLocal.IsUsingDefault())
            {
                return;
            }
            _preferencesLocal.Preferences.graphicsQuality = value;
            graphicsQualityPreferenceChanged.Dispatch(_preferencesLocal.Preferences.graphicsQuality);
            _preferencesLocal.StartSavingPreferences();
        }
    }

    /// <summary>
    /// The getter is true only when the current quality Equals the high preset, so any other
    /// combination reads false. Setting false stores the low preset.
    /// </summary>
    public bool HighGraphicsQuality
    {
        get => GraphicsQuality.Equals(GraphicsSettingsManager.GraphicsQuality.CreateHighQuality());
        set => GraphicsQuality = value ? GraphicsSettingsManager.GraphicsQuality.CreateHighQuality() : GraphicsSettingsManager.GraphicsQuality.CreateLowQuality();
    }

    /// <summary>
    /// Reads the current FullScreen first, so only the resolution changes and the window mode stays
    /// as it was.
    /// </summary>
    public void SetScreenResolutionButPreserveFullScreen(GraphicsSettingsManager.ResolutionSetting newResolution)
    {
        ScreenResolution = GraphicsSettingsManager.ResolutionSetting.Create(newResolution, FullScreen);
    }


    /// <summary>
    /// The getter returns Copy() of the stored mappings rather than the stored object. The setter
    /// ignores null, stores value.Copy(), dispatches a further Copy(), then raises
    /// CoreSignals.ControlMappingChanged before saving.
    /// </summary>
    public UserKeyMappings KeyMappings
    {
        get => _preferencesPrimary.Preferences.keyMappings.Copy();
        set
        {
            if (value == null)
            {
                return;
            }

            if (_preferencesPrimary.IsUsingDefault())
            {
                return;
            }
            _preferencesPrimary.Preferences.keyMappings = value.Copy();
            keyMappingsChanged.Dispatch(_preferencesPrimary.Preferences.keyMappings.Copy());
            CoreSignals.ControlMappingChanged.Dispatch();
            _preferencesPrimary.StartSavingPreferences();
        }
    }
    public string Language
    {
        get => _preferencesPrimary.Preferences.language;
        set
        {
            if (_preferencesPrimary.IsUsingDefault())
            {
                return;
            }
            _preferencesPrimary.Preferences.language = value;
            languageChanged.Dispatch(_preferencesPrimary.Preferences.language);
            _preferencesPrimary.StartSavingPreferences();
        }
    }

    public bool BattlePreviewEnabled
    {
        get => _preferencesPrimary.Preferences.battlePreviewEnabled;
        set
        {
            if (_preferencesPrimary.IsUsingDefault())
            {
                return;
            }
            _preferencesPrimary.Preferences.battlePreviewEnabled = value;
            battlePreviewChanged?.Dispatch(_preferencesPrimary.Preferences.battlePreviewEnabled);
            _preferencesPrimary.StartSavingPreferences();
        }
    }

    /// <summary>
    /// Goes through BattlePreviewEnabled, so toggling while defaults are in use does nothing.
    /// </summary>
    public void ToggleBattlePreviewEnabled()
    {
        BattlePreviewEnabled = !BattlePreviewEnabled;
    }

    public bool LivePresenceUIEnabled
    {
        get => _preferencesPrimary.Preferences.livePresenceUIEnabled;
        set
        {
            if (_preferencesPrimary.IsUsingDefault())
            {
                return;
            }
            _preferencesPrimary.Preferences.livePresenceUIEnabled = value;
            _preferencesPrimary.StartSavingPreferences();
        }
    }

    /// <summary>
    /// No range check: zero or negative values are stored and dispatched as given.
    /// </summary>
    public int ScrollSensitivity
    {
        get => _preferencesPrimary.Preferences.scrollSensitivity;
        set
        {
            if (_preferencesPrimary.IsUsingDefault())
            {
                return;
            }
            _preferencesPrimary.Preferences.scrollSensitivity = value;
            scrollSensitivityChanged.Dispatch(_preferencesPrimary.Preferences.scrollSensitivity);
            _preferencesPrimary.StartSavingPreferences();
        }
    }

    public bool CrossNetworkPlayEnabled
    {
        get => _preferencesPrimary.Preferences.crossNetworkPlayEnabled;
        set
        {
            if (_preferencesPrimary.IsUsingDefault())
            {
                return;
            }
            _preferencesPrimary.Preferences.crossNetworkPlayEnabled = value;
            _preferencesPrimary.StartSavingPreferences();
        }
    }

    /// <summary>
    /// Returns the stored object itself; before a load, that is the default object's instance.
    /// </summary>
    public AccessibilityColors GetAccessibilityColors()
    {
        return _preferencesPrimary.Preferences.accessibilityColors;
    }

    /// <summary>
    /// Per-machine setting. A write also sets hasSafeZoneBeenSet and dispatches the value on
    /// CoreSignals.SafeZoneAdjustmentChanged, not on a signal of this class.
    /// </summary>
    public float SafeZoneAdjustPct
    {
        get => _preferencesLocal.Preferences.safeZoneAdjustPct;
        set
        {
            if (_preferencesLocal.IsUsingDefault())
            {
                return;
            }
                    
            _preferencesLocal.Preferences.safeZoneAdjustPct = value;
            _preferencesLocal.Preferences.hasSafeZoneBeenSet = true;
            CoreSignals.SafeZoneAdjustmentChanged.Dispatch(value);
            _preferencesLocal.StartSavingPreferences();
        }
    }

    /// <summary>
    /// False until a safe-zone write is accepted or a loaded file holds true.
    /// </summary>
    public bool HasSafeZoneBeenSet => _preferencesLocal.Preferences.hasSafeZoneBeenSet;

    public enum UIScaleMode
    {
        /// <summary>
        /// Used to indicate that the user has not chosen a UIScaleMode yet and we should by default use the value from the PlatformServices
        /// </summary>
        Unset,
        Default,
        Large
    }

    /// <summary>
    /// Unset, the constructor value, defers to the platform's initial mode on every call, and
    /// nothing is written back. Example: a fresh store on a platform that returns Large gives
    /// Large, so UseLargeUIScale is true.
    /// </summary>
    public UIScaleMode GetUIScaleMode()
    {
        UIScaleMode scale = _preferencesPrimary.Preferences.uiScaleMode;
        if (scale == UIScaleMode.Unset)
        {
            return AppManager.PlatformServices.GetInitialUIScaleMode();
        }
        else
        {
            return scale;
        }
    }

    /// <summary>
    /// Storing Unset brings back the platform fallback. The signal carries the argument as passed,
    /// so listeners receive Unset rather than the resolved mode.
    /// </summary>
    public void SetUIScaleMode(UIScaleMode uiScaleMode)
    {
        if (_preferencesPrimary.IsUsingDefault())
        {
            return;
        }
        _preferencesPrimary.Preferences.uiScaleMode = uiScaleMode;
        uiScaleModeChanged.Dispatch(uiScaleMode);
        _preferencesPrimary.StartSavingPreferences();
    }

    public bool UseLargeUIScale()
    {
        return GetUIScaleMode() == UIScaleMode.Large;
    }

    /// <summary>
    /// Created in Start and null before it runs, so the properties above need Start to have run.
    /// </summary>
    private PreferencesPrimary _preferencesPrimary;
    private PreferencesLocal _preferencesLocal;

    /// <summary>
    /// Instance is set after subscribing and before the loads start, so callbacks that run at once
    /// can already use it. The primary load is not waited on; provider registration depends only on
    /// the local store's callback.
    /// </summary>
    private void Start()
    {
        _preferencesPrimary = new PreferencesPrimary();
        _preferencesLocal = new PreferencesLocal();

        AppManager.PlatformServices.PlayerIDChanged += HandleUserIdChanged;
        Instance = this;
                
        // With no player ID this returns at once and stays on defaults until PlayerIDChanged
        // triggers HandleUserIdChanged.
        _preferencesPrimary.StartLoadingPreferences();
        _preferencesLocal.StartLoadingPreferences(() =>
        {
            DepInjector.AddProvider(this);
        });
    }

    private void OnDestroy()
    {
        AppManager.PlatformServices.PlayerIDChanged -= HandleUserIdChanged;
        DepInjector.RemoveProvider(this);
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// Clearing first drops the old values, so reads return defaults and setters do nothing until
    /// each reload assigns a new object. The local store is reloaded too, even though it is not per
    /// user.
    /// </summary>
    private void HandleUserIdChanged()
    {
        _preferencesPrimary.Clear();
        _preferencesPrimary.StartLoadingPreferences(NotifyAllPrimaryChanged);

        _preferencesLocal.Clear();
        _preferencesLocal.StartLoadingPreferences(NotifyAllLocalChanged);
    }

    /// <summary>
    /// Dispatches the primary settings again so listeners pick up the new player's values, or the
    /// defaults when nobody is signed in.
    /// </summary>
    private void NotifyAllPrimaryChanged()
    {
        audioPreferencesChanged.Dispatch(_preferencesPrimary.Preferences.audioSettings);
        gameSpeedChanged?.Dispatch(_preferencesPrimary.Preferences.gameSpeed);
        battleBackgroundStaticChanged?.Dispatch(_preferencesPrimary.Preferences.battleBackgroundStaticEnabled);
        streamerModeChanged?.Dispatch(_preferencesPrimary.Preferences.streamerMode);
        keyMappingsChanged.Dispatch(_preferencesPrimary.Preferences.keyMappings.Copy());
        CoreSignals.ControlMappingChanged.Dispatch();
        languageChanged.Dispatch(_preferencesPrimary.Preferences.language);
        battlePreviewChanged?.Dispatch(_preferencesPrimary.Preferences.battlePreviewEnabled);
        scrollSensitivityChanged.Dispatch(_preferencesPrimary.Preferences.scrollSensitivity);
    }

    /// <summary>
    /// Dispatches the reloaded per-machine screen, quality and safe-zone values to their listeners.
    /// </summary>
    private void NotifyAllLocalChanged()
    {
        screenSettingsPreferenceChanged.Dispatch(_preferencesLocal.Preferences.screenSettings);
        graphicsQualityPreferenceChanged.Dispatch(_preferencesLocal.Preferences.graphicsQuality);
        CoreSignals.SafeZoneAdjustmentChanged.Dispatch(_preferencesLocal.Preferences.safeZoneAdjustPct);
    }
}
