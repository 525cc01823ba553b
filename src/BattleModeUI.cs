/*
 * Shows battle-mode status: a header, an optional mm:ss timer and a waiting spinner, all driven by
 * BattleModeManager signals after Initialize is called. The header text is chosen from the round
 * index, the run length and the player's current distance.
 */
using LansaLix;
using LansaLix.Logging;

using System;
using TMPro;
using UnityEngine;

public class BattleModeUI : MonoBehaviour
{
	#region SUB TYPES
	/// <summary>
	/// NONE leaves the current state untouched, and Hidden deactivates the whole object instead of
	/// changing state.
	/// </summary>
	public enum BattleModeState
	{
		NONE,
		Waiting,
		Autoplay,
		Timer,
		Hidden
	}
	#endregion

	[SerializeField] private TMP_Text headerLabel;
	[SerializeField] private TMP_Text timerLabel;
	[SerializeField] private GameObject timerRoot;
	[SerializeField] private Spinner waitingSpinner;

	private BattleModeManager battleModeManager;
	private SaveManager saveManager;


	public void OnDestroy()
	{
		this.battleModeManager?.BattleModeLevelTimerStartedSignal.RemoveListener(this.HandleBattleModeLevelTimerStarted);
		this.battleModeManager?.BattleModeResetSignal.RemoveListener(this.HandleBattleModeReset);
		this.battleModeManager?.BattleModeUISignal.RemoveListener(this.HandleBattleModeUISignal);
	}

	public void Initialize(BattleModeManager battleModeManager, SaveManager saveManager)
	{
		this.battleModeManager = battleModeManager;
		this.saveManager = saveManager;

		// A level index of -1 means no level timer has started, so the UI begins in Waiting.
		if (battleModeManager.BattleModeLevelIndex == -1)
		{
			this.SetState(BattleModeUI.BattleModeState.Waiting);
		}
		else
		{
			this.HandleBattleModeLevelTimerStarted(battleModeManager.BattleModeLevelIndex);
		}

		battleModeManager.BattleModeLevelTimerStartedSignal.AddListener(this.HandleBattleModeLevelTimerStarted);
		battleModeManager.BattleModeResetSignal.AddListener(this.HandleBattleModeReset);
		battleModeManager.BattleModeUISignal.AddListener(this.HandleBattleModeUISignal);
	}

	private void HandleBattleModeUISignal(BattleModeUI.BattleModeState state, TimeSpan time)
	{
		if (BattleModeUI.BattleModeState.Hidden == state)
		{
			this.gameObject.SetActive(false);
		}
		else if (BattleModeUI.BattleModeState.NONE != state)
		{
			this.SetState(state);
		}

		// The timer is updated for every signal, including Hidden and NONE.
		this.SetTimer(time);
	}

	/// <summary>
	/// Waiting and Autoplay replace any text that is passed in. For the other states a null or
	/// empty text leaves the previous header in place.
	/// </summary>
	public void SetState(BattleModeUI.BattleModeState state, string text = null)
	{
		bool bShowTimer = state == BattleModeUI.BattleModeState.Timer;
		this.RefreshTimer(bShowTimer);
		this.waitingSpinner.Toggle(state == BattleModeUI.BattleModeState.Waiting);
        
		switch (state)
		{
			case BattleModeState.Waiting:
				text = "Hud_BattleMode_WaitingForOthers".Localize();
				break;
			case BattleModeState.Autoplay:
				text = "Hud_BattleMode_Autoplay".Localize();
				break;
		}
        
		if (!text.IsNullOrEmpty())
		{
			this.headerLabel.SetTextSafe(text);
		}
	}

	public void SetTimer(TimeSpan timer)
	{
		// mm is the TimeSpan minutes component, 0 to 59, so hours are dropped; for example,
		// 1:05:00 shows as 05:00.
		this.timerLabel.SetTextSafe(timer.ToString(@"mm\:ss"));
	}

	private void HandleBattleModeLevelTimerStarted(int battleIndex)
	{
		this.RefreshTimer(true);

		// Index 0 shows the starting-soon header only when the saved sequence is not already
		// InBattle.
		if (battleIndex == 0 && this.saveManager.GetGameSequence() != SaveData.GameSequence.InBattle)
		{
			this.SetState(BattleModeUI.BattleModeState.Timer, "Hud_BattleMode_StartingSoon".Localize());
		}
		else
		{
			// For example, with a run length of 10 the final index is 9 with Hellforged and 8
			// without. Without Hellforged, battle index 9 shows the final-round header.
			int finalBattleIndex = this.saveManager.IsDlcEnabledForCurrentRun(DLC.Hellforged) ? this.saveManager.GetRunLength() - 1 : this.saveManager.GetRunLength() - 2;
			if (battleIndex > finalBattleIndex)
			{
				this.SetState(BattleModeUI.BattleModeState.Timer, string.Format("Hud_BattleMode_FinalRound".Localize(), battleIndex));
			}
			else
			{
				// When the player's distance equals the round index, the header shows the next
				// round number, battleIndex + 1.
				if (this.saveManager.GetCurrentDistance() == battleIndex)
				{
					this.SetState(BattleModeUI.BattleModeState.Timer, string.Format("Hud_BattleMode_WaitingForRound".Localize(), battleIndex + 1));
				}
				else
				{
					this.SetState(BattleModeUI.BattleModeState.Timer, string.Format("Hud_BattleMode_Round".Localize(), battleIndex));
				}
			}
		}
	}

	private void HandleBattleModeReset()
	{
		this.SetState(BattleModeUI.BattleModeState.Waiting, null);
	}

	private void RefreshTimer(bool showTimer)
	{
		this.timerRoot.SetActive(showTimer);
	}
}
