/*
 * Builds the pause menu from the current save and screen state, then turns button presses into
 * actions: return to the main menu, quit, abandon or quick-restart the run, open the compendium,
 * or open settings. Initialize must run before input arrives, because the handlers use the
 * managers it stores. Leaving or quitting goes through ConfirmQuit, which chooses a confirmation
 * message by battle mode, combat or story event. Abandoning a run uses a message that accounts for
 * a win streak.
 */
using System;
using LansaLix;
using LansaLix.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PauseDialog : ScreenDialog
{
	[Header("Run Info")]
	[SerializeField]
	private GameObject runInfoSection;

	[SerializeField]
	private RunInfo runInfo;

	[SerializeField]
	private GameUISelectableButton abandonRunButton;

	[SerializeField]
	private TMP_Text abandonRunButtonLabel;

	[SerializeField]
	private GameUISelectableButton quickRestartButton;

	[Header("Options")]
	[SerializeField]
	private GameUISelectableButton settingsButton;

	[SerializeField]
	private GameUISelectableButton compendiumButton;

	[SerializeField]
	private GameUISelectableButton mainMenuButton;

	[SerializeField]
	private GameUISelectableButton quitButton;

	[Header("Info")]
	[SerializeField]
	private GameObject musicLabelRoot;

	[SerializeField]
	private TMP_Text musicLabel;

	[Header("Localization")]
	[SerializeField]
	[LocalizedTextKey(false)]
	private string confirmQuitInCombatKey;

	[SerializeField]
	[LocalizedTextKey(false)]
	private string confirmQuitInBattleModeKey;

	[SerializeField]
	[LocalizedTextKey(false)]
	private string confirmQuitInEventKey;

	[SerializeField]
	[LocalizedTextKey(false)]
	private string confirmAbandonRunKey;

	[SerializeField]
	[LocalizedTextKey(false)]
	private string confirmAbandonRunWinstreakKey;

	private SaveManager saveManager;

	private ScreenManager screenManager;

	private GameStateManager gameStateManager;

	private CardStatistics cardStatistics;

	private Action settingsCallback;

	public void Initialize(SaveManager saveManager, ScreenManager screenManager, GameStateManager gameStateManager, CardStatistics cardStatistics, SoundManager soundManager, Action settingsCallback)
	{
		this.saveManager = saveManager;
		this.screenManager = screenManager;
		this.gameStateManager = gameStateManager;
		this.settingsCallback = settingsCallback;
		this.cardStatistics = cardStatistics;
		// Run info is shown only when a run exists, the gameplay screen is active and the player
		// is alive.
		runInfoSection.SetActive(saveManager.HasRun(RunType.None) && screenManager.IsGameplayScreenActive() && saveManager.IsAlive());
		if (runInfoSection.activeSelf)
		{
			runInfo.Initialize(saveManager);
			// A won run can be neither restarted nor abandoned from here.
			quickRestartButton.interactable = !saveManager.IsVictorious();
			abandonRunButton.interactable = !saveManager.IsVictorious();
			quickRestartButton.gameObject.SetActive(ShouldEnableQuickRestart());
		}
		// Hides buttons that would lead where the player already is: the compendium when it is
		// open, and the main menu when it is the top full screen.
		compendiumButton.gameObject.SetActive(!screenManager.GetScreenActive(ScreenName.Compendium));
		mainMenuButton.gameObject.SetActive(!(screenManager.GetTopFullScreen() == ScreenName.MainMenu));
		musicLabelRoot.SetActive(!string.IsNullOrEmpty(soundManager.currentTrackName));
		if (musicLabelRoot.activeSelf)
		{
			musicLabel.SetTextSafe(soundManager.currentTrackName);
		}
		// Platforms without the quit feature get no quit button.
		if (!AppManager.PlatformServices.SupportsFeature(PlatformFeature.QuitGame))
		{
			quitButton.gameObject.SetActive(false);
		}
	}

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		// The base dialog handles input first; the buttons below are checked only if it declines.
		if (base.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
		{
			return true;
		}
		if (mainMenuButton.TryTrigger(triggeredUI, triggeredMappingID))
		{
			ConfirmQuit(ReturnToMainMenu);
			return true;
		}
		if (quitButton.TryTrigger(triggeredUI, triggeredMappingID))
		{
			ConfirmQuit(QuitGame);
			return true;
		}
		if (abandonRunButton.TryTrigger(triggeredUI, triggeredMappingID))
		{
			// Outside battle mode, a run still in its initial sequence is left through the main
			// menu without ending the game.
			if (!saveManager.IsBattleMode() && saveManager.GetGameSequence() == SaveData.GameSequence.Initial)
			{
				ReturnToMainMenu();
			}
			else if (ShowAbandonRunConfirmation())
			{
				ConfirmAbandon(AbandonRun);
			}
			else
			{
				AbandonRun();
			}
			return true;
		}
		if (quickRestartButton.TryTrigger(triggeredUI, triggeredMappingID))
		{
			// Statistics are cleared before the restart, and the dialog closes only once the
			// restart calls back.
			cardStatistics.ResetAllStats();
			gameStateManager.QuickRestart(saveManager.GetRunType(), saveManager.GetChallengeOrShareId(), saveManager.GetStartingConditions(), delegate
			{
				Close();
			});
			return true;
		}
		if (compendiumButton.TryTrigger(triggeredUI, triggeredMappingID))
		{
			screenManager.ShowScreen(ScreenName.Compendium);
			Close();
			return true;
		}
		if (settingsButton.TryTrigger(triggeredUI, triggeredMappingID))
		{
			settingsCallback?.Invoke();
			return true;
		}
		return false;
	}

	public IGameUIComponent GetDefaultGameUISelectable()
	{
		return settingsButton;
	}

	/// <summary>
	/// Battle mode is checked first, then combat on the gameplay screen, then a story event; in any
	/// other state the callback runs at once without asking.
	/// </summary>
	private void ConfirmQuit(Action callback)
	{
		if (ShowBattleModeQuitConfirmation())
		{
			screenManager.ShowConfirmationDialog(confirmQuitInBattleModeKey.Localize(), callback);
		}
		else if (saveManager.GetGameSequence() == SaveData.GameSequence.InBattle && screenManager.IsGameplayScreenActive())
		{
			screenManager.ShowConfirmationDialog(confirmQuitInCombatKey.Localize(), callback);
		}
		else if (screenManager.GetScreenActive(ScreenName.StoryEvent))
		{
			screenManager.ShowConfirmationDialog(confirmQuitInEventKey.Localize(), callback);
		}
		else
		{
			callback();
		}
	}

	private void ConfirmAbandon(Action callback)
	{
		string text = gameStateManager.LocalizeConfirmationMessageWithWinstreak(confirmAbandonRunKey, confirmAbandonRunWinstreakKey);
		screenManager.ShowConfirmationDialog(text, callback);
	}

	/// <summary>
	/// The dialog closes before leaving the game, and card statistics are cleared afterwards.
	/// </summary>
	private void ReturnToMainMenu()
	{
		Close();
		gameStateManager.LeaveGame();
		screenManager.ReturnToMainMenu();
		cardStatistics.ResetAllStats();
	}

	private void QuitGame()
	{
		gameStateManager.LeaveGame();
		Application.Quit();
	}

	private void AbandonRun()
	{
		Close();
		gameStateManager.EndGame(GameStateManager.EndGameReason.None);
	}

	/// <summary>
	/// Asks only for a started, living, unwon battle-mode run, and not once the ranked game-over
	/// screen is shown.
	/// </summary>
	private bool ShowBattleModeQuitConfirmation()
	{
		if (saveManager.IsBattleMode() && saveManager.BattleModeRunHasStarted() && saveManager.IsAlive() && !saveManager.IsVictorious())
		{
			return !screenManager.GetScreenActive(ScreenName.RankedGameOver);
		}
		return false;
	}

	private bool ShowAbandonRunConfirmation()
	{
		// Ordinary runs always confirm; battle-mode runs confirm under the same rule as quitting.
		if (!saveManager.IsBattleMode())
		{
			return true;
		}
		return ShowBattleModeQuitConfirmation();
	}

	private bool ShouldEnableQuickRestart()
	{
		// Quick restart is offered only for single-player runs, and only after the FTUE scenario
		// has been seen.
		if (!saveManager.IsMultiplayerRun())
		{
			return saveManager.GetHasSeenFtueScenario();
		}
		return false;
	}
}
