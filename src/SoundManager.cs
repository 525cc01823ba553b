/*
 * Routes game audio requests to a CoreAudioSystem on the same object. Start registers the manager
 * as a provider and subscribes to static signals, so other code can trigger sounds by dispatching
 * them; OnDestroy removes each of those listeners. The preferences and save managers arrive later
 * through NewProviderAvailable, and volume handling, preview-mode skipping and stinger muting read
 * them. Numbered gates let callers open windows in which each cue name plays at most once.
 */
using System;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Audio;
using LansaLix.Logging;
using UnityEngine;

public class SoundManager : MonoBehaviour, IProvider, IClient
{
	/// <summary>
	/// Raw player preferences; HandleAudioPreferencesChanged combines them into the two effective
	/// volumes sent to the audio system.
	/// </summary>
	[Serializable]
	public struct GameAudioSettings
	{
		public bool sfxMuted;
		public bool musicMuted;
		public bool globalMuted;
		public bool mutedInBackground;

		public float sfxVolume;
		public float musicVolume;
		public float globalVolume;

		public static GameAudioSettings CreateDefault()
		{
			return new GameAudioSettings()
			{
				sfxMuted = false,
				musicMuted = false,
				globalMuted = false,
				mutedInBackground = false,

				sfxVolume = 1f,
				musicVolume = 1f,
				globalVolume = 1f
			};
		}
	}

	/// <summary>
	/// publicTrackNameKey is a localization key shown to the player; trackNameData is the name
	/// passed to the audio system and matched by GetBattleMusicTrack.
	/// </summary>
	[Serializable]
	public struct BattleMusicTrack
	{
		[SerializeField]
		[LocalizedTextKey]
		public string publicTrackNameKey;
		[SerializeField]
		public string trackNameData;
	}

	/// <summary>
	/// PlayBattleMusic picks from this pool at random and indexes it before any override is
	/// applied, so it must not be empty.
	/// </summary>
	[SerializeField]
	private List<BattleMusicTrack> battleMusicTracks = new List<BattleMusicTrack>();

	[SerializeField]
	private List<BattleMusicTrack> bossBattleMusicTracks = new List<BattleMusicTrack>();

	// NOTE: Button audio types have to be in sync with the constants in control_symbol_tables.ink
	public enum ButtonAudioType
	{
		/// <summary>
		/// NONE has no case in PlayOnHighlighted or PlayOnSelected, so it plays nothing.
		/// </summary>
		NONE = 0,
		Normal,
		Heavy,
		Cancel,
		Start,
		HUD,
		Merchant,
		Custom,

		Light,
		VeryLight,
		VeryHeavy,
		CancelLight,
		CancelVeryLight,
		CancelHeavy
	}
	public static CoreSymbolTable<ButtonAudioType> controlSymbolTable = new CoreSymbolTable<ButtonAudioType>();


	/// <summary>
	/// Signal that the battle track has changed, here are the public details to denote the new current track.
	/// </summary>
	public static Signal<string> BattleMusicChanged = new Signal<string>();

	/// <summary>
	/// Passing this to ReleaseIgnoreDuplicateCuesHandle does nothing; the gate ids handed out start
	/// at zero and count up.
	/// </summary>
	public static readonly int INVALID_SOUND_GATE = -1;

	#region Sound Cues
	public static Signal<string> PlaySfxSignal = new Signal<string>();
	public static Signal<string, AudioSfxPriority> PlaySfxPrioritySignal = new Signal<string, AudioSfxPriority>();
	public static Signal<string, CoreSoundEffectData> PlaySfxDataSignal = new Signal<string, CoreSoundEffectData>();
	public static Signal<string> PlayMusicStingerSignal = new Signal<string>();
	public static Signal<IGameUIComponent> PlayButtonActivatedSfxSignal = new Signal<IGameUIComponent>();
	public static Signal<string> PlaySfxTagSignal = new Signal<string>();
	public static Signal<string> StopSfxTagSignal = new Signal<string>();
	public static Signal<float> StopMusicSignal = new Signal<float>();
	#endregion

	private CoreAudioSystem audioSystem;

	private PreferencesManager preferencesManager;
	private SaveManager saveManager;

