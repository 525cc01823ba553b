/*
 * Runs the settings screen: it copies values from the preferences, graphics and language managers
 * into its toggles, dropdowns and sliders, and writes the user's changes back to the preferences
 * manager. Initialize must run before the dialog is used. It stores the managers, subscribes to
 * their change signals, fills each dropdown's options, sets its current value and then attaches
 * its handler. RemoveListeners undoes those subscriptions. A dropdown reports a choice as an
 * index, and that index is looked up in the same array or manager list that built its options, so
 * the two must stay in the same order. Toggles, buttons and tab switching are handled through
 * ApplyScreenInput.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using UnityEngine;

public sealed class SettingsDialog : ScreenDialog
{
	[Header("Audio")]
	[SerializeField]
	private VolumeControl globalVolumeControl;

	[SerializeField]
	private VolumeControl sfxVolumeControl;

	[SerializeField]
	private VolumeControl musicVolumeControl;

	[SerializeField]
	private GameUISelectableToggle backgroundMuteToggle;

	[Header("Graphics")]
	[SerializeField]
	private SettingsTab graphicsTab;

	[SerializeField]
	private GameUISelectableToggle graphicsQualityToggle;

	[SerializeField]
	private GameUISelectableDropdown resolutionDropdown;

	[SerializeField]
	private GameUISelectableDropdown fullScreenDropdown;

	[SerializeField]
	private GameUISelectableToggle vsyncToggle;

	[SerializeField]
	private GameUISelectableDropdown framerateDropdown;

	[SerializeField]
	private GameUISelectableDropdown videoPlayerDropdown;

	[Header("Gameplay")]
	[SerializeField]
	private GameUISelectableDropdown gameSpeedDropdown;

	[SerializeField]
	private GameUISelectableToggle previewToggle;

	[SerializeField]
	private GameUISelectableToggle roomScrollToggle;

	[SerializeField]
	private ScrollSensitivityControl scrollSensitivityControl;

	[SerializeField]
	private GameUISelectableToggle tipTooltipsToggle;

	[SerializeField]
	private GameUISelectableToggle loreTooltipsToggle;

	[SerializeField]
	private GameUISelectableButton keyMappingButton;

	[Header("Accessibility")]
	[SerializeField]
	private GameUISelectableToggle backgroundScrollToggle;

	[SerializeField]
	private GameUISelectableToggle cameraShakeToggle;

	[SerializeField]
	private GameUISelectableDropdown colorblindModeDropdown;

	[SerializeField]
	private GameUISelectableDropdown uiScaleDropdown;

	[SerializeField]
	private GameUISelectableButton safeZoneButton;

	[Header("Other")]
	[SerializeField]
	private GameUISelectableDropdown languageDropdown;

	[SerializeField]
	private GameUISelectableToggle streamerModeToggle;

	[SerializeField]
	private GameUISelectableToggle googlyEyesToggle;

	[SerializeField]
	private GameUISelectableToggle crossNetworkPlayToggle;

	[SerializeField]
	private GameUISelectableButton resetSaveButton;

	/// <summary>
	/// Both reset-save prompts use these keys through ConfirmResetSave. Only the message differs
	/// between the first and second prompt; the button texts, confirm colour and confirm delay are
	/// shared.
	/// </summary>
	[Header("Reset save confirmation")]
	[SerializeField]
	[LocalizedTextKey(false)]
	private string confirmResetSaveKey;

	[SerializeField]
	[LocalizedTextKey(false)]
	private string confirmResetSaveKey2;

	[SerializeField]
	[LocalizedTextKey(false)]
	private string confirmResetSaveButtonKey;

	[SerializeField]
	[LocalizedTextKey(false)]
	private string cancelResetSaveButtonKey;

	[SerializeField]
	private Color confirmResetSaveColor;

	[SerializeField]
	private float confirmResetSaveButtonDelay;

	private SaveManager saveManager;

	private PreferencesManager preferencesManager;

	private GraphicsSettingsManager graphicsManager;

	private LanguageManager languageManager;

	private ScreenManager screenManager;

	/// <summary>
	/// Filled in Initialize from the child SettingsTab components. SetActive(true) reads tabs[0],
	/// so Initialize must already have found at least one tab.
	/// </summary>
	private List<SettingsTab> tabs = new List<SettingsTab>();

	/// <summary>
	/// Stays -1 until ActivateTab finds a match. From -1, AdjustTab(1) gives 0, and AdjustTab(-1)
	/// gives -2, which wraps to the last tab.
	/// </summary>
	private int tabIndex = -1;

	/// <summary>
	/// The order here sets the game speed dropdown's option order. HandleGameSpeedChosen looks up
	/// the chosen index in this array, so reordering it reorders both together.
	/// </summary>
	private static readonly SaveManager.GameSpeed[] GameSpeedOptions = new SaveManager.GameSpeed[4]
	{
		SaveManager.GameSpeed.Normal,
		SaveManager.GameSpeed.Fast,
		SaveManager.GameSpeed.Ultra,
		SaveManager.GameSpeed.SuperUltra
	};

	private static readonly GraphicsSettingsManager.FullscreenOptions[] FullscreenOptions = new GraphicsSettingsManager.FullscreenOptions[3]
	{
		GraphicsSettingsManager.FullscreenOptions.No,
		GraphicsSettingsManager.FullscreenOptions.Borderless,
		GraphicsSettingsManager.FullscreenOptions.Exclusive
	};

	/// <summary>
	/// Custom must stay last. Initialize drops it when manual config files are unsupported, and
	/// dropping only the last entry keeps the other indices valid. For example, the options become
	/// Default and RedGreen, and choosing index 1 still maps to RedGreen here.
	/// </summary>
	private static readonly PreferencesManager.AccessibilityColorMode[] ColorblindOptions = new PreferencesManager.AccessibilityColorMode[3]
	{
		PreferencesManager.AccessibilityColorMode.Default,
		PreferencesManager.AccessibilityColorMode.RedGreen,
		PreferencesManager.AccessibilityColorMode.Custom
	};

	private static readonly PreferencesManager.UIScaleMode[] UIScaleOptions = new PreferencesManager.UIScaleMode[2]
	{
		PreferencesManager.UIScaleMode.Default,
		PreferencesManager.UIScaleMode.Large
	};

	/// <summary>
	/// Undoes the subscriptions made in Initialize. The manager signals use ?. because the managers
	/// are still null if Initialize never ran. The serialized widget references are used directly,
	/// so they must be assigned.
	/// </summary>
	public void RemoveListeners()
	{
		gameSpeedDropdown.optionChosenSignal.RemoveListener(HandleGameSpeedChosen);
		resolutionDropdown.optionChosenSignal.RemoveListener(HandleResolutionChosen);
		fullScreenDropdown.optionChosenSignal.RemoveListener(HandleFullscreenChosen);
		framerateDropdown.optionChosenSignal.RemoveListener(HandleFramerateChosen);
		videoPlayerDropdown.optionChosenSignal.RemoveListener(HandleVideoPlayerChosen);
		languageDropdown.optionChosenSignal.RemoveListener(HandleLanguageChosen);
		scrollSensitivityControl.scrollSensitivitySetSignal.RemoveListener(HandleScrollSensitivitySet);
		colorblindModeDropdown.optionChosenSignal.RemoveListener(HandleColorblindModeChosen);
		uiScaleDropdown.optionChosenSignal.RemoveListener(HandleUIScaleChosen);
		globalVolumeControl.volumeSetSignal.RemoveListener(HandleGlobalVolumeSet);
		sfxVolumeControl.volumeSetSignal.RemoveListener(HandleSfxVolumeSet);
		musicVolumeControl.volumeSetSignal.RemoveListener(HandleMusicVolumeSet);
		graphicsManager?.screenSettingsChangedSignal.RemoveListener(HandleScreenSettingsChangedSignal);
		graphicsManager?.screenSettingsOptionsChangedSignal.RemoveListener(HandleScreenSettingsOptionsChangedSignal);
		preferencesManager?.audioPreferencesChanged.RemoveListener(HandleAudioSettingsChangedSignal);
	}

	/// <summary>
	/// Every activation opens on the first tab, which also closes any open dropdown through
	/// ActivateTab.
	/// </summary>
	public override void SetActive(bool setActive, GameObject owner = null, Action updateCallback = null)
	{
		base.SetActive(setActive, owner, updateCallback);
		if (setActive)
		{
			ActivateTab(tabs[0]);
		}
	}

	public override void Close()
	{
		base.Close();
		SoundManager.PlaySfxSignal.Dispatch("UI_Cancel");
		CloseDropdowns();
	}

	/// <summary>
	/// Called from Close and ActivateTab, so no dropdown list stays open after the dialog closes or
	/// the tab changes.
	/// </summary>
	private void CloseDropdowns()
	{
		resolutionDropdown.OrNull()?.Close();
		fullScreenDropdown.OrNull()?.Close();
		videoPlayerDropdown.OrNull()?.Close();
		framerateDropdown.OrNull()?.Close();
		gameSpeedDropdown.OrNull()?.Close();
		languageDropdown.OrNull()?.Close();
		colorblindModeDropdown.OrNull()?.Close();
		uiScaleDropdown.OrNull()?.Close();
	}

	/// <summary>
	/// Listeners are attached only after each control has its starting options and value. Platform
	/// feature checks decide which rows or buttons are shown at all.
	/// </summary>
	public void Initialize(SaveManager saveManager, ScreenManager screenManager, PreferencesManager preferencesManager, GraphicsSettingsManager graphicsManager, LanguageManager languageManager)
	{
		this.saveManager = saveManager;
		this.preferencesManager = preferencesManager;
		this.graphicsManager = graphicsManager;
		this.languageManager = languageManager;
		this.screenManager = screenManager;
		graphicsManager.screenSettingsChangedSignal.AddListener(HandleScreenSettingsChangedSignal);
		graphicsManager.screenSettingsOptionsChangedSignal.AddListener(HandleScreenSettingsOptionsChangedSignal);
		preferencesManager.audioPreferencesChanged.AddListener(HandleAudioSettingsChangedSignal);
		globalVolumeControl.Set(preferencesManager.GlobalAudioMuted, preferencesManager.GlobalAudioVolume);
		globalVolumeControl.volumeSetSignal.AddListener(HandleGlobalVolumeSet);
		sfxVolumeControl.Set(preferencesManager.SfxAudioMuted, preferencesManager.SfxAudioVolume);
		sfxVolumeControl.volumeSetSignal.AddListener(HandleSfxVolumeSet);
		musicVolumeControl.Set(preferencesManager.MusicAudioMuted, preferencesManager.MusicAudioVolume);
		musicVolumeControl.volumeSetSignal.AddListener(HandleMusicVolumeSet);
		backgroundMuteToggle.isOn = preferencesManager.MutedInBackground;
		// The graphics tab is hidden on platforms that report a fixed graphics quality.
		graphicsTab.SetVisible(!AppManager.PlatformServices.HasFixedGraphicsQuality());
		graphicsQualityToggle.isOn = preferencesManager.HighGraphicsQuality;
		fullScreenDropdown.SetOptions(FullscreenOptions.Select((GraphicsSettingsManager.FullscreenOptions option) => option.GetLocKey()).ToList());
		fullScreenDropdown.SetValue(graphicsManager.CurrentScreenSettings.FullscreenOption.GetLocKey());
		fullScreenDropdown.optionChosenSignal.AddListener(HandleFullscreenChosen);
		// Any nonzero vSyncCount counts as on. The framerate row's visibility is then derived from
		// this toggle, so this assignment has to come first.
		vsyncToggle.isOn = graphicsManager.CurrentScreenSettings.vSyncCount != 0;
		RefreshFramerateDropdownVisibility();
		framerateDropdown.SetOptions(graphicsManager.TargetFramerates.Select((int r) => r.ToString()).ToList());
		framerateDropdown.SetValue(graphicsManager.CurrentScreenSettings.framerateForVsyncCount0.ToString());
		framerateDropdown.optionChosenSignal.AddListener(HandleFramerateChosen);
		// The options are the enum names in declaration order. HandleVideoPlayerChosen casts the
		// index straight back to the enum, so this only lines up while its values run 0, 1, 2, …
		// in that order; the third name gives index 2, which gives (VideoPlaybackBackend)2.
		videoPlayerDropdown.SetOptions(Enum.GetNames(typeof(PreferencesManager.VideoPlaybackBackend)).ToList());
		videoPlayerDropdown.SetValue(preferencesManager.VideoBackend.ToString());
		videoPlayerDropdown.optionChosenSignal.AddListener(HandleVideoPlayerChosen);
		resolutionDropdown.SetOptions(graphicsManager.SupportedResolutions.Select((GraphicsSettingsManager.ResolutionSetting r) => r.ToString()).ToList());
		resolutionDropdown.SetValue(graphicsManager.CurrentScreenSettings.resolution.ToString());
		resolutionDropdown.optionChosenSignal.AddListener(HandleResolutionChosen);
		streamerModeToggle.isOn = preferencesManager.StreamerModeEnabled;
		googlyEyesToggle.isOn = preferencesManager.GooglyEyesEnabled;
		// Shows or hides the whole settings row containing the toggle. If no SettingsEntry is
		// found above it, nothing is changed.
		GetSettingsEntryRoot(crossNetworkPlayToggle)?.SetActive(AppManager.PlatformServices.SupportsFeature(PlatformFeature.CrossNetworkPlayToggle));
		crossNetworkPlayToggle.isOn = preferencesManager.CrossNetworkPlayEnabled;
		previewToggle.isOn = preferencesManager.BattlePreviewEnabled;
		roomScrollToggle.isOn = preferencesManager.RoomDragScroll;
		tipTooltipsToggle.isOn = preferencesManager.TipTooltipsEnabled;
		loreTooltipsToggle.isOn = preferencesManager.LoreTooltipsEnabled;
		gameSpeedDropdown.SetOptions(GameSpeedOptions.Select((SaveManager.GameSpeed option) => option.GetLocKey()).ToList());
		gameSpeedDropdown.SetValue(preferencesManager.GameSpeedMode.GetLocKey());
		gameSpeedDropdown.optionChosenSignal.AddListener(HandleGameSpeedChosen);
		GetSettingsEntryRoot(roomScrollToggle)?.SetActive(AppManager.PlatformServices.SupportsFeature(PlatformFeature.MouseAndKeyboard));
		backgroundScrollToggle.isOn = preferencesManager.BattleBackgroundStaticEnabled;
		cameraShakeToggle.isOn = preferencesManager.CameraShakeEnabled;
		bool allowsManualConfig = AppManager.PlatformServices.SupportsFeature(PlatformFeature.ManualConfigFiles);
		// Builds the colorblind options in ColorblindOptions order, leaving Custom out when the
		// platform cannot use manual config files.
		colorblindModeDropdown.SetOptions((from option in ColorblindOptions.Where((PreferencesManager.AccessibilityColorMode option) => allowsManualConfig || option != PreferencesManager.AccessibilityColorMode.Custom)
			select option.GetLocKey()).ToList());
		// A stored Custom mode that is not offered is displayed as Default. The stored preference
		// itself is left unchanged here.
		PreferencesManager.AccessibilityColorMode accessibilityColorMode = preferencesManager.ColorblindMode;
		if (!allowsManualConfig && accessibilityColorMode == PreferencesManager.AccessibilityColorMode.Custom)
		{
			accessibilityColorMode = PreferencesManager.AccessibilityColorMode.Default;
		}
		colorblindModeDropdown.SetValue(accessibilityColorMode.GetLocKey());
		colorblindModeDropdown.optionChosenSignal.AddListener(HandleColorblindModeChosen);
		uiScaleDropdown.SetOptions(UIScaleOptions.Select((PreferencesManager.UIScaleMode s) => s.GetLocKey()).ToList());
		uiScaleDropdown.SetValue(preferencesManager.GetUIScaleMode().GetLocKey());
		uiScaleDropdown.optionChosenSignal.AddListener(HandleUIScaleChosen);
		keyMappingButton.gameObject.SetActive(AppManager.PlatformServices.SupportsFeature(PlatformFeature.KeyRemapping));
		safeZoneButton.gameObject.SetActive(AppManager.PlatformServices.SupportsFeature(PlatformFeature.SafeZoneAdjustment));
		// Options are built from SupportedLanguages in list order, and HandleLanguageChosen
		// indexes that same list.
		List<TextInLanguage> languageOptions = languageManager.SupportedLanguages.Select((LanguageManager.LanguageName lang) => new TextInLanguage(lang.languageNameKey, lang.language)).ToList();
		// If the current language is not in the list, FindIndex returns -1 and the first language
		// is shown instead.
		int languageIndex = languageManager.SupportedLanguages.FindIndex((LanguageManager.LanguageName lang) => lang.language == LocalizationUtil.CurrentLanguage);
		if (languageIndex < 0)
		{
			languageIndex = 0;
		}
		languageDropdown.SetOptions(languageOptions);
		languageDropdown.SetValue(languageOptions[languageIndex]);
		languageDropdown.optionChosenSignal.AddListener(HandleLanguageChosen);
		// The language can only be changed while the main menu is the top full screen. Everywhere
		// else the dropdown is disabled.
		bool state = screenManager.GetTopFullScreen() == ScreenName.MainMenu;
		languageDropdown.SetState((!state) ? GameUISelectableButton.State.Disabled : GameUISelectableButton.State.Enabled, false);
		GetSettingsEntryRoot(scrollSensitivityControl)?.SetActive(AppManager.PlatformServices.SupportsFeature(PlatformFeature.MouseAndKeyboard));
		scrollSensitivityControl.Set(preferencesManager.ScrollSensitivity);
		scrollSensitivityControl.scrollSensitivitySetSignal.AddListener(HandleScrollSensitivitySet);
		// Each tab's entries are numbered from 0 in child order, and numbering restarts for every
		// tab.
		tabs = new List<SettingsTab>(GetComponentsInChildren<SettingsTab>());
		foreach (SettingsTab tab in tabs)
		{
			SettingsEntry[] entries = tab.SectionRoot.GetComponentsInChildren<SettingsEntry>();
			for (int i = 0; i < entries.Length; i++)
			{
				entries[i].SetIndex(i);
			}
		}
	}

	/// <summary>
	/// The framerate row is shown only outside the editor and only with vsync off, because the
	/// value it edits is stored in framerateForVsyncCount0.
	/// </summary>
	private void RefreshFramerateDropdownVisibility()
	{
		GetSettingsEntryRoot(framerateDropdown)?.SetActive(!Application.isEditor && !vsyncToggle.isOn);
	}

	/// <summary>
	/// The volume handlers all work the same way: the control reports a mute flag and a volume
	/// together, and both are stored.
	/// </summary>
	private void HandleGlobalVolumeSet(bool muted, float volume)
	{
		preferencesManager.GlobalAudioMuted = muted;
		preferencesManager.GlobalAudioVolume = volume;
	}

	private void HandleMusicVolumeSet(bool muted, float volume)
	{
		preferencesManager.MusicAudioMuted = muted;
		preferencesManager.MusicAudioVolume = volume;
	}

	private void HandleSfxVolumeSet(bool muted, float volume)
	{
		preferencesManager.SfxAudioMuted = muted;
		preferencesManager.SfxAudioVolume = volume;
	}

	private void HandleBackgroundMuteSet(bool muted)
	{
		preferencesManager.MutedInBackground = muted;
	}

	private void HandleScrollSensitivitySet(int scrollSensitivity)
	{
		preferencesManager.ScrollSensitivity = scrollSensitivity;
	}

	/// <summary>
	/// Input is tried in this order: closing open dropdowns, the base dialog, the composite
	/// controls, the tab headers, the tab shortcuts, and finally the toggles and buttons. The first
	/// handler that returns true ends processing.
	/// </summary>
	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		// The non-short-circuit | makes every dropdown get its TryClose call even after an earlier
		// one returns true. With || the later dropdowns would be skipped.
		if (resolutionDropdown.TryClose(mapping, triggeredUI) | fullScreenDropdown.TryClose(mapping, triggeredUI) | framerateDropdown.TryClose(mapping, triggeredUI) | videoPlayerDropdown.TryClose(mapping, triggeredUI) | gameSpeedDropdown.TryClose(mapping, triggeredUI) | languageDropdown.TryClose(mapping, triggeredUI) | colorblindModeDropdown.TryClose(mapping, triggeredUI) | uiScaleDropdown.TryClose(mapping, triggeredUI))
		{
			return true;
		}
		if (base.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
		{
			return true;
		}
		// Here || stops at the first control that handles the input.
		if (globalVolumeControl.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID) || sfxVolumeControl.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID) || musicVolumeControl.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID) || resolutionDropdown.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID) || fullScreenDropdown.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID) || framerateDropdown.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID) || videoPlayerDropdown.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID) || gameSpeedDropdown.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID) || languageDropdown.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID) || scrollSensitivityControl.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID) || colorblindModeDropdown.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID) || uiScaleDropdown.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
		{
			return true;
		}
		// Selecting a tab header switches to that tab.
		foreach (SettingsTab tab in tabs)
		{
			if (tab.TryTrigger(triggeredUI, triggeredMappingID))
			{
				ActivateTab(tab);
				return true;
			}
		}
		switch (triggeredMappingID)
		{
		case InputManager.Controls.TabLeft:
			// The shoulder controls step one tab left or right, wrapping at both ends.
			AdjustTab(-1);
			return true;
		case InputManager.Controls.TabRight:
			AdjustTab(1);
			return true;
		default:
			// Toggles act only after Initialize has set preferencesManager. Each Toggle() returns
			// the new state, and that state is written straight to its preference.
			if (preferencesManager != null)
			{
				if (roomScrollToggle.TryTrigger(triggeredUI, triggeredMappingID))
				{
					preferencesManager.RoomDragScroll = roomScrollToggle.Toggle();
					return true;
				}
				if (previewToggle.TryTrigger(triggeredUI, triggeredMappingID))
				{
					preferencesManager.BattlePreviewEnabled = previewToggle.Toggle();
					return true;
				}
				if (graphicsQualityToggle.TryTrigger(triggeredUI, triggeredMappingID))
				{
					preferencesManager.HighGraphicsQuality = graphicsQualityToggle.Toggle();
					return true;
				}
				if (vsyncToggle.TryTrigger(triggeredUI, triggeredMappingID))
				{
					// The framerate row's visibility is refreshed straight away. The current
					// screen settings are copied, vSyncCount is set to 1 or 0, and the copy is
					// assigned back through preferencesManager.ScreenSettings.
					bool vsyncEnabled = vsyncToggle.Toggle();
					RefreshFramerateDropdownVisibility();
					GraphicsSettingsManager.ScreenSettings currentScreenSettings = graphicsManager.CurrentScreenSettings;
					currentScreenSettings.vSyncCount = (vsyncEnabled ? 1 : 0);
					preferencesManager.ScreenSettings = currentScreenSettings;
					return true;
				}
				if (streamerModeToggle.TryTrigger(triggeredUI, triggeredMappingID))
				{
					preferencesManager.StreamerModeEnabled = streamerModeToggle.Toggle();
					return true;
				}
				if (tipTooltipsToggle.TryTrigger(triggeredUI, triggeredMappingID))
				{
					preferencesManager.TipTooltipsEnabled = tipTooltipsToggle.Toggle();
					return true;
				}
				if (loreTooltipsToggle.TryTrigger(triggeredUI, triggeredMappingID))
				{
					preferencesManager.LoreTooltipsEnabled = loreTooltipsToggle.Toggle();
					return true;
				}
				if (backgroundScrollToggle.TryTrigger(triggeredUI, triggeredMappingID))
				{
					preferencesManager.BattleBackgroundStaticEnabled = backgroundScrollToggle.Toggle();
					return true;
				}
				if (cameraShakeToggle.TryTrigger(triggeredUI, triggeredMappingID))
				{
					preferencesManager.CameraShakeEnabled = cameraShakeToggle.Toggle();
					return true;
				}
				if (backgroundMuteToggle.TryTrigger(triggeredUI, triggeredMappingID))
				{
					preferencesManager.MutedInBackground = backgroundMuteToggle.Toggle();
					return true;
				}
				if (googlyEyesToggle.TryTrigger(triggeredUI, triggeredMappingID))
				{
					preferencesManager.GooglyEyesEnabled = googlyEyesToggle.Toggle();
					return true;
				}
				if (crossNetworkPlayToggle.TryTrigger(triggeredUI, triggeredMappingID))
				{
					preferencesManager.CrossNetworkPlayEnabled = crossNetworkPlayToggle.Toggle();
					return true;
				}
			}
			if (screenManager != null)
			{
				// The reset needs two confirmations. Confirming the first prompt opens the second,
				// and only confirming the second runs ResetSave.
				if (resetSaveButton.TryTrigger(triggeredUI, triggeredMappingID))
				{
					ConfirmResetSave(confirmResetSaveKey, delegate
					{
						ConfirmResetSave(confirmResetSaveKey2, ResetSave);
					});
					return true;
				}
				// The key mapping and safe zone buttons open their screens, but they are only
				// visible on platforms that support those features.
				if (keyMappingButton.TryTrigger(triggeredUI, triggeredMappingID))
				{
					screenManager.ShowScreen(ScreenName.KeyMapping);
					return true;
				}
				if (safeZoneButton.TryTrigger(triggeredUI, triggeredMappingID))
				{
					screenManager.ShowScreen(ScreenName.SafeZoneAdjust);
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Wraps around at both ends. With 3 tabs, from index 0 an amount of -1 gives -1, which becomes
	/// 2; from index 2 an amount of +1 gives 3, which becomes 0.
	/// </summary>
	private void AdjustTab(int amount)
	{
		int newIndex = tabIndex + amount;
		if (newIndex < 0)
		{
			newIndex = tabs.Count - 1;
		}
		else if (newIndex >= tabs.Count)
		{
			newIndex = 0;
		}
		ActivateTab(tabs[newIndex]);
	}

	/// <summary>
	/// Only the tab equal to activatedTab is marked active, and its position becomes tabIndex. If
	/// no tab matches, every tab is deactivated and tabIndex keeps its old value. Selection is then
	/// refreshed so it lands on a control in the visible tab.
	/// </summary>
	private void ActivateTab(SettingsTab activatedTab)
	{
		CloseDropdowns();
		for (int i = 0; i < tabs.Count; i++)
		{
			bool isActivated = tabs[i] == activatedTab;
			tabs[i].SetActivated(isActivated);
			if (isActivated)
			{
				tabIndex = i;
			}
		}
		InputManager.Inst.ReselectSelectedUI();
	}

	/// <summary>
	/// Shows a two-button dialog whose first button confirms and runs callback. defaultIsButton1 is
	/// false, so the first button is not the default; that button also takes the configured colour
	/// and delay.
	/// </summary>
	private void ConfirmResetSave(string key, Action callback)
	{
		screenManager.ShowDialog(new Dialog.Data
		{
			content = key.Localize(),
			button1Text = confirmResetSaveButtonKey.Localize(),
			button2Text = cancelResetSaveButtonKey.Localize(),
			button1Color = confirmResetSaveColor,
			button1Delay = confirmResetSaveButtonDelay,
			callback1 = callback,
			defaultIsButton1 = false
		});
	}

	/// <summary>
	/// The index points into SupportedResolutions, the same list that built the options.
	/// HandleScreenSettingsOptionsChangedSignal rebuilds the options whenever that list changes,
	/// which keeps the two aligned.
	/// </summary>
	private void HandleResolutionChosen(int index, string value)
	{
		preferencesManager.SetScreenResolutionButPreserveFullScreen(graphicsManager.SupportedResolutions[index]);
	}

	/// <summary>
	/// The new fullscreen option is set on a copy of the current settings. If the copy's
	/// resolution.fullScreen flag then differs from the current one, its resolution is replaced by
	/// the one graphicsManager returns for the new flag.
	/// </summary>
	private void HandleFullscreenChosen(int index, string value)
	{
		GraphicsSettingsManager.ScreenSettings currentScreenSettings = graphicsManager.CurrentScreenSettings;
		currentScreenSettings.FullscreenOption = FullscreenOptions[index];
		if (currentScreenSettings.resolution.fullScreen != graphicsManager.CurrentScreenSettings.resolution.fullScreen)
		{
			currentScreenSettings.resolution = graphicsManager.GetToggledFullscreenResolution(currentScreenSettings.resolution.fullScreen);
		}
		preferencesManager.ScreenSettings = currentScreenSettings;
	}

	/// <summary>
	/// The index points into TargetFramerates, the list that built this dropdown's options.
	/// </summary>
	private void HandleFramerateChosen(int index, string value)
	{
		GraphicsSettingsManager.ScreenSettings currentScreenSettings = graphicsManager.CurrentScreenSettings;
		currentScreenSettings.framerateForVsyncCount0 = graphicsManager.TargetFramerates[index];
		preferencesManager.ScreenSettings = currentScreenSettings;
	}

	private void HandleVideoPlayerChosen(int index, string value)
	{
		preferencesManager.VideoBackend = (PreferencesManager.VideoPlaybackBackend)index;
	}

	private void HandleGameSpeedChosen(int index, string value)
	{
		preferencesManager.GameSpeedMode = GameSpeedOptions[index];
	}

	private void HandleColorblindModeChosen(int index, string value)
	{
		preferencesManager.ColorblindMode = ColorblindOptions[index];
	}

	private void HandleUIScaleChosen(int index, string value)
	{
		preferencesManager.SetUIScaleMode(UIScaleOptions[index]);
	}

	/// <summary>
	/// Updates the widgets when screen settings change anywhere. The bool casts use Unity's object
	/// check, so widgets that are unassigned or destroyed are skipped.
	/// </summary>
	private void HandleScreenSettingsChangedSignal(GraphicsSettingsManager.ScreenSettings screenSettings)
	{
		if ((bool)fullScreenDropdown)
		{
			fullScreenDropdown.SetValue(screenSettings.FullscreenOption.GetLocKey());
		}
		if ((bool)resolutionDropdown)
		{
			resolutionDropdown.SetValue(screenSettings.resolution.ToString());
		}
		if ((bool)vsyncToggle)
		{
			vsyncToggle.isOn = screenSettings.vSyncCount != 0;
		}
		if ((bool)framerateDropdown)
		{
			framerateDropdown.SetValue(screenSettings.framerateForVsyncCount0.ToString());
		}
	}

	/// <summary>
	/// Rebuilds the resolution and framerate option lists after the available options change, then
	/// selects the current value again.
	/// </summary>
	private void HandleScreenSettingsOptionsChangedSignal()
	{
		if ((bool)resolutionDropdown)
		{
			resolutionDropdown.SetOptions(graphicsManager.SupportedResolutions.Select((GraphicsSettingsManager.ResolutionSetting r) => r.ToString()).ToList());
			resolutionDropdown.SetValue(graphicsManager.CurrentScreenSettings.resolution.ToString());
		}
		if ((bool)framerateDropdown)
		{
			framerateDropdown.SetOptions(graphicsManager.TargetFramerates.Select((int r) => r.ToString()).ToList());
			framerateDropdown.SetValue(graphicsManager.CurrentScreenSettings.framerateForVsyncCount0.ToString());
		}
	}

	/// <summary>
	/// The chosen language's code is stored, not its display key.
	/// </summary>
	private void HandleLanguageChosen(int index, string value)
	{
		preferencesManager.Language = languageManager.SupportedLanguages[index].languageCode;
	}

	/// <summary>
	/// Only the global volume control is updated from this signal.
	/// </summary>
	private void HandleAudioSettingsChangedSignal(SoundManager.GameAudioSettings audioSettings)
	{
		if ((bool)globalVolumeControl)
		{
			globalVolumeControl.Set(audioSettings.globalMuted, audioSettings.globalVolume);
		}
	}

	/// <summary>
	/// Starts resetting all data and returns to the main menu once the reset reports completion.
	/// </summary>
	private void ResetSave()
	{
		saveManager.StartResetAll(false, delegate
		{
			screenManager.ReturnToMainMenu();
		});
	}

	/// <summary>
	/// GetComponentsInParent begins at the component's own object and also searches inactive
	/// objects, so the nearest SettingsEntry is returned. Returns null when there is none.
	/// </summary>
	private GameObject GetSettingsEntryRoot(Component settingComponent)
	{
		return settingComponent.GetComponentsInParent<SettingsEntry>(true).FirstOrDefault()?.gameObject;
	}
}
