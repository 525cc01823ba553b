/*
 * Runs the screen that holds the pause dialog and the settings dialog, and it is drawn above the
 * gameplay HUD. Dependencies arrive one at a time through NewProviderAvailable. Initialize runs
 * only once CanInitialize sees every one of them, and it wires the pause dialog so it can open the
 * settings dialog. The showingSettingsOnly flag decides what closing does. When settings were
 * opened from the pause dialog, closing returns to the pause dialog. When they were opened
 * directly through ShowSettingsOnly, closing closes the whole screen. Close and PreloadClose both
 * clear that flag and reset navigation.
 */
using LansaLix;
using DG.Tweening;
using UnityEngine;

public sealed class SettingsScreen : UIScreen
{
	[Space]
	[SerializeField]
	private PauseDialog pauseDialog;
	[SerializeField]
	private SettingsDialog settingsDialog;

	private PreferencesManager preferencesManager;
	private SaveManager saveManager;
	private PubSubManager pubsubManager;
	private GameStateManager gameStateManager;
	private CardStatistics cardStatistics;
	private LanguageManager languageManager;
	private GraphicsSettingsManager graphicsManager;

	private bool showingSettingsOnly;

	public override ScreenName GetScreenName()
	{
		return ScreenName.Settings;
	}

	public override Hud.State GetHudState()
	{
		return Hud.State.NONE;
	}

	//Settings/pause is cool with cracking into the gameplay UI
	public override ScreenManager.ScreenPriority GetScreenPriority()
	{
		return ScreenManager.ScreenPriority.AboveHud;
	}

	public override void NewProviderAvailable(IProvider newProvider)
	{
		base.NewProviderAvailable(newProvider);
		// Each call fills its field only if this provider supplies that type, so fields are filled
		// as providers arrive.
		DepInjector.MapProvider(newProvider, ref preferencesManager);
		DepInjector.MapProvider(newProvider, ref saveManager);
		DepInjector.MapProvider(newProvider, ref pubsubManager);
		DepInjector.MapProvider(newProvider, ref gameStateManager);
		DepInjector.MapProvider(newProvider, ref cardStatistics);
		DepInjector.MapProvider(newProvider, ref languageManager);
		DepInjector.MapProvider(newProvider, ref graphicsManager);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		settingsDialog.RemoveListeners();
	}

	protected override bool CanInitialize()
	{
		return base.CanInitialize() && saveManager != null && preferencesManager != null && graphicsManager != null && pubsubManager != null && gameStateManager != null && cardStatistics != null && languageManager != null && soundManager != null;
	}

	protected override void Initialize()
	{
		base.Initialize();

		// The callback lets the pause dialog open the settings dialog without holding a reference
		// to it.
		pauseDialog.Initialize(saveManager, screenManager, gameStateManager, cardStatistics, soundManager, () => {
			settingsDialog.Open();
		});

		settingsDialog.Initialize(saveManager, screenManager, preferencesManager, graphicsManager, languageManager);

		// The click sound is skipped when the screen opens over the main menu.
		if (screenManager.GetTopFullScreen() != ScreenName.MainMenu)
		{
			SoundManager.PlaySfxSignal.Dispatch("UI_Click");
		}
	}

	public override void SetScreenActive(bool active)
	{
		base.SetScreenActive(active);

		// Deactivating the screen also deactivates an open settings dialog.
		if (!active && settingsDialog.Active)
		{
			settingsDialog.SetActive(active);
		}
	}

	public void ShowSettingsOnly()
	{
		// Must be set before the dialog opens so that the first close input closes the screen.
		showingSettingsOnly = true;
		settingsDialog.Open();
	}

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		// The dialogs see input first, and the close-type controls are handled only if neither
		// dialog claims them.
		if (pauseDialog.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID)
			|| settingsDialog.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
		{
			return true;
		}

		switch (triggeredMappingID)
		{
			case InputManager.Controls.Close:
			case InputManager.Controls.Cancel:
			case InputManager.Controls.Escape:
			case InputManager.Controls.Settings:
			{
				CloseDialog();
				return true;
			}
		}
		// Every input counts as handled here, including controls that match nothing.
		return true;
	}

	public override void Close()
	{
		// Dialog state is read before base.Close runs.
		if (pauseDialog.Active)
		{
			SoundManager.PlaySfxSignal.Dispatch("UI_Cancel");
		}

		base.Close();

		// An open settings dialog is closed as well. Otherwise the cancel sound plays.
		if (settingsDialog.Active)
		{
			settingsDialog.Close();
		}
		else
		{
			SoundManager.PlaySfxSignal.Dispatch("UI_Cancel");
		}

		showingSettingsOnly = false;
		ResetNavigationLayers();
	}

	public override void PreloadClose()
	{
		base.Close();

		showingSettingsOnly = false;
		ResetNavigationLayers();
	}

	private void CloseDialog()
	{
		// Settings opened from the pause dialog close back to it. Settings opened on their own, or
		// the pause dialog itself, close the whole screen.
		if (settingsDialog.Active && !showingSettingsOnly)
		{
			settingsDialog.Close();
		}
		else
		{
			Close();
		}
	}
}
