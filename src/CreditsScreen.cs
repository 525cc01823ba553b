/*
 * Plays the credits video and leaves when it ends or when the player clicks or gives a close,
 * submit, cancel or escape input. Initialize waits through CanInitialize until the dependency
 * injector supplies the preferences manager. It then picks the video backend from preferences and
 * sets the volume, which is recomputed whenever app focus changes. Leaving runs a one-shot
 * completion action if one is set, and otherwise returns to the main menu.
 */
using System;
using LansaLix;
using UnityEngine;

public sealed class CreditsScreen : UIScreen, IProvider
{
    private PreferencesManager preferencesManager;

    private IVideoPlayer _videoPlayer;

    private Action creditsCompletedAction;

    public override ScreenName GetScreenName()
    {
        return ScreenName.Credits;
    }

    public override Hud.State GetHudState()
    {
        return Hud.State.Hidden;
    }

    protected override void Start()
    {
        base.Start();
        DepInjector.AddProvider(this);
    }

    protected override void OnDestroy()
    {
        DepInjector.RemoveProvider(this);
        base.OnDestroy();
    }

    public override void NewProviderAvailable(IProvider newProvider)
    {
        base.NewProviderAvailable(newProvider);
        DepInjector.MapProvider(newProvider, ref preferencesManager);
    }

    protected override bool CanInitialize()
    {
        return base.CanInitialize() && preferencesManager != null;
    }

    protected override void Initialize()
    {
        base.Initialize();
        if (preferencesManager.VideoBackend == VideoBackend.AVPro)
        {
            _videoPlayer = base.gameObject.AddComponent<VideoPlayerAVPro>();
        }
        else
        {
            _videoPlayer = base.gameObject.AddComponent<VideoPlayerUnity>();
        }
        _videoPlayer.LoopPointReached += VideoEnded;
        _videoPlayer.Play(Application.streamingAssetsPath + "/mt_credits.mp4");
        _videoPlayer.SetVolume(GetDesiredVolume());
    }

    private void VideoEnded(IVideoPlayer player)
    {
        GoToNextScreen();
    }

    private float GetDesiredVolume()
    {
        if (preferencesManager == null)
        {
            return 1f;
        }
        float globalVolume = ((preferencesManager.GlobalAudioMuted || (preferencesManager.MutedInBackground && !Application.isFocused)) ? 0f : preferencesManager.GlobalAudioVolume);
        float musicVolume = (preferencesManager.MusicAudioMuted ? 0f : preferencesManager.MusicAudioVolume);
        // Music volume scaled by global volume and halved: global 0.8 and music 0.5 give 0.2.
        // Muting either channel, or losing focus while muted-in-background is on, gives 0.
        return globalVolume * musicVolume * 0.5f;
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
                GoToNextScreen();
                break;
        }
        // Returns true for every input, so nothing reaches other handlers while the credits play.
        return true;
    }

    public void SetCreditsCompletedAction(Action action)
    {
        creditsCompletedAction = action;
    }

    private void GoToNextScreen()
    {
        // Unhooked first so the end-of-video event cannot run this a second time.
        _videoPlayer.LoopPointReached -= VideoEnded;
        _videoPlayer.Stop();
        if (creditsCompletedAction != null)
        {
            creditsCompletedAction();
            // Cleared after running so the action fires only once.
            creditsCompletedAction = null;
        }
        else
        {
            screenManager.ReturnToMainMenu();
        }
    }

    /// <summary>
    /// The volume depends on focus, so it is recalculated whenever focus changes.
    /// </summary>
    private void OnApplicationFocus(bool hasFocus)
    {
        _videoPlayer.SetVolume(GetDesiredVolume());
    }
}
