/*
 * Keeps the game's screen mode, resolution, VSync count and frame cap in step with saved
 * preferences, and builds the lists of resolutions and framerates offered for the current monitor.
 * Applying a preference calls Screen.SetResolution and QualitySettings, then a coroutine waits two
 * frames and reads the real screen state back into currentScreenSettings, dispatching
 * screenSettingsChangedSignal. While no coroutine is pending, Update polls each frame for changes
 * made outside the game. Those changes are written to the preferences manager instead of being
 * stored directly. A monitor change rebuilds the option lists, dispatches
 * screenSettingsOptionsChangedSignal and starts a retry coroutine that re-applies the nearest
 * supported size until it holds.
 */
#define LANSALIX_LOGGING_ENABLED
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// Start registers this component with DepInjector as a provider, and NewProviderAvailable picks up
/// the preferences manager and cheat screen as they become available.
/// </summary>
public class GraphicsSettingsManager : MonoBehaviour, IProvider, IClient
{
	/// <summary>
	/// A full snapshot of display index, resolution, fullscreen kind, VSync and frame cap; whole
	/// snapshots are compared with the default field-wise struct Equals to detect any change.
	/// </summary>
	[Serializable]
	public struct ScreenSettings
	{
		/// <summary>
		/// Preferences whose version is below CurrentVersion are replaced with defaults by
		/// HandleScreenPreferencesChanged, so raising CurrentVersion resets every saved setting.
		/// </summary>
		public int version;
		public int display;
		public ResolutionSetting resolution;
		/// <summary>
		/// Only affects the mode while resolution.fullScreen is true; while windowed the previous
		/// choice is kept so that returning to full screen restores it.
		/// </summary>
		public bool exclusiveWhenInFullScreen;
		public int vSyncCount;
		/// <summary>
		/// Applied to Application.targetFrameRate; HandleScreenPreferencesChanged rejects values
		/// below 5.
		/// </summary>
		public int framerateForVsyncCount0;
		public const int CurrentVersion = 1;

		/// <summary>
		/// Version 0 marks the result as outdated, so callers that want it kept must set version to
		/// CurrentVersion themselves, as HandleScreenPreferencesChanged does.
		/// </summary>
		public static ScreenSettings CreateDefault()
		{
			ScreenSettings result = default(ScreenSettings);
			result.version = 0;
			result.display = 0;
			result.resolution = default(ResolutionSetting);
			result.exclusiveWhenInFullScreen = false;
			result.vSyncCount = 0;
			result.framerateForVsyncCount0 = 60;
			return result;
		}

		/// <summary>
		/// Folds the two flags into a three-state option; the setter treats any value other than No
		/// as full screen, so setting Borderless gives fullScreen true and exclusive false.
		/// </summary>
		public FullscreenOptions FullscreenOption
		{
			get
			{
				if (!resolution.fullScreen)
				{
					return FullscreenOptions.No;
				}
				if (!exclusiveWhenInFullScreen)
				{
					return FullscreenOptions.Borderless;
				}
				return FullscreenOptions.Exclusive;
			}
			set
			{
				resolution.fullScreen = (value != 0);
				exclusiveWhenInFullScreen = (value == FullscreenOptions.Exclusive);
			}
		}

		/// <summary>
		/// Same mapping as FullscreenOption but onto Unity's mode, which is what
		/// Screen.SetResolution takes and what change detection compares.
		/// </summary>
		public FullScreenMode FullScreenMode
		{
			get
			{
				if (!resolution.fullScreen)
				{
					return FullScreenMode.Windowed;
				}
				if (!exclusiveWhenInFullScreen)
				{
					return FullScreenMode.FullScreenWindow;
				}
				return FullScreenMode.ExclusiveFullScreen;
			}
		}

		/// <summary>
		/// JsonUtility writes the public fields, which is enough to read the whole state in log
		/// lines.
		/// </summary>
		public string DebugDesc => JsonUtility.ToJson(this);
	}

	/// <summary>
	/// Used as a list element and as a dictionary key; equality includes fullScreen, so the same
	/// size in full screen and windowed counts as two different values, and lookups force
	/// fullScreen to true first.
	/// </summary>
	[Serializable]
	public struct ResolutionSetting
	{
		public int width;
		public int height;
		public bool fullScreen;

		public static ResolutionSetting Create(int width, int height, bool fullScreen)
		{
			return new ResolutionSetting
			{
				width = width,
				height = height,
				fullScreen = fullScreen
			};
		}

		public static ResolutionSetting Create(UnityEngine.Resolution resolution, bool fullScreen)
		{
			return Create(resolution.width, resolution.height, fullScreen);
		}

		public static ResolutionSetting Create(ResolutionSetting resolution, bool fullScreen)
		{
			return Create(resolution.width, resolution.height, fullScreen);
		}

		/// <summary>
		/// Width over height scaled by 1000 and truncated so ratios compare as integers; 1920x1080
		/// and 1280x720 both give 1777.
		/// </summary>
		public int GetAspectRatio()
		{
			return (int)((float)width / (float)height * 1000f);
		}

		/// <summary>
		/// Omits the fullScreen flag; DebugDesc includes it.
		/// </summary>
		public override string ToString()
		{
			return $"{width} x {height}";
		}