	/// <summary>
	/// Duplicate suppression is on while at least one gate id is open.
	/// </summary>
	private bool ignoreDuplicateCues => existingSoundGates.Count > 0;
	/// <summary>
	/// Cue names already played in the current gate window; cleared when the last gate closes or by
	/// ResetDuplicateIgnore.
	/// </summary>
	private List<string> playedSoundCues = new List<string>();
	private HashSet<int> existingSoundGates = new HashSet<int>();
	private int _currentSoundGateId;

	// Track what the current track is publicly
	public string currentTrackName { get; private set; }

	private void Start()
	{
		AppManager.LogManagerStartBegin(GetType());

		audioSystem = GetComponent<CoreAudioSystem>();
		if (audioSystem == null)
		{
			Log.Error(LogGroups.Audio, "Missing CoreAudioSystem component on sound manager. Audio will fail to function.");
		}

		// preferencesManager and saveManager are filled in only through NewProviderAvailable.
		DepInjector.AddProvider(this);

		UISignals.GameUITriggered.AddListener(OnGameUITriggered);
		CoreSignals.ControlMappingTriggered.AddListener(OnInputMappingSignaled);
		CoreSignals.DamageAppliedPlaySound.AddListener(OnDamageApplied);
		PlaySfxSignal.AddListener(PlaySfxForget);
		PlaySfxPrioritySignal.AddListener(PlaySfxForget);
		PlaySfxDataSignal.AddListener(PlaySfxDataForget);
		PlayButtonActivatedSfxSignal.AddListener(PlayButtonActivatedSfx);
		PlayMusicStingerSignal.AddListener(PlayMusicStingerForget);
		PlaySfxTagSignal.AddListener(PlayAllSfxByTag);
		StopSfxTagSignal.AddListener(StopAllSfxByTag);
		StopMusicSignal.AddListener(StopMusic);
		AppManager.LogManagerStartEnd(GetType());
	}

	private void OnDestroy()
	{
		// Static signals outlive this object, so each listener added in Start is removed here.
		DepInjector.Remove<SoundManager>(this);

		// The preferences listener exists only once the preferences manager has been mapped.
		if (preferencesManager != null)
		{
			preferencesManager.audioPreferencesChanged.RemoveListener(HandleAudioPreferencesChanged);
		}

		UISignals.GameUITriggered.RemoveListener(OnGameUITriggered);
		CoreSignals.ControlMappingTriggered.RemoveListener(OnInputMappingSignaled);
		CoreSignals.DamageAppliedPlaySound.RemoveListener(OnDamageApplied);
		PlaySfxSignal.RemoveListener(PlaySfxForget);
		PlaySfxPrioritySignal.RemoveListener(PlaySfxForget);
		PlaySfxDataSignal.RemoveListener(PlaySfxDataForget);
		PlayButtonActivatedSfxSignal.RemoveListener(PlayButtonActivatedSfx);
		PlayMusicStingerSignal.RemoveListener(PlayMusicStingerForget);
		PlaySfxTagSignal.RemoveListener(PlayAllSfxByTag);
		StopSfxTagSignal.RemoveListener(StopAllSfxByTag);
		StopMusicSignal.RemoveListener(StopMusic);
	}

	#region Reactionary Priority Signals
	private void PlaySfxForget(string cueName)
	{
		PlaySfx(cueName, AudioSfxPriority.Normal);
	}

	private void PlaySfxForget(string cueName, AudioSfxPriority priority = AudioSfxPriority.Normal)
	{
		PlaySfx(cueName, priority);
	}

	private void PlaySfxDataForget(string cueName, CoreSoundEffectData soundEffectData)
	{
		PlaySfx(cueName, soundEffectData);
	}

	/// <summary>
	/// Stingers go through PlaySfx as music effects, so they stay silent while music is muted or at
	/// zero volume.
	/// </summary>
	private void PlayMusicStingerForget(string cueName)
	{
		PlaySfx(cueName, AudioSfxPriority.Normal, isMusicEffect: true);
	}

	#endregion

