/*
 * Asks the player to set the safe zone before the IntroFmv screen, using the adjust screen's
 * Helper for input handling and the value. ShouldShowScreen decides whether the screen is needed.
 * Initialization waits for both preferences and a language manager to be provided. Pressing Done
 * saves the value to preferences and shows the next screen.
 */
using LansaLix;
using UnityEngine;

public sealed class SafeZoneIntroScreen : UIScreen
{
    public static bool ShouldShowScreen(PreferencesManager preferencesManager)
    {
        // Shown only while no safe zone has been stored and the platform supports adjusting it.
        return !preferencesManager.HasSafeZoneBeenSet && LansaLix.AppManager.PlatformServices.SupportsFeature(PlatformFeature.SafeZoneAdjustment);
    }

    public override ScreenName GetScreenName()
    {
        return ScreenName.SafeZoneIntro;
    }

    public override Hud.State GetHudState()
    {
        return Hud.State.Hidden;
    }

    public override IGameUIComponent GetDefaultGameUISelectable()
    {
        return _doneButton;
    }

    public override void NewProviderAvailable(IProvider newProvider)
    {
        base.NewProviderAvailable(newProvider);
        DepInjector.MapProvider(newProvider, ref _preferencesManager);
    }

    public override void NewProviderFullyInstalled(IProvider newProvider)
    {
        base.NewProviderFullyInstalled(newProvider);

        // Only whether a language manager was provided matters; the mapped instance is discarded.
        LanguageManager ignore = null;
        if (DepInjector.MapProvider(newProvider, ref ignore))
        {
            languageManagerInstalled = true;
        }
    }


    protected override bool CanInitialize()
    {
        // Initialization needs the language manager to be fully installed, not just preferences.
        return base.CanInitialize() && _preferencesManager != null && languageManagerInstalled;
    }

    protected override void Initialize()
    {
        base.Initialize();
        _safeZoneAdjustHelper.Initialize(_preferencesManager.SafeZoneAdjustPct);
    }

    public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        if (_safeZoneAdjustHelper.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
        {
            return true;
        }

        if (triggeredMappingID == InputManager.Controls.Clicked || triggeredMappingID == InputManager.Controls.Submit)
        {
            if (triggeredUI != null && triggeredUI.IsGameUIComponent(_doneButton))
            {
                GoToNextScreen();
            }
            // Click or Submit is consumed even when it misses the Done button.
            return true;
        }

        // Unlike the adjust screen, other input returns false and is left to other handlers.
        return false;
    }

    private void Update()
    {
        if (!initialized)
        {
            return;
        }

        _safeZoneAdjustHelper.Update();
    }

    private void GoToNextScreen()
    {
        // The value reaches preferences only through Done; there is no save on close here.
        _preferencesManager.SafeZoneAdjustPct = _safeZoneAdjustHelper.GetSafeZoneAdjustPct();

        screenManager.ShowScreen(ScreenName.IntroFmv);
    }

    private SafeZoneAdjustScreen.Helper _safeZoneAdjustHelper = new SafeZoneAdjustScreen.Helper();
    private PreferencesManager _preferencesManager;
    private bool languageManagerInstalled;

    [SerializeField] private GameUISelectableButton _doneButton = default;
}