		public string DebugDesc => $"{width} x {height} {(fullScreen ? "Full Screen" : "Windowed")}";
	}

	/// <summary>
	/// The two "off" fields are stored inverted so that an all-false default struct, or serialized
	/// data lacking those fields, means shadows and ice refraction are on.
	/// </summary>
	[Serializable]
	public struct GraphicsQuality
	{
		public bool msaa;
		public bool ambientOcclusion;
		public bool motionBlur;
		public bool bloom;
		public bool fastBloom;
		/// <summary>
		/// Serialized in inverted form; read and write it only through LightsCastShadows.
		/// </summary>
		[SerializeField]
		private bool lightsCastShadowsOff;
		[SerializeField]
		private bool iceRefractionOff;

		public bool LightsCastShadows
		{
			get
			{
				return !lightsCastShadowsOff;
			}
			set
			{
				lightsCastShadowsOff = !value;
			}
		}

		public bool IceRefraction
		{
			get
			{
				return !iceRefractionOff;
			}
			set
			{
				iceRefractionOff = !value;
			}
		}

		/// <summary>
		/// Inverts lightsCastShadows and iceRefraction into the stored "off" fields.
		/// </summary>
		public static GraphicsQuality Create(bool msaa, bool ambientOcclusion, bool motionBlur, bool bloom, bool fastBloom, bool lightsCastShadows, bool iceRefraction)
		{
			return new GraphicsQuality
			{
				msaa = msaa,
				ambientOcclusion = ambientOcclusion,
				motionBlur = motionBlur,
				bloom = bloom,
				fastBloom = fastBloom,
				lightsCastShadowsOff = !lightsCastShadows,
				iceRefractionOff = !iceRefraction
			};
		}

		/// <summary>
		/// Defaults equal the high-quality preset.
		/// </summary>
		public static GraphicsQuality CreateDefault()
		{
			return CreateHighQuality();
		}

		public static GraphicsQuality CreateHighQuality()
		{
			return Create(msaa: true, ambientOcclusion: true, motionBlur: true, bloom: true, fastBloom: false, lightsCastShadows: true, iceRefraction: true);
		}

		public static GraphicsQuality CreateLowQuality()
		{
			return Create(msaa: false, ambientOcclusion: false, motionBlur: false, bloom: false, fastBloom: false, lightsCastShadows: false, iceRefraction: false);
		}
	}

	/// <summary>
	/// Order matters: the FullscreenOption setter tests value != 0, so No must stay the first
	/// member.
	/// </summary>
	public enum FullscreenOptions
	{
		No,
		Borderless,
		Exclusive
	}

	/// <summary>
	/// Supplied through DepInjector and null until then; the methods that can run before it arrives
	/// check for null.
	/// </summary>
	private PreferencesManager preferencesManager;

	/// <summary>
	/// Entries all carry fullScreen true and are sorted by ascending width after each refresh; the
	/// list also serves as the duplicate filter in AddSupportedResolution.
	/// </summary>
	private List<ResolutionSetting> supportedFullScreenResolutions = new List<ResolutionSetting>(20);

	/// <summary>
	/// Entries carry fullScreen false, are at most 80% of the monitor width and are sorted by
	/// descending width, so index 0 is the widest.
	/// </summary>
	private List<ResolutionSetting> supportedWindowedResolutions = new List<ResolutionSetting>(20);

	/// <summary>
	/// Keyed by fullscreen-flagged settings; GetRefreshRate forces the flag to true before lookup.
	/// </summary>
	private Dictionary<ResolutionSetting, int> refreshRates = new Dictionary<ResolutionSetting, int>();

	/// <summary>
	/// Kept free of duplicates and sorted from highest to lowest by AddTargetFramerate.
	/// </summary>
	private List<int> targetFramerates = new List<int>();

	/// <summary>
	/// The monitor's size flagged full screen; no supported entry may be wider.
	/// </summary>
	private ResolutionSetting systemResolution;

	/// <summary>
	/// The widest fullscreen entry, used as the default resolution and as the target when switching
	/// from windowed to full screen.
	/// </summary>
	private ResolutionSetting supportedFullScreenMax;

	/// <summary>
	/// Returns the live list, which RefreshResolutions clears and refills in place.
	/// </summary>
	public List<ResolutionSetting> SupportedResolutions => supportedFullScreenResolutions;

	public ReadOnlyCollection<int> TargetFramerates => targetFramerates.AsReadOnly();

	public ScreenSettings CurrentScreenSettings => currentScreenSettings;

	/// <summary>
	/// Dispatched only after the screen state has been read back in-game, carrying the settings
	/// that were stored.
	/// </summary>
	public Signal<ScreenSettings> screenSettingsChangedSignal = new Signal<ScreenSettings>();

	/// <summary>
	/// Dispatched after the resolution and framerate lists are rebuilt for a new monitor
	/// resolution.
	/// </summary>
	public Signal screenSettingsOptionsChangedSignal = new Signal();

	private ScreenSettings currentScreenSettings;

	/// <summary>
	/// Last monitor resolution seen; it starts as a default value, so the first
	/// UpdateCurrentResolution normally differs from it and builds the lists.
	/// </summary>
	private UnityEngine.Resolution monitorResolution;