	/// <summary>
	/// When the new provider maps into preferencesManager, subscribes to its changes and applies
	/// the current settings at once, so volumes match the saved preferences before any change
	/// happens.
	/// </summary>
	public void NewProviderAvailable(IProvider newProvider)
	{
		if (DepInjector.MapProvider(newProvider, ref preferencesManager))
		{
			preferencesManager.audioPreferencesChanged.AddListener(HandleAudioPreferencesChanged);
			HandleAudioPreferencesChanged(preferencesManager.AudioSettings);
		}

		DepInjector.MapProvider(newProvider, ref saveManager);
	}

	public void NewProviderFullyInstalled(IProvider newProvider) { }
	public void ProviderRemoved(IProvider removeProvider) {}

	/// <summary>
	/// Searches regular tracks before boss tracks; on a miss it logs a warning and returns a
	/// default track whose strings are null.
	/// </summary>
	private SoundManager.BattleMusicTrack GetBattleMusicTrack(string trackNameData)
	{
		for (int i = 0; i < battleMusicTracks.Count; i++)
		{
			if (battleMusicTracks[i].trackNameData == trackNameData)
			{
				return battleMusicTracks[i];
			}
		}
		for (int i = 0; i < bossBattleMusicTracks.Count; i++)
		{
			if (bossBattleMusicTracks[i].trackNameData == trackNameData)
			{
				return bossBattleMusicTracks[i];
			}
		}
		Log.Warning(LogGroups.Audio, "Could not find Battle track with name data: {0}", trackNameData);
		return new BattleMusicTrack();
	}

	/// <summary>
	/// Returns a default handle whenever the cue is skipped: in preview mode, as a duplicate inside
	/// a gate window, or as a music effect while music is muted or at zero volume. Needs
	/// saveManager mapped, and preferencesManager as well for music effects.
	/// </summary>
	public AudioHandle PlaySfx(string cueName, AudioSfxPriority priority = AudioSfxPriority.Normal, bool isMusicEffect = false)
	{
		//Skip audio when in preview mode (screensaver)
		if (saveManager.PreviewMode)
		{
			return new AudioHandle();
		}

		if (ignoreDuplicateCues && playedSoundCues.Contains(cueName))
		{
			return new AudioHandle();
		}

		if (isMusicEffect)
		{
			//Block music effects from playing until the player adjusts the music volume to Non-Zero
			if ((preferencesManager.MusicAudioMuted || Mathf.Approximately(preferencesManager.MusicAudioVolume, 0f)))
			{
				return new AudioHandle();
			}
		}

		// Recorded only after every skip check passes, so a cue blocked by the music check can
		// still play later in the same window.
		if (ignoreDuplicateCues)
		{
			playedSoundCues.Add(cueName);
		}

		return audioSystem.PlaySfx(cueName, priority);
	}

	public void PlaySfx(string cueName, CoreSoundEffectData soundData)
	{
		//Skip audio when in preview mode (screensaver)
		if (saveManager.PreviewMode)
		{
			return;
		}

		if (ignoreDuplicateCues && playedSoundCues.Contains(cueName))
		{
			return;
		}

		if (ignoreDuplicateCues)
		{
			playedSoundCues.Add(cueName);
		}

		audioSystem.PlaySfx(cueName, soundData);
	}

	public void StopSfx(AudioHandle handle)
	{
		audioSystem.StopSfx(handle);
	}

	public void PlayAllSfxByTag(string tagName)
	{
		//Skip audio when in preview mode (screensaver)
		if (saveManager.PreviewMode)
		{
			return;
		}
		audioSystem.PlayAllSfxByTag(tagName);
	}

	public void StopAllSfxByTag(string tagName)
	{
		audioSystem.StopAllSfxByTag(tagName);
	}

	/// <summary>
	/// Will set the volume from 0 to 1
	/// </summary>
	public void SetSfxVolume(AudioHandle sfxHandle, float volumeZeroToOne)
	{
		audioSystem.SetSfxVolume(sfxHandle, volumeZeroToOne);
	}

	public void PlayMusic(string trackName, float crossfadeTimeSeconds = 0)
	{
		audioSystem.PlayMusic(trackName, crossfadeTimeSeconds);
	}

