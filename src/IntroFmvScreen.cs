/*
 * Plays the intro video with subtitles, then moves on to either a first-time run or the main menu.
 * Initialization waits until the preferences, save and game-state managers are mapped and a
 * language manager is fully installed. It then redirects to the safe-zone intro, or to the main
 * menu when a deep link is pending. Otherwise it adds a video player component of the preferred
 * backend and starts playback. Both the end of the video and the skip inputs lead to
 * GoToNextScreen, which unhooks and stops the player before choosing the next screen. Volume
 * follows the audio preferences and is reapplied when focus changes.
 */
using LansaLix;
using LansaLix.Loading;
using UnityEngine;
using UnityEngine.Video;

public sealed class IntroFmvScreen : UIScreen
{
    [SerializeField]
    private SubtitlesPlayer subtitlesPlayer = null;

    private IVideoPlayer _videoPlayer = null;

    private PreferencesManager preferencesManager = null;
    private SaveManager saveManager = null;
    private GameStateManager gameStateManager = null;
    /// <summary>
    /// Set only in NewProviderFullyInstalled, so initialization waits for a fully installed
    /// language manager rather than a merely mapped one.
    /// </summary>
    private bool languageManagerInstalled = false;

    public override ScreenName GetScreenName()
    {
        return ScreenName.IntroFmv;
    }

    public override Hud.State GetHudState()
    {
        return Hud.State.Hidden;
    }

    public override void NewProviderAvailable(IProvider newProvider)
    {
        base.NewProviderAvailable(newProvider);
        DepInjector.MapProvider(newProvider, ref preferencesManager);
        DepInjector.MapProvider(newProvider, ref saveManager);
        DepInjector.MapProvider(newProvider, ref gameStateManager);
    }

    public override void NewProviderFullyInstalled(IProvider newProvider)
    {
        base.NewProviderFullyInstalled(newProvider);
        LanguageManager langManager = null;
        // The flag is raised only when the mapping call reports that this provider supplied a
        // language manager.
        if(DepInjector.MapProvider(newProvider, ref langManager))
        {
            languageManagerInstalled = true;
        }
    }

    protected override bool CanInitialize()
    {
        return base.CanInitialize() && preferencesManager != null
            && languageManagerInstalled
            && saveManager != null
            && gameStateManager != null;
    }

    protected override void Initialize()
    {
        base.Initialize();

        // Checks run in priority order: safe-zone intro first, then a pending deep link, and only
        // otherwise the video.
        if(SafeZoneIntroScreen.ShouldShowScreen(preferencesManager))
        {
            screenManager.ShowScreen(ScreenName.SafeZoneIntro);
        }
        else if(AppManager.DeepLinkData.LinkType != DeepLinkData.DeepLinkType.Invalid)
        {   // Main menu should handle this link
            screenManager.ShowScreen(ScreenName.MainMenu);
        }
        else
        {
            if(preferencesManager.VideoBackend == PreferencesManager.VideoPlaybackBackend.AVProVideo)
            {
                _videoPlayer = gameObject.AddComponent<VideoPlayerAVPro>();
            }
            else
            {
                _videoPlayer = gameObject.AddComponent<VideoPlayerUnity>();
            }

            // EndReached is detached again in GoToNextScreen, so the transition runs through this
            // handler at most once per subscription.
            _videoPlayer.LoopPointReached += EndReached;
            _videoPlayer.Play(Application.streamingAssetsPath + "/" + "intro_fmv.mp4");
            _videoPlayer.SetVolume(GetDesiredVolume());

            // Activates the subtitles object before StartSubtitles uses it.
            OnLanguageChanged();

            subtitlesPlayer.StartSubtitles(_videoPlayer);
        }
    }

    float GetDesiredVolume()
    {
        if(this.preferencesManager == null)
        {
            return 1.0f;
        }
        // Worked example: global volume 0.8, music 0.5, nothing muted and focused gives 0.8 × 0.5
        // = 0.4; muting globally, or losing focus with mute-in-background on, gives 0.
        float volumeScale = this.preferencesManager.GlobalAudioMuted ?
            0.0f : (this.preferencesManager.MutedInBackground && !Application.isFocused ? 0.0f : this.preferencesManager.GlobalAudioVolume);
        float music = this.preferencesManager.MusicAudioMuted ? 0.0f : this.preferencesManager.MusicAudioVolume;
        return volumeScale * music;
    }

    public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        switch (triggeredMappingID)
        {
            case InputManager.Controls.Clicked:
            case InputManager.Controls.Close:
            case InputManager.Controls.Submit:
            case InputManager.Controls.Cancel:
            case InputManager.Controls.Escape:
                // Any of these inputs skips the video, the same as reaching its end.
                GoToNextScreen();
                break;
            default: break;
        }

        return true;
    }

    void EndReached(IVideoPlayer player)
    {
        GoToNextScreen();
    }

    void GoToNextScreen()
    {
        _videoPlayer.LoopPointReached -= EndReached;
        _videoPlayer.Stop();

        // Starts a class run directly only when all four hold: a player ID exists, the first-time
        // scenario is unseen, no class run is saved, and the platform does not require showing the
        // user first; otherwise it opens the main menu.
        if(AppManager.PlatformServices.HasPlayerID()
            && !saveManager.GetHasSeenFtueScenario()
            && !saveManager.HasRun(RunType.Class)
            && !AppManager.PlatformServices.SupportsFeature(PlatformFeature.ShowUserBeforeFTUE))
        {
            gameStateManager.StartNewRun(RunType.Class, string.Empty);
        }
        else
        {
            screenManager.ShowScreen(ScreenName.MainMenu);
        }
    }

    public override void OnLanguageChanged()
    {
        base.OnLanguageChanged();
        subtitlesPlayer.OrNull()?.gameObject.SetActive(true);
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        // The player exists only after the video branch of Initialize, so focus changes before
        // then do nothing.
        _videoPlayer?.SetVolume(GetDesiredVolume());
    }
}