	/// <summary>
	/// Non-null while a preference change is waiting to be read back; this stops Update from
	/// polling and stops the monitor retry from starting.
	/// </summary>
	private Coroutine waitForResolutionChangeCoroutine;

	private CoroutineController tryMonitorResolutionChangeCoroutine;

	/// <summary>
	/// Extra sizes offered regardless of the monitor's aspect ratio, provided they still pass the
	/// size, duplicate and monitor-width filters.
	/// </summary>
	private static ResolutionSetting[] resolutionsSpecial = new ResolutionSetting[2]
	{
		ResolutionSetting.Create(1280, 720, fullScreen: true),
		ResolutionSetting.Create(1920, 1080, fullScreen: true)
	};

	/// <summary>
	/// Extra frame caps, each added only when below the highest framerate already listed.
	/// </summary>
	private static int[] targetFrameratesSpecial = new int[6]
	{
		20,
		30,
		60,
		75,
		144,
		240
	};

	private CheatScreen cheatScreen;

	/// <summary>
	/// Init runs before AddProvider, so the lists are already built when the component is
	/// registered.
	/// </summary>
	private void Start()
	{
		AppManager.LogManagerStartBegin(GetType());
		Init();
		DepInjector.AddProvider(this);
		AppManager.LogManagerStartEnd(GetType());
	}

	/// <summary>
	/// Stops both coroutines and unhooks listeners so nothing calls back into this component after
	/// it is destroyed.
	/// </summary>
	private void OnDestroy()
	{
		StopResolutionChangeCoroutine();
		StopMonitorResolutionChangeCoroutine();
		preferencesManager?.screenSettingsPreferenceChanged.RemoveListener(HandleScreenPreferencesChanged);
		cheatScreen?.RemoveCheats("GraphicsSettingsManager");
		DepInjector.Remove(this);
	}

	/// <summary>
	/// On the preferences manager, subscribes and applies the current preference at once; on the
	/// cheat screen, registers the debug cheat.
	/// </summary>
	public void NewProviderAvailable(IProvider newProvider)
	{
		if (DepInjector.MapProvider(newProvider, ref preferencesManager))
		{
			preferencesManager.screenSettingsPreferenceChanged.AddListener(HandleScreenPreferencesChanged);
			HandleScreenPreferencesChanged(preferencesManager.ScreenSettings);
		}
		if (DepInjector.MapProvider(newProvider, ref cheatScreen))
		{
			AddCheats();
		}
	}

	public void NewProviderFullyInstalled(IProvider newProvider)
	{
	}

	public void ProviderRemoved(IProvider removeProvider)
	{
	}

	/// <summary>
	/// Passes false so the first read is stored as current and dispatched instead of being written
	/// back to preferences, and no monitor retry starts.
	/// </summary>
	private void Init()
	{
		UpdateCurrentResolution(wasSetFromOutsideGame: false);
	}