	/// <summary>
	/// Always draws a random regular track first, then replaces it when an override is given; an
	/// override naming a boss track plays that boss track. The localized public name is stored in
	/// currentTrackName and dispatched on BattleMusicChanged.
	/// </summary>
	public void PlayBattleMusic(float crossfadeTimeSeconds = 0f, string trackNameOverride = null)
	{
		//Pick a random battle track
		SoundManager.BattleMusicTrack track = battleMusicTracks[RandomManager.Range(0, battleMusicTracks.Count, RngId.NonDeterministic)];

		if (string.IsNullOrEmpty(trackNameOverride) == false)
		{
			track = GetBattleMusicTrack(trackNameOverride);
		}

		//Play the battle track through the audio mixer
		this.audioSystem.PlayMusic(track.trackNameData, crossfadeTimeSeconds);

		//Track what the battle track will be publicly
		currentTrackName = track.publicTrackNameKey.Localize();
		BattleMusicChanged.Dispatch(track.publicTrackNameKey.Localize());
	}

	public void StopMusic(float stopTimeSeconds = 0.25f)
	{
		audioSystem.StopMusic(stopTimeSeconds);
		currentTrackName = null;
	}

	public void TransitionToSnapshot(string snapshotNameForCurrentMusic)
	{
		audioSystem.TransitionToSnapshot(snapshotNameForCurrentMusic);
	}

	/// <summary>
	/// Clears every gate and the played list at once, ending suppression whatever ids are still
	/// held.
	/// </summary>
	public void ResetDuplicateIgnore()
	{
		existingSoundGates.Clear();
		playedSoundCues.Clear();
	}

	/// <summary>
	/// Opens a gate and returns its id for ReleaseIgnoreDuplicateCuesHandle. Gates nest: with ids 0
	/// and 1 open, a cue played twice sounds once; releasing 0 keeps suppression on, and releasing
	/// 1 turns it off and forgets the played cues.
	/// </summary>
	public int IgnoreDuplicateSoundCues()
	{
		int currentId = _currentSoundGateId;
		existingSoundGates.Add(currentId);
		_currentSoundGateId++;

		return currentId;
	}

	public void ReleaseIgnoreDuplicateCuesHandle(int soundGateId)
	{
		if(soundGateId == INVALID_SOUND_GATE)
		{
			return;
		}
		
		// Releasing an id that is not open leaves the set unchanged, but the played list is still
		// cleared if no gates remain.
		existingSoundGates.Remove(soundGateId);
		if (!ignoreDuplicateCues)
		{
			playedSoundCues.Clear();
		}
	}

	#region Settings

	/// <summary>
	/// Global volume becomes 0 when globally muted, or when muted in background while the app lacks
	/// focus, and a zero global volume mutes both channels. Otherwise each channel is its own
	/// volume times global: global 0.5 and sfx 0.8 give an sfx volume of 0.4.
	/// </summary>
	private void HandleAudioPreferencesChanged(GameAudioSettings settings)
	{
		var globalVolume = settings.globalMuted || (settings.mutedInBackground && !Application.isFocused) ? 0 : settings.globalVolume;
		var sfxMuted = settings.sfxMuted || globalVolume == 0;
		var musicMuted = settings.musicMuted || globalVolume == 0;
		float sfxVolume = sfxMuted ? 0f : settings.sfxVolume * globalVolume;
		float musicVolume = musicMuted ? 0f : settings.musicVolume * globalVolume;

		audioSystem.SetSfxVolume(sfxVolume);
		audioSystem.SetMusicVolume(musicVolume);
	}

	/// <summary>
	/// Re-runs the volume calculation on focus changes so the background-mute rule takes effect.
	/// </summary>
	private void OnApplicationFocus(bool hasFocus)
	{
		if (preferencesManager != null)
		{
			HandleAudioPreferencesChanged(preferencesManager.AudioSettings);
		}
	}

	#endregion

	/// <summary>
	/// Only poison damage plays a sound; other types are ignored.
	/// </summary>
	private void OnDamageApplied(Damage.Type damageType)
	{
		switch (damageType)
		{
			case Damage.Type.Poison:
				{
					audioSystem.PlaySfx("Combat_Debuff");
					break;
				}
		}
	}

