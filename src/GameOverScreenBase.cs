/*
 * Shared base for the game-over screen. It takes its managers from provider injection, sets the
 * art and buttons from the finished run's save data, routes back, restart and summary button
 * input, and offers ShowUnlocksCoroutine to subclasses. FinishRun and AddFinishCallback form a
 * one-shot handoff: callbacks added before FinishRun wait until it runs, and those added after it
 * run at once. SetScreenActive clears the ready flag again. OnDestroy also finishes the run and
 * sends a presence Leave unless the matchmaker restart already set presenceLeaveSent.
 */
using LansaLix;
using LansaLix.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public abstract class GameOverScreenBase : UIScreen
{
	[Space]
	[SerializeField]
	protected TMP_Text titleLabel;
	[SerializeField]
	protected GameObject hellforgedVictoryArt;
	[SerializeField]
	protected GameObject victoryArt;
	[SerializeField]
	protected GameObject lossArt;

	[Space]
	[SerializeField]
	private GameUISelectableButton runSummaryButton;
	[SerializeField]
	private GameUISelectableButton backButton;
	[SerializeField]
	private GameUISelectableButton restartButton;
	[SerializeField]
	private TMP_Text backButtonLabel;

	[SerializeField, LocalizedTextKey(false), Space]
	private string returnToMainMenuButtonKey;
	[SerializeField, LocalizedTextKey(false)]
	private string returnToChallengeButtonKey;

	protected SaveManager saveManager;
	protected PubSubManager pubsubManager;
	protected GameStateManager gameStateManager;
	private CardStatistics cardStatistics;

	protected bool readyToFinishRun = false;
	protected SaveManager.VictoryType victoryType;
	protected int finalScore;
	protected RunType currentRunType;
	protected string currentChallengeId;
	protected bool isBattleMode;
	protected StartingConditions currentStartingConditions;
	protected RunAggregateData currentRunData;
	private Action finishRunCallback;
	/// <summary>
	/// Set by the matchmaker restart so that OnDestroy skips its own Leave presence update.
	/// </summary>
	private bool presenceLeaveSent;

	// IGameUIScreen API -------------------------------------

	public override Hud.State GetHudState()
	{
		return Hud.State.Minimal;
	}

	public override IGameUIComponent GetDefaultGameUISelectable()
	{
		// Falls back to the restart button when the back button is hidden.
		return backButton.gameObject.activeSelf ? backButton : restartButton;
	}

	// UIScreen API ------------------------------------------

	protected override void OnDestroy()
	{
		base.OnDestroy();

		// Finishing here means queued callbacks still run if the screen is destroyed before the
		// run was finished.
		FinishRun();
		if(!presenceLeaveSent)
		{
			pubsubManager?.UpdatePresence(new PubSubPresence
			{
				Event = PubSubPresence.PresenceEvent.Leave
			});
		}
	}

	public override void SetScreenActive(bool active)
	{
		base.SetScreenActive(active);

		// Each activation change clears the flag, so callbacks added afterwards wait for the next
		// FinishRun.
		readyToFinishRun = false;
	}

	// BaseScreen API ----------------------------------------

	protected override bool CanInitialize()
	{
		// Initialize needs both the save and pub-sub managers.
		return base.CanInitialize() && saveManager != null && pubsubManager != null;
	}

	protected override void Initialize()
	{
		base.Initialize();

		// True when the save reports the FTUE scenario as not seen; it is read before
		// SetFtueScenarioSeenIfAdvanced can change it.
		bool hasShownFTUEScenario = !saveManager.GetHasSeenFtueScenario();
		// if the user has played multiple runs, don't show the FTUE scenarios
		saveManager.SetFtueScenarioSeenIfAdvanced();
		
		if (saveManager.GetMainClass() == null)
		{
			Log.Error(LogGroups.Gameplay, "GameOverScreen.Initialize(): Save data is empty.  Probably GameOverScreen was opened twice in a row.");
			return;
		}

		victoryType = saveManager.GetVictoryType();
		// One art object is shown for each of the three victory types.
		hellforgedVictoryArt.SetActive(victoryType == SaveManager.VictoryType.Hellforged);
		victoryArt.SetActive(victoryType == SaveManager.VictoryType.Standard);
		lossArt.SetActive(victoryType == SaveManager.VictoryType.None);
		currentRunType = saveManager.GetRunType();
		currentChallengeId = saveManager.GetChallengeOrShareId();
		currentStartingConditions = saveManager.GetStartingConditions();
		currentRunData = saveManager.GetRunAggregateData();
		isBattleMode = saveManager.IsBattleMode();

		// Restart is offered only for the three run types that RestartRun restarts directly.
		restartButton.gameObject.SetActive(currentRunType == RunType.Class || currentRunType == RunType.Custom || currentRunType == RunType.Matchmaker);
		backButtonLabel.SetLocKey(saveManager.IsChallengeOrShare() ? returnToChallengeButtonKey : returnToMainMenuButtonKey);

		soundManager.StopAllSfxByTag("TrainLoop");

		// With back and summary hidden, restart is the only button left and the default selection.
		if(hasShownFTUEScenario)
		{
			backButton.gameObject.SetActive(false);
			runSummaryButton.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// A null or empty list finishes at once; otherwise it waits the delay, opens the Unlock screen
	/// and yields until that screen is no longer active.
	/// </summary>
	protected IEnumerator ShowUnlocksCoroutine(List<UnlockScreen.UnlockDisplayData> unlocks, float delay)
	{
		if (!unlocks.IsNullOrEmpty())
		{
			yield return CoreUtil.WaitForSecondsOrBreak(delay);

			screenManager.ShowScreen(ScreenName.Unlock, screen =>
			{
				(screen as UnlockScreen).SetUnlockedItems(unlocks);
			});

			yield return new WaitWhile(() => screenManager.GetScreenActive(ScreenName.Unlock));
		}
	}

	// BaseScreen API ----------------------------------------

	public override void NewProviderAvailable(IProvider newProvider)
	{
		base.NewProviderAvailable(newProvider);

		DepInjector.MapProvider(newProvider, ref saveManager);
		DepInjector.MapProvider(newProvider, ref pubsubManager);
		DepInjector.MapProvider(newProvider, ref gameStateManager);
		DepInjector.MapProvider(newProvider, ref cardStatistics);
	}

	public override void ProviderRemoved(IProvider removedProvider)
	{
		base.ProviderRemoved(removedProvider);

		DepInjector.UnmapProvider(removedProvider, ref saveManager);
		DepInjector.UnmapProvider(removedProvider, ref pubsubManager);
		DepInjector.UnmapProvider(removedProvider, ref gameStateManager);
		DepInjector.UnmapProvider(removedProvider, ref cardStatistics);
	}

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		// Common inputs come first, then each button; false means nothing here handled the input,
		// leaving it to the subclass.
		if (screenManager.HandleCommonInputs(triggeredMappingID))
		{
			return true;
		}

		if (backButton.TryTrigger(triggeredUI, triggeredMappingID))
		{
			Continue();
			return true;
		}

		if (restartButton.TryTrigger(triggeredUI, triggeredMappingID))
		{
			soundManager.StopAllSfxByTag("battle_end");
			RestartRun();
			return true;
		}

		if (runSummaryButton.TryTrigger(triggeredUI, triggeredMappingID))
		{
			ShowRunSummary();
			return true;
		}

		return false;
	}

	// Internal ----------------------------------------------

	private void Continue()
	{
		StopSound();
		// A run from a challenge or share goes back to its challenge details; otherwise to the
		// main menu.
		if(currentChallengeId != null)
		{
			screenManager.ShowChallengeDetailsScreen(screen =>
			{
				(screen as ChallengeDetailsScreen).FetchChallenge(currentRunType, currentChallengeId, false, false);
			});
		}
		else
		{
			screenManager.ReturnToMainMenu();
		}
	}

	private void ShowRunSummary()
	{
		StopSound();
		// Temporary card modifiers are reset before the summary is built; the summary's continue
		// action reuses Continue.
		foreach (var card in currentRunData.GetCards())
		{
			card.ResetTemporaryCardModifiers(saveManager);
		}
		screenManager.ShowScreen(ScreenName.RunSummary, screen =>
		{
			(screen as RunSummaryScreen).Setup(currentRunData, Continue, null);
		});
	}

	private void RestartRun()
	{
		StopSound();
		cardStatistics.ResetAllStats();
		// Class and Custom start a new run of the same type; Matchmaker leaves the game and starts
		// a new royale run from the main menu's show callback; any other type returns to the main
		// menu.
		if (currentRunType == RunType.Class || currentRunType == RunType.Custom)
		{
			gameStateManager.StartNewRun(currentRunType);
		}
		else if (currentRunType == RunType.Matchmaker)
		{
			presenceLeaveSent = true;
			gameStateManager.LeaveGame();
			screenManager.ShowScreen(ScreenName.MainMenu, screen =>
			{
				gameStateManager.StartHellRoyaleRun(isQuickRestart: false);
			});
		}
		else
		{
			screenManager.ReturnToMainMenu();
		}
	}

    private void StopSound()
    {
        soundManager.StopMusic();
        soundManager.StopAllSfxByTag("FlameLoop");
    }

    public void AddFinishCallback(Action finishRunCallback)
	{
		// Callbacks are combined; if FinishRun already ran, the whole list is invoked and cleared
		// right away.
		this.finishRunCallback += finishRunCallback;
		if (readyToFinishRun)
		{
			this.finishRunCallback?.Invoke();
			this.finishRunCallback = null;
		}
	}

	protected void FinishRun()
	{
		readyToFinishRun = true;
		// Clearing after the call makes each callback fire once.
		finishRunCallback?.Invoke();
		finishRunCallback = null;
	}
}