	/// <summary>
	/// Rebuilds every list from scratch for the current monitor; the fullscreen list must end
	/// non-empty because First() and index 0 are read from it.
	/// </summary>
	private void RefreshResolutions()
	{
		UnityEngine.Resolution currentMonitorResolution = GetCurrentMonitorResolution();
		systemResolution = ResolutionSetting.Create(currentMonitorResolution.width, currentMonitorResolution.height, fullScreen: true);
		// Unity-reported modes with a different aspect ratio from the monitor are dropped below.
		int aspectRatio = systemResolution.GetAspectRatio();
		// Every accepted Unity mode is stored with this current rate in refreshRates, while the
		// mode's own rate only goes to the framerate list; a size reported again at another rate
		// is rejected as a duplicate, so its rate is not added.
		int refreshRate = currentMonitorResolution.refreshRate;
		supportedFullScreenResolutions.Clear();
		supportedWindowedResolutions.Clear();
		refreshRates.Clear();
		targetFramerates.Clear();
		if (DoesSupportChangingResolution())
		{
			Log.Verbose(LogGroups.Engine, $"GraphicsSettingsManager Init: systemResolution [{systemResolution}], systemAspectRatio [{aspectRatio}], systemRefreshRate [{refreshRate}]");
			Log.Verbose(LogGroups.Engine, "GraphicsSettingsManager Init: Adding Unity reported resolutions:");
			UnityEngine.Resolution[] resolutions = Screen.resolutions;
			foreach (UnityEngine.Resolution resolution in resolutions)
			{
				if (AddSupportedResolution(ResolutionSetting.Create(resolution, fullScreen: true), refreshRate, aspectRatio))
				{
					AddTargetFramerate(resolution.refreshRate);
				}
			}
			// Reached when every Unity mode was filtered out; the monitor size is added without an
			// aspect check.
			if (supportedFullScreenResolutions.Count == 0)
			{
				Log.Verbose(LogGroups.Engine, "GraphicsSettingsManager Init: Adding system resolution:");
				AddSupportedResolution(systemResolution, refreshRate);
			}
			// Needed now because the workaround sizes below are scaled from it.
			supportedFullScreenMax = supportedFullScreenResolutions.OrderByDescending((ResolutionSetting res) => res.width).First();
			// Happens when every size is over 80% of the monitor width; on a 1920x1080 monitor the
			// scales give 1440x810 and 960x540. They are created flagged full screen so
			// AddSupportedResolution adds both the fullscreen entry and its windowed copy.
			if (supportedWindowedResolutions.Count == 0)
			{
				Log.Verbose(LogGroups.Engine, "GraphicsSettingsManager Init: Adding workaround window resolutions");
				float[] windowedScales = new float[2]
				{
					0.75f,
					0.5f
				};
				foreach (float scale in windowedScales)
				{
					ResolutionSetting windowedResolution = ResolutionSetting.Create((int)((float)supportedFullScreenMax.width * scale), (int)((float)supportedFullScreenMax.height * scale), fullScreen: true);
					AddSupportedResolution(windowedResolution, GetRefreshRate(supportedFullScreenMax, refreshRate));
				}
			}
			Log.Verbose(LogGroups.Engine, "GraphicsSettingsManager Init: Adding special resolutions:");
			// On a 2560x1440 monitor both special sizes are added; on a 1280x1024 monitor
			// 1920x1080 is rejected as wider than the monitor.
			for (int i = 0; i < resolutionsSpecial.Length; i++)
			{
				ResolutionSetting specialResolution = resolutionsSpecial[i];
				AddSupportedResolution(specialResolution, refreshRate);
			}
			// Recomputed because the special sizes may be wider than anything added before.
			supportedFullScreenMax = supportedFullScreenResolutions.OrderByDescending((ResolutionSetting res) => res.width).First();
			ResolutionSetting maxWindowedResolution = supportedWindowedResolutions.OrderByDescending((ResolutionSetting res) => res.width).First();
			Log.Verbose(LogGroups.Engine, $"GraphicsSettingsManager Init: Max windowed resolution [{maxWindowedResolution}]");
			// Fullscreen ascending and windowed descending; FindBestWindowedResolution relies on
			// the descending order to return the widest matching windowed size.
			supportedFullScreenResolutions.Sort((ResolutionSetting resA, ResolutionSetting resB) => resA.width.CompareTo(resB.width));
			supportedWindowedResolutions.Sort((ResolutionSetting resA, ResolutionSetting resB) => resB.width.CompareTo(resA.width));
			AddTargetFramerate(refreshRate);
			// With a highest rate of 60, only 20 and 30 are added from the special list; 60 and
			// above are skipped.
			int maxFramerate = targetFramerates.Max();
			for (int j = 0; j < targetFrameratesSpecial.Length; j++)
			{
				int framerate = targetFrameratesSpecial[j];
				if (framerate < maxFramerate)
				{
					AddTargetFramerate(framerate);
				}
			}
		}
		else
		{
			supportedFullScreenResolutions.Add(ResolutionSetting.Create(systemResolution, fullScreen: true));
			supportedWindowedResolutions.Add(ResolutionSetting.Create(systemResolution, fullScreen: false));
			supportedFullScreenMax = supportedFullScreenResolutions[0];
			refreshRates.Add(supportedFullScreenMax, refreshRate);
			targetFramerates.Add(refreshRate);
		}
	}

	/// <summary>
	/// Filters in order: below the minimum size, wrong aspect ratio (checked only when
	/// requiredAspectRatio is positive, so the default -1 skips it), duplicate, wider than the
	/// monitor. The duplicate check keeps refreshRates.Add from throwing on a repeated key, since
	/// every key in that dictionary is also in the fullscreen list. Returns true only when the
	/// entry was added.
	/// </summary>
	private bool AddSupportedResolution(ResolutionSetting resolution, int refreshRate, int requiredAspectRatio = -1)
	{
		if (!IsValidResolution(resolution.width, resolution.height))
		{
			Log.Verbose(LogGroups.Engine, $"GraphicsSettingsManager Init: Supported resolution filtered out [{resolution}], aspect ratio [{resolution.GetAspectRatio()}] (Is too small)");
			return false;
		}
		if (requiredAspectRatio > 0 && resolution.GetAspectRatio() != requiredAspectRatio)
		{
			Log.Verbose(LogGroups.Engine, $"GraphicsSettingsManager Init: Supported resolution filtered out [{resolution}], aspect ratio [{resolution.GetAspectRatio()}] (Has a different aspect ratio than monitor)");
			return false;
		}
		if (supportedFullScreenResolutions.Contains(resolution))
		{
			Log.Verbose(LogGroups.Engine, $"GraphicsSettingsManager Init: Supported resolution filtered out [{resolution}], aspect ratio [{resolution.GetAspectRatio()}] (Is a duplicate)");
			return false;
		}
		if (resolution.width > systemResolution.width)
		{
			Log.Verbose(LogGroups.Engine, $"GraphicsSettingsManager Init: Supported resolution filtered out [{resolution}], aspect ratio [{resolution.GetAspectRatio()}] (Larger than monitor resolution)");
			return false;
		}
		Log.Verbose(LogGroups.Engine, $"GraphicsSettingsManager Init: Supported resolution [{resolution}], refresh rate [{refreshRate}]");
		supportedFullScreenResolutions.Add(resolution);
		if (IsResolutionSmallEnoughForWindowed(resolution))
		{
			supportedWindowedResolutions.Add(ResolutionSetting.Create(resolution, fullScreen: false));
		}
		refreshRates.Add(resolution, refreshRate);
		AddTargetFramerate(refreshRate);
		return true;
	}