	private void OnGameUITriggered(CoreInputControlMapping mapping, IGameUIComponent component)
	{
		// The mapping id is cast to the Controls enum; only pointer-enter plays a highlight sound.
		InputManager.Controls controlType = (InputManager.Controls)(int)mapping.GetID();
		switch (controlType)
		{
			case InputManager.Controls.PointerEnter:
				PlayOnHighlighted(component.GetButtonHighlightedAudioType());
				break;
		}
	}

	private void OnInputMappingSignaled(CoreInputControlMapping mapping)
	{
		if (mapping.GetID() == (uint)InputManager.Controls.Mute && preferencesManager != null)
		{
			// The mute control toggles global mute and does nothing until the preferences manager
			// has been mapped.
			preferencesManager.GlobalAudioMuted = !preferencesManager.GlobalAudioMuted;
		}
	}

	/// <summary>
	/// Folds the button types into four highlight weights; Cancel shares the normal highlight and
	/// Start shares the heavy one.
	/// </summary>
	private void PlayOnHighlighted(ButtonAudioType audioType)
	{
		switch (audioType)
		{
			case ButtonAudioType.Normal:
			case ButtonAudioType.HUD:
			case ButtonAudioType.Merchant:
			case ButtonAudioType.Custom:
			case ButtonAudioType.Cancel:
				audioSystem.PlaySfx("UI_HighlightNormal");
				break;
			case ButtonAudioType.Light:
			case ButtonAudioType.CancelLight:
				audioSystem.PlaySfx("UI_HighlightLight");
				break;
			case ButtonAudioType.VeryLight:
			case ButtonAudioType.CancelVeryLight:
				audioSystem.PlaySfx("UI_HighlightVeryLight");
				break;
			case ButtonAudioType.Heavy:
			case ButtonAudioType.Start:
			case ButtonAudioType.VeryHeavy:
			case ButtonAudioType.CancelHeavy:
				audioSystem.PlaySfx("UI_HighlightHeavy");
				break;
		}
	}

	private void PlayButtonActivatedSfx(IGameUIComponent component)
	{
		if (component == null)
		{
			return;
		}
		PlayOnSelected(component.GetButtonSelectedAudioType(), component.GetButtonSelectedCustomTrigger());
	}

	/// <summary>
	/// Each type has its own click cue, and these direct calls skip the preview-mode and duplicate
	/// checks in PlaySfx; customTriggerName is used only for Custom.
	/// </summary>
	private void PlayOnSelected(ButtonAudioType audioType, string customTriggerName)
	{
		switch (audioType)
		{
			case ButtonAudioType.VeryLight:
				audioSystem.PlaySfx("UI_ClickVeryLight");
				break;
			case ButtonAudioType.Light:
				audioSystem.PlaySfx("UI_ClickLight");
				break;
			case ButtonAudioType.Normal:
				audioSystem.PlaySfx("UI_Click");
				break;
			case ButtonAudioType.Heavy:
				audioSystem.PlaySfx("UI_ClickHeavy");
				break;
			case ButtonAudioType.VeryHeavy:
				audioSystem.PlaySfx("UI_ClickVeryHeavy");
				break;
			case ButtonAudioType.Start:
				audioSystem.PlaySfx("UI_StartGame");
				break;
			case ButtonAudioType.CancelVeryLight:
				audioSystem.PlaySfx("UI_CancelVeryLight");
				break;
			case ButtonAudioType.CancelLight:
				audioSystem.PlaySfx("UI_CancelLight");
				break;
			case ButtonAudioType.Cancel:
				audioSystem.PlaySfx("UI_Cancel");
				break;
			case ButtonAudioType.CancelHeavy:
				audioSystem.PlaySfx("UI_CancelHeavy");
				break;
			case ButtonAudioType.HUD:
				audioSystem.PlaySfx("UI_PlayButtonSelected_HUD");
				break;
			case ButtonAudioType.Merchant:
				audioSystem.PlaySfx("UI_Purchase");
				break;
			case ButtonAudioType.Custom:
				audioSystem.PlaySfx(customTriggerName);
				break;
		}
	}
}