	/// <summary>
	/// Sorts descending after each insert, so the list stays ordered from highest to lowest.
	/// </summary>
	private void AddTargetFramerate(int framerate)
	{
		if (!targetFramerates.Contains(framerate))
		{
			targetFramerates.Add(framerate);
			targetFramerates.Sort((int fpsA, int fpsB) => fpsB.CompareTo(fpsA));
		}
	}

	private bool DoesSupportChangingResolution()
	{
		return !AppManager.PlatformServices.HasFixedResolution();
	}

	/// <summary>
	/// Reads Unity's monitor-selection key, which HandleScreenPreferencesChanged writes;
	/// PlayerPrefs.GetInt returns 0 when the key is missing.
	/// </summary>
	private int GetCurrentDisplay()
	{
		if (!DoesSupportChangingResolution())
		{
			return 0;
		}
		return PlayerPrefs.GetInt("UnitySelectMonitor");
	}

	/// <summary>
	/// Polls for resolution changes made outside the game, such as by the OS, but not while an
	/// in-game change is being read back, so that read is not mistaken for an outside change.
	/// </summary>
	private void Update()
	{
		AppManager.LogManagerUpdate(GetType(), "");
		if (DoesSupportChangingResolution() && waitForResolutionChangeCoroutine == null && !IsMonitorResolutionChangeCoroutineRunning())
		{
			UpdateCurrentResolution(wasSetFromOutsideGame: true);
		}
		AppManager.LogManagerUpdate(GetType(), "2");
	}

	/// <summary>
	/// Builds a snapshot from Unity's live state and compares it with currentScreenSettings.
	/// In-game reads store and dispatch it. Outside changes are written to preferences only when
	/// the size is supported, and currentScreenSettings is left unchanged, so the same difference
	/// is seen again on the next poll.
	/// </summary>
	private void UpdateCurrentResolution(bool wasSetFromOutsideGame)
	{
		UnityEngine.Resolution currentMonitorResolution = GetCurrentMonitorResolution();
		if (!monitorResolution.Equals(currentMonitorResolution))
		{
			Log.Verbose(LogGroups.Engine, $"Monitor resolution changed from [{monitorResolution}] to [{currentMonitorResolution}]");
			monitorResolution = currentMonitorResolution;
			RefreshResolutions();
			screenSettingsOptionsChangedSignal.Dispatch();
			if (wasSetFromOutsideGame)
			{
				// A monitor change from outside also starts the retry coroutine that snaps the
				// window to the nearest supported size.
				TryToSetMonitorChangeResolution();
			}
		}
		ScreenSettings screenSettings = currentScreenSettings;
		screenSettings.version = ScreenSettings.CurrentVersion;
		screenSettings.display = GetCurrentDisplay();
		screenSettings.resolution = ResolutionSetting.Create(Screen.width, Screen.height, Screen.fullScreen);
		// While windowed Unity reports no exclusive mode, so the previous choice is carried
		// forward.
		screenSettings.exclusiveWhenInFullScreen = (Screen.fullScreen ? (Screen.fullScreenMode == FullScreenMode.ExclusiveFullScreen) : currentScreenSettings.exclusiveWhenInFullScreen);
		screenSettings.vSyncCount = QualitySettings.vSyncCount;
		screenSettings.framerateForVsyncCount0 = Application.targetFrameRate;
		// Field-wise comparison; when nothing differs, nothing is stored, dispatched or written.
		if (screenSettings.Equals(currentScreenSettings))
		{
			return;
		}
		if (!wasSetFromOutsideGame)
		{
			Log.Verbose(LogGroups.Engine, "Updating currentScreenSettings to [" + screenSettings.DebugDesc + "]");
			currentScreenSettings = screenSettings;
			screenSettingsChangedSignal.Dispatch(currentScreenSettings);
		}
		else if (IsSupportedResolution(screenSettings.resolution) && preferencesManager != null)
		{
			preferencesManager.ScreenSettings = screenSettings;
		}
	}

	/// <summary>
	/// Going from full screen to windowed keeps the size if it is at most 80% of the monitor width,
	/// otherwise picks a windowed size; going from windowed to full screen always returns the
	/// widest fullscreen size. On a 1920-wide monitor, 1920x1080 full screen becomes the widest
	/// windowed entry with ratio 1777.
	/// </summary>
	public ResolutionSetting GetToggledFullscreenResolution(bool fullScreenDesired)
	{
		ResolutionSetting toggledResolution = ResolutionSetting.Create(currentScreenSettings.resolution, fullScreenDesired);
		if (currentScreenSettings.resolution.fullScreen && !toggledResolution.fullScreen)
		{
			ResolutionSetting windowedResolution = FindBestWindowedResolution(toggledResolution);
			if (!windowedResolution.Equals(toggledResolution))
			{
				Log.Verbose(LogGroups.Engine, $"Shrinking screen resolution when going from full screen to windowed from [{toggledResolution.DebugDesc}] to [{windowedResolution}]");
			}
			return windowedResolution;
		}
		if (!currentScreenSettings.resolution.fullScreen && toggledResolution.fullScreen)
		{
			return supportedFullScreenMax;
		}
		return toggledResolution;
	}

	/// <summary>
	/// Applies a preference to the screen, VSync and frame cap, then starts a coroutine that checks
	/// the result; does nothing on fixed-resolution platforms.
	/// </summary>
	private void HandleScreenPreferencesChanged(ScreenSettings settingsPref)
	{
		if (!DoesSupportChangingResolution())
		{
			return;
		}
		// Outdated or empty preferences are replaced by defaults based on the widest fullscreen
		// size and written back; nothing is applied to the screen in this call.
		if (settingsPref.version < ScreenSettings.CurrentVersion || settingsPref.resolution.width == 0)
		{
			ScreenSettings screenSettings = ScreenSettings.CreateDefault();
			screenSettings.version = ScreenSettings.CurrentVersion;
			screenSettings.display = 0;
			screenSettings.resolution = supportedFullScreenMax;
			screenSettings.resolution.fullScreen = true;
			screenSettings.resolution = FindNearestSupportedResolution(screenSettings.resolution);
			// The frame cap default is the refresh rate recorded for the current screen
			// resolution, or 60 when that size has none.
			screenSettings.framerateForVsyncCount0 = GetRefreshRate(currentScreenSettings.resolution, 60);
			preferencesManager.ScreenSettings = screenSettings;
			Log.Verbose(LogGroups.Engine, $"Old screen settings version {settingsPref.version}.  Setting defaults: {screenSettings.DebugDesc}");
			return;
		}
		// The display index is saved to Unity's monitor-selection key only when it names an
		// existing display.
		if (settingsPref.display != currentScreenSettings.display)
		{
			if (settingsPref.display >= 0 && settingsPref.display < Display.displays.Length)
			{
				PlayerPrefs.SetInt("UnitySelectMonitor", settingsPref.display);
				PlayerPrefs.Save();
			}
			else
			{
				Log.Warning(LogGroups.Engine, $"Didn't set display to [{settingsPref.display}].  Num displays [{Display.displays.Length}]");
			}
		}
		// Re-applies when the size, mode or display differs; a display change alone also triggers
		// SetResolution.
		if (!settingsPref.resolution.Equals(currentScreenSettings.resolution) || settingsPref.FullScreenMode != currentScreenSettings.FullScreenMode || settingsPref.display != currentScreenSettings.display)
		{
			Log.Verbose(LogGroups.Engine, "Setting screen resolution to [" + settingsPref.DebugDesc + "]");
			if (IsValidResolution(settingsPref.resolution.width, settingsPref.resolution.height))
			{
				Screen.SetResolution(settingsPref.resolution.width, settingsPref.resolution.height, settingsPref.FullScreenMode);
			}
			else
			{
				Log.Verbose(LogGroups.Engine, "Not setting screen resolution to [" + settingsPref.DebugDesc + "] because it's too small");
			}
		}
		else if (!IsValidResolution(settingsPref.resolution.width, settingsPref.resolution.height))
		{
			ResolutionSetting nearestResolution = FindNearestSupportedResolution(settingsPref.resolution);
			Log.Verbose(LogGroups.Engine, "Screen resolution in preferences [" + settingsPref.DebugDesc + "] is too small, so setting it to the nearest supported resolution [" + nearestResolution.DebugDesc + "]");
			Screen.SetResolution(nearestResolution.width, nearestResolution.height, settingsPref.FullScreenMode);
		}
		int[] validVSyncCounts = new int[5]
		{
			0,
			1,
			2,
			3,
			4
		};
		// VSync counts of 0 to 4 are accepted; others are logged and ignored.
		if (validVSyncCounts.Contains(settingsPref.vSyncCount))
		{
			QualitySettings.vSyncCount = settingsPref.vSyncCount;
			Log.Verbose(LogGroups.Engine, $"Setting VSync count to: {settingsPref.vSyncCount}");
		}
		else
		{
			Log.Warning(LogGroups.Engine, $"Did not set VSync to invalid value: {settingsPref.vSyncCount}.  Valid values: {string.Join(", ", validVSyncCounts)}");
		}
		if (settingsPref.framerateForVsyncCount0 >= 5)
		{
			Application.targetFrameRate = settingsPref.framerateForVsyncCount0;
			Log.Verbose(LogGroups.Engine, $"Setting target framerate when VSync is off: {settingsPref.framerateForVsyncCount0}");
		}
		else
		{
			Log.Warning(LogGroups.Engine, $"Did not set target framerate when VSync is off to invalid value: {settingsPref.framerateForVsyncCount0}.  Value cannot be less than: {5}");
		}
		// Adds the cap actually in effect to the offered framerates so the current value always
		// appears in the list.
		AddTargetFramerate(Application.targetFrameRate);
		// Any pending read-back and monitor retry are dropped so that only this change is checked;
		// the callback clears the field, which lets Update resume polling.
		StopResolutionChangeCoroutine();
		StopMonitorResolutionChangeCoroutine();
		waitForResolutionChangeCoroutine = StartCoroutine(WaitForResolutionChangeCoroutine(settingsPref, delegate
		{
			waitForResolutionChangeCoroutine = null;
		}));
	}

	/// <summary>
	/// Waits two frames so the screen change can take effect, then reads the state back as an
	/// in-game change, which stores it and dispatches screenSettingsChangedSignal. Reports through
	/// the callback whether every field matches the target.
	/// </summary>
	private IEnumerator WaitForResolutionChangeCoroutine(ScreenSettings resolutionPref, Action<bool> completedCallback)
	{
		yield return null;
		yield return null;
		UpdateCurrentResolution(wasSetFromOutsideGame: false);
		// Unity reports no exclusive flag while windowed, so the target's flag is copied to keep
		// it from causing a mismatch.
		if (!currentScreenSettings.resolution.fullScreen)
		{
			currentScreenSettings.exclusiveWhenInFullScreen = resolutionPref.exclusiveWhenInFullScreen;
		}
		bool resolutionMatches = currentScreenSettings.Equals(resolutionPref);
		if (!resolutionMatches)
		{
			Log.Warning(LogGroups.Engine, "Screen resolution wasn't set to [" + resolutionPref.DebugDesc + "] it was set to [" + currentScreenSettings.DebugDesc + "]");
		}
		completedCallback?.Invoke(resolutionMatches);
	}

	private void StopResolutionChangeCoroutine()
	{
		if (waitForResolutionChangeCoroutine != null)
		{
			StopCoroutine(waitForResolutionChangeCoroutine);
		}
		waitForResolutionChangeCoroutine = null;
	}

	/// <summary>
	/// Not started while an in-game change is still being read back.
	/// </summary>
	private void TryToSetMonitorChangeResolution()
	{
		if (waitForResolutionChangeCoroutine != null)
		{
			return;
		}
		StopMonitorResolutionChangeCoroutine();
		tryMonitorResolutionChangeCoroutine = this.StartCoroutineController(TryToSetMonitorChangeResolutionCoroutine());
	}

	/// <summary>
	/// After two frames, repeatedly applies the current settings snapped to the nearest supported
	/// height, 0.5 seconds apart. It saves to preferences only after 3 consecutive successful
	/// read-backs; any failure resets the count, and it gives up after 13 tries. The read-back runs
	/// nested, so waitForResolutionChangeCoroutine stays null, which the assert checks.
	/// </summary>
	private IEnumerator TryToSetMonitorChangeResolutionCoroutine()
	{
		yield return null;
		yield return null;
		ScreenSettings settings = currentScreenSettings;
		settings.resolution = FindNearestSupportedResolution(settings.resolution);
		int numSuccesses = 0;
		for (int i = 0; i < 13; i++)
		{
			Log.Assert((waitForResolutionChangeCoroutine == null), LogGroups.Engine, "GraphicsSettingsManager.TryToSetMonitorChangeResolutionCoroutine: waitForResolutionChangeCoroutine isn't null");
			Log.Verbose(LogGroups.Engine, $"Monitor resolution changed: Setting window to nearest supported resolution [{settings.resolution.DebugDesc}] try {i + 1}/{10}");
			Screen.SetResolution(settings.resolution.width, settings.resolution.height, settings.FullScreenMode);
			bool wasSuccessful = false;
			yield return WaitForResolutionChangeCoroutine(settings, delegate(bool result)
			{
				wasSuccessful = result;
			});
			if (wasSuccessful)
			{
				numSuccesses++;
				if (numSuccesses >= 3)
				{
					if (preferencesManager != null)
					{
						preferencesManager.ScreenSettings = settings;
					}
					break;
				}
			}
			else
			{
				numSuccesses = 0;
			}
			yield return new WaitForSeconds(0.5f);
		}
	}

	private void StopMonitorResolutionChangeCoroutine()
	{
		tryMonitorResolutionChangeCoroutine?.Stop();
	}

	private bool IsMonitorResolutionChangeCoroutineRunning()
	{
		if (tryMonitorResolutionChangeCoroutine != null)
		{
			return tryMonitorResolutionChangeCoroutine.IsRunning();
		}
		return false;
	}

	/// <summary>
	/// The struct parameter is a copy, so forcing fullScreen to true does not affect the caller;
	/// windowed sizes are matched against the fullscreen list.
	/// </summary>
	private bool IsSupportedResolution(ResolutionSetting resolution)
	{
		resolution.fullScreen = true;
		foreach (ResolutionSetting supportedFullScreenResolution in supportedFullScreenResolutions)
		{
			if (supportedFullScreenResolution.Equals(resolution))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Tries, in order: the size itself if narrow enough, the widest windowed size with the same
	/// aspect ratio, the widest with the monitor's ratio, and finally the widest windowed size of
	/// any ratio.
	/// </summary>
	private ResolutionSetting FindBestWindowedResolution(ResolutionSetting resolutionDesired)
	{
		if (IsResolutionSmallEnoughForWindowed(resolutionDesired))
		{
			return resolutionDesired;
		}
		foreach (ResolutionSetting supportedWindowedResolution in supportedWindowedResolutions)
		{
			if (supportedWindowedResolution.GetAspectRatio() == resolutionDesired.GetAspectRatio())
			{
				return supportedWindowedResolution;
			}
		}
		foreach (ResolutionSetting supportedWindowedResolution in supportedWindowedResolutions)
		{
			if (supportedWindowedResolution.GetAspectRatio() == systemResolution.GetAspectRatio())
			{
				return supportedWindowedResolution;
			}
		}
		return supportedWindowedResolutions[0];
	}

	/// <summary>
	/// Picks the list by the fullScreen flag and returns the entry with the smallest height
	/// difference, ignoring width; ties keep the earlier entry. For height 1000 with 1080 and 900
	/// available, 1080 wins (80 against 100).
	/// </summary>
	private ResolutionSetting FindNearestSupportedResolution(ResolutionSetting resolutionCurrent)
	{
		List<ResolutionSetting> list = (resolutionCurrent.fullScreen ? supportedFullScreenResolutions : supportedWindowedResolutions);
		ResolutionSetting result = list[0];
		int nearestHeightDiff = Math.Abs(result.height - resolutionCurrent.height);
		foreach (ResolutionSetting candidate in list)
		{
			int heightDiff = Math.Abs(candidate.height - resolutionCurrent.height);
			if (heightDiff < nearestHeightDiff)
			{
				nearestHeightDiff = heightDiff;
				result = candidate;
			}
		}
		// List entries carry their own list's flag; the caller's flag is restored on the result.
		result.fullScreen = resolutionCurrent.fullScreen;
		return result;
	}

	/// <summary>
	/// For a 1920-wide monitor, widths up to 1536 (ratio 0.8) qualify.
	/// </summary>
	private bool IsResolutionSmallEnoughForWindowed(ResolutionSetting resolution)
	{
		return (float)resolution.width / (float)systemResolution.width <= 0.8f;
	}

	/// <summary>
	/// Keys are stored flagged full screen, so the flag is forced before lookup.
	/// </summary>
	private int GetRefreshRate(ResolutionSetting resolution, int refreshRateFallback)
	{
		resolution.fullScreen = true;
		if (!refreshRates.TryGetValue(resolution, out var refreshRate))
		{
			return refreshRateFallback;
		}
		return refreshRate;
	}

	private void DebugPrintResolution()
	{
		Log.Debug(LogGroups.Engine, "current res: [" + currentScreenSettings.DebugDesc + "]");
		int displayIndex = 0;
		Display[] displays = Display.displays;
		foreach (Display display in displays)
		{
			Log.Debug(LogGroups.Engine, $"display {displayIndex}: active: {display.active}, rendering: [{display.renderingWidth} x {display.renderingHeight}], system: [{display.systemWidth} x {display.systemHeight}]");
			displayIndex++;
		}
	}

	/// <summary>
	/// Minimum accepted size is 320x200.
	/// </summary>
	private static bool IsValidResolution(int width, int height)
	{
		if (width >= 320)
		{
			return height >= 200;
		}
		return false;
	}

	/// <summary>
	/// In full screen the chosen display's system size is used; windowed, Screen.currentResolution
	/// is used; the refresh rate always comes from Screen.currentResolution. An out-of-range
	/// display index falls back to display 0.
	/// </summary>
	private UnityEngine.Resolution GetCurrentMonitorResolution()
	{
		int currentDisplay = GetCurrentDisplay();
		if (currentDisplay < 0 || currentDisplay >= Display.displays.Length)
		{
			currentDisplay = 0;
		}
		int width = ((!Screen.fullScreen) ? Screen.currentResolution.width : Display.displays[currentDisplay].systemWidth);
		int height = ((!Screen.fullScreen) ? Screen.currentResolution.height : Display.displays[currentDisplay].systemHeight);
		UnityEngine.Resolution result = new UnityEngine.Resolution
		{
			width = width,
			height = height,
			refreshRate = Screen.currentResolution.refreshRate
		};
		// Accepted only when valid and listed in Screen.resolutions; otherwise the valid entry
		// with the largest longer side is used, and if none is valid the reported value is kept.
		if (IsValidResolution(result.width, result.height) && HasScreenResolution(result.width, result.height))
		{
			return result;
		}
		UnityEngine.Resolution largestResolution = default(UnityEngine.Resolution);
		bool foundLargest = false;
		UnityEngine.Resolution[] resolutions = Screen.resolutions;
		foreach (UnityEngine.Resolution resolution in resolutions)
		{
			// largestResolution starts with zero dimensions, so any valid entry replaces it; a
			// later entry of equal size does not.
			if (IsValidResolution(resolution.width, resolution.height) && Math.Max(resolution.width, resolution.height) > Math.Max(largestResolution.width, largestResolution.height))
			{
				largestResolution = resolution;
				foundLargest = true;
			}
		}
		if (foundLargest)
		{
			Log.Verbose(LogGroups.Engine, $"The reported monitor resolution [{result}] seems too small or isn't in Screen.resolutions, so we're going to use Screen.resolutions entry [{largestResolution}]");
			return largestResolution;
		}
		Log.Verbose(LogGroups.Engine, $"The reported monitor resolution [{result}] seems too small or isn't in Screen.resolutions, but there weren't any valid Screen.resolutions, so we're keeping it");
		return result;
	}

	/// <summary>
	/// Matches width and height only; refresh rate is ignored.
	/// </summary>
	private static bool HasScreenResolution(int width, int height)
	{
		UnityEngine.Resolution[] resolutions = Screen.resolutions;
		foreach (UnityEngine.Resolution resolution in resolutions)
		{
			if (resolution.width == width && resolution.height == height)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Registers a cheat that logs the current settings and every display, leaving the cheat screen
	/// open.
	/// </summary>
	private void AddCheats()
	{
		cheatScreen.AddCheat("Print Resolution", "GraphicsSettingsManager", delegate
		{
			DebugPrintResolution();
		}, closeCheatScreenOnTrigger: false);
	}
}
