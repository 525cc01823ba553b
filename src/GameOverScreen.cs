/*
 * Builds and plays the end-of-run results sequence. Initialize reads the finished run from
 * saveManager, fills the battle score rows, gold, crystal, class XP, win streak and stat-highlight
 * widgets, calls FinishRun, then starts AnimateIn either at once or when the loading screen's
 * transition signal fires. AnimateInCoroutine plays the phases in order: score modifiers add up
 * into the displayed total, run unlocks, class XP meters with level-up unlocks, win streak and
 * stat highlights, checklist changes in the Compendium, and finally the button fade. Each phase
 * coroutine nulls its own field when it ends, which releases the outer WaitWhile, and FastForward
 * uses the same fields to pick the phase to reveal instantly. currentTween holds whichever tween
 * is running so reveal and reset can complete it.
 */
using DG.Tweening;
using LansaLix;
using LansaLix.Loading;
using LansaLix.Logging;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class GameOverScreen : GameOverScreenBase
{
	[Space]
	[SerializeField]
	private RunInfo runInfoUI;
	[SerializeField]
	private TMP_Text finalScoreStatLabel;
	/// <summary>
	/// Starts as an empty list so the ForEach calls in ResetContent and RevealScore work before
	/// Initialize has populated it.
	/// </summary>
	private List<BattleScoreUI> battleScoreUIs = new List<BattleScoreUI>();
	[SerializeField]
	private LayoutGroup battleScoresContainer;
	[SerializeField]
	private GoldScoreModifierDisplay goldUI;
	[SerializeField]
	private CrystalScoreModifierDisplay crystalsUI;
	[SerializeField]
	private GameObject crystalsContainer;
	[SerializeField]
	private WinStreakIncreaseUI winStreakUI;
	[SerializeField]
	private List<StatHighlightUI> statHighlightUIs;
	[SerializeField]
	private CanvasGroup buttonCanvasGroup;

	[Space]
	[SerializeField]
	private CanvasGroup classCanvasGroup;
	[SerializeField]
	private ClassInfoUI mainClassInfo;
	[SerializeField]
	private ClassLevelMeterUI mainClassLevelMeter;
	[SerializeField]
	private ClassInfoUI subClassInfo;
	[SerializeField]
	private ClassLevelMeterUI subClassLevelMeter;
	[SerializeField]
	private GameObject classReplacementSpacer;

	[SerializeField, LocalizedTextKey(false), Space]
	private string gameOverTitleKey;
	[SerializeField, LocalizedTextKey(false)]
	private string victoryTitleKey;

	private Coroutine animateInCoroutine;
	private Coroutine animateScoreCoroutine;
	private Coroutine animateXPCoroutine;
	private Coroutine innerAnimateXPCoroutine;
	private Tween currentTween;
	
	/// <summary>
	/// Timing values are read from balance data on each access; with no saveManager they fall back
	/// to 0, so the waits and tweens that use them finish at once.
	/// </summary>
	private float scoreTweenDuration => saveManager?.GetBalanceData().GetAnimationTimingData().gameOverScoreTweenDuration ?? 0;
	private float timeBetweenTweens => saveManager?.GetBalanceData().GetAnimationTimingData().gameOverTimeBetweenTweens ?? 0;
	private float xpTweenDuration => saveManager?.GetBalanceData().GetAnimationTimingData().gameOverXpTweenDuration ?? 0;

	/// <summary>
	/// Running total that each score modifier is applied to in turn; it jumps to the next target as
	/// soon as a tween starts, while the label catches up through the tween.
	/// </summary>
	private float currentlyDisplayedScore;
	private ClassXpData mainClassXpData;
	private ClassXpData subClassXpData;

	private List<ScoreModifierData> scoreModifiers;

	// Mono --------------------------------------------------
	
	private void Awake()
	{
		// Keeps the class panel and buttons invisible until the animation fades them in.
		HideContent();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		KillTweens();
		// The listener is still registered if the screen goes away while the loading screen is
		// showing; removing it stops AnimateIn from being called on this object afterwards.
		LoadingScreen.TransitionCompleteSignal?.RemoveListener(AnimateIn);
	}

	private void KillTweens()
	{
		currentTween?.Kill();
		// DOKill only reaches tweens targeting this transform; the DOVirtual score tween and the
		// CanvasGroup fade are not, so currentTween is killed separately.
		transform.DOKill();
	}

	// UIScreen API ------------------------------------------

	public override void Close()
	{
		base.Close();

		// Stops every phase and returns the widgets to their hidden state, so the next opening
		// starts clean.
		ResetContent();
	}

	public override ScreenName GetScreenName()
	{
		return ScreenName.GameOver;
	}

	protected override void Initialize()
	{
		Log.Verbose(LogGroups.Gameflow, "Entered Game Over");

		base.Initialize();

		var balance = saveManager.GetBalanceData();

		// Both Standard and Hellforged victories use the victory title; only VictoryType.None uses
		// the game-over title.
		titleLabel.SetTextSafe((victoryType != SaveManager.VictoryType.None) ? victoryTitleKey.Localize() : gameOverTitleKey.Localize());
		
		runInfoUI.Initialize(saveManager);
		finalScore = saveManager.GetScore();
		// The label starts at zero; the score modifiers add up to finalScore during the animation.
		currentlyDisplayedScore = 0;
		ShowScore(0);
		var gold = saveManager.GetGold();
		goldUI.SetGold(saveManager.GetGold(), saveManager.GetCurrentDistance(), balance.GetScoringData());

		// Show crystal if allowed in this game or if it is hellforged in general
		if (saveManager.ShowPactCrystals())
		{
			// Crystals also need Hellforged save data, so the container stays hidden when that
			// data is missing even if ShowPactCrystals returns true.
			HellforgedSaveData data = saveManager.GetDlcSaveData<HellforgedSaveData>(LansaLix.DLC.Hellforged);
            if (data != null)
            {
                crystalsContainer.SetActive(true);
                int crystalCount = data.GetCrystals();
                crystalsUI.SetCrystals(crystalCount, saveManager.GetCurrentDistance(), balance.GetScoringData());
            }
            else
            {
                crystalsContainer.SetActive(false);
            }
        }
		else
		{
			crystalsContainer.SetActive(false);
		}
		
		// Get battle score data
		var scoreEvents = saveManager.GetBattleRecords().Where(r => r.HasScoreEvent()).ToList();
		// Pads the list with nulls up to the run length without the Hellforged boss, one row per
		// battle slot; for example 3 scored records and a length of 8 give 5 null rows. If there
		// are already more records than that, nothing is added.
		int maxBattles = saveManager.GetRunLengthWithoutHellforgedBoss();
		for (int i = scoreEvents.Count; i < maxBattles; i++)
		{
			scoreEvents.Add(null);
		}
		battleScoreUIs = GameObjectUtil.PopulateViewList<CompletedBattleRecord, BattleScoreUI>(battleScoresContainer, scoreEvents);

		// Exactly one of the class panel and its spacer is active, depending on whether the run
		// type allows XP gain.
		classCanvasGroup.gameObject.SetActive(RunTypeUtil.AllowXPGain(currentRunType));
		classReplacementSpacer.SetActive(!RunTypeUtil.AllowXPGain(currentRunType));

		var ascensionLevel = saveManager.GetAscensionLevel();
		var winStreakData = saveManager.GetMetagameSave().GetCurrentWinStreakForLevel(ascensionLevel);
		// The streak increase is shown only when advanced progression is allowed, the run was won,
		// no SP challenge is set and streak data exists for this ascension level.
		var showWinStreakIncreaseUI = RunTypeUtil.AllowAdvancedProgression(currentRunType)
			&& victoryType != SaveManager.VictoryType.None
			&& !saveManager.HasSpChallenge()
			&& winStreakData != null;
		
		// Reset statHighlightUIs
		winStreakUI.Clear();
		foreach(var ui in statHighlightUIs)
		{
			ui.Clear();
		}

		// The XP data objects are only built here; the XP phase, RevealXP and
		// ShowRemainingClassUnlocksCoroutine are all reached only under the same AllowXPGain
		// check, so they never read unbuilt data from this run.
		if (RunTypeUtil.AllowXPGain(currentRunType))
		{
			var mainClassData = saveManager.GetMainClass();
			mainClassInfo.SetClass(mainClassData);
			mainClassLevelMeter.Set(mainClassData, saveManager);
			// finalScore is the XP source for both classes; the bool selects the main-class factor
			// inside ClassXpData.
			mainClassXpData = new ClassXpData(mainClassData, saveManager.GetMainClassLevel(), saveManager.GetMainClassXP(), finalScore, true, balance);

			var subClassData = saveManager.GetSubClass();
			subClassInfo.SetClass(subClassData);
			subClassLevelMeter.Set(subClassData, saveManager);
			subClassXpData = new ClassXpData(subClassData, saveManager.GetSubClassLevel(), saveManager.GetSubClassXP(), finalScore, false, balance);
		}

		var statResults = new List<IStatComparisonResult>();
		if(RunTypeUtil.AllowAdvancedProgression(currentRunType))
		{
			statResults = saveManager.GetStatsForComparison();
		}

		// Runs after everything is filled so any previous animation is stopped and every widget is
		// back in its pre-animation state before AnimateIn.
		ResetContent();

		soundManager.StopMusic();

		if(victoryType != SaveManager.VictoryType.None)
		{
			soundManager.PlayAllSfxByTag("FlameLoop");
		}
		else
		{
			soundManager.PlayMusic("Wind");
		}

		// Marks the run as finished and fires any callbacks registered through AddFinishCallback.
		FinishRun();

		// Wait until AppManager has fully finished RefreshCurrentPlayerStats
		if(RunTypeUtil.AllowAdvancedProgression(currentRunType))
		{
			AppManager.PlayerStatsManager.RefreshCurrentPlayerStats(currentRunData);
			Log.Verbose(LogGroups.Stats, "Player's stats refreshed from current run");

			// Normally reserved for WinStreakChange, but WinStreak is now in statHighlightUIs, so need to prevent index meltdown
			var highlightsToSet = statHighlightUIs.Count;
			if (showWinStreakIncreaseUI)
			{
				// Keeps the last highlight slot unfilled when the streak is shown; with 4
				// highlight UIs the loop fills indices 0 to 2.
				highlightsToSet--;
			}

			for (int i = 0; i < highlightsToSet; i++)
			{
				// Each chosen highlight is removed from statResults so the next call picks a
				// different stat; a slot with no highlight stays in its cleared state.
				if(AppManager.PlayerStatsManager.TryGetStatHighlight(currentRunData, statResults, out IStatComparisonResult highlightResult))
				{
					statResults.Remove(highlightResult);
					statHighlightUIs[i].Set(highlightResult, currentRunData, saveManager.GetAllGameData());
				}
			}

			// WinStreak
			if (showWinStreakIncreaseUI)
			{
				winStreakUI.Refresh(winStreakData);
			}
		}

		// While the loading screen is still up, the animation waits for its transition to complete
		// so it isn't played behind it.
		if(LoadingScreen.IsDisplaying())
		{
			LoadingScreen.TransitionCompleteSignal.AddListener(AnimateIn);
		}
		else
		{
			AnimateIn();
		}
	}

	private void AnimateIn()
	{
		// Removing the listener makes the signal one-shot; it does nothing when AnimateIn was
		// called directly.
		LoadingScreen.TransitionCompleteSignal.RemoveListener(AnimateIn);

		animateInCoroutine = StartCoroutine(AnimateInCoroutine());
	}

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		if(base.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
		{
			return true;
		}

		// Click or Submit skips the running phase; returning true consumes every input the base
		// did not handle.
		if (mapping.IsID(InputManager.Controls.Clicked) || mapping.IsID(InputManager.Controls.Submit))
		{
			FastForward();
		}

		return true;
	}

	// Internal ----------------------------------------------

	private void HideContent()
	{
		classCanvasGroup.alpha = 0;
		buttonCanvasGroup.alpha = 0;
	}

	private void FastForward()
	{
		// Only the first running phase is revealed, so skipping both score and XP takes two
		// presses.
		if(animateScoreCoroutine != null)
		{
			RevealScore();
		}
		else if(animateXPCoroutine != null)
		{
			RevealXP();
		}
	}

	private void TryStopCoroutine(ref Coroutine coroutine)
	{
		if(coroutine != null)
		{
			StopCoroutine(coroutine);
			coroutine = null;
		}
	}


	private void TryCompleteTween(ref Tween tween)
	{
		// Complete jumps the tween to its end so its last update runs, leaving the label or meter
		// at the final value instead of where it stopped.
		tween?.Complete();
		tween = null;
	}

	private void ResetContent()
	{
		TryStopCoroutine(ref animateInCoroutine);
		TryStopCoroutine(ref animateScoreCoroutine);
		TryStopCoroutine(ref animateXPCoroutine);
		TryStopCoroutine(ref innerAnimateXPCoroutine);
		classCanvasGroup.alpha = 0;
		buttonCanvasGroup.alpha = 0;
		buttonCanvasGroup.interactable = false;
		// Completing before KillTweens applies the running tween's end value before anything is
		// killed.
		TryCompleteTween(ref currentTween);
		KillTweens();
		battleScoreUIs.ForEach(ui => ui.scoreModifierDisplay.Reset());
		goldUI.Reset();
		crystalsUI.Reset();
		winStreakUI.ResetAnimation();
		foreach(var ui in statHighlightUIs)
		{
			ui.ResetAnimation();
		}
	}

	private void RevealScore()
	{
		// Stopping the coroutine nulls its field, which releases AnimateInCoroutine's WaitWhile so
		// the sequence moves on to the unlocks.
		TryStopCoroutine(ref animateScoreCoroutine);
		TryCompleteTween(ref currentTween);
		battleScoreUIs.ForEach(ui => ui.scoreModifierDisplay.Show());
		goldUI.Show();
		crystalsUI.Show();
		ShowScore(finalScore);
	}

	private void RevealXP()
	{
		TryStopCoroutine(ref animateXPCoroutine);
		TryStopCoroutine(ref innerAnimateXPCoroutine);
		TryCompleteTween(ref currentTween);
		classCanvasGroup.alpha = 1;
		// Both meters jump to the final level and XP; level-up unlocks skipped this way are still
		// shown by ShowRemainingClassUnlocksCoroutine, because currentLevel stayed below
		// finalLevel.
		mainClassLevelMeter.ShowXP(mainClassXpData.finalLevel, mainClassXpData.finalXp, saveManager.GetBalanceData());
		subClassLevelMeter.ShowXP(subClassXpData.finalLevel, subClassXpData.finalXp, saveManager.GetBalanceData());
	}

	private IEnumerator ShowRemainingClassUnlocksCoroutine()
	{
		var items = new List<UnlockScreen.UnlockDisplayData>();
		// Steps currentLevel up to finalLevel, collecting unlocks for each level the animation did
		// not reach; after a full animation both loops add nothing and the empty list shows no
		// screen.
		while (mainClassXpData.currentLevel < mainClassXpData.finalLevel)
		{
			mainClassXpData.currentLevel = mainClassXpData.currentLevel + 1;
			items.AddRange(UnlockScreen.GetClanLevelUpUnlockItems(saveManager, mainClassXpData.classData, mainClassXpData.currentLevel));
		}
		while (subClassXpData.currentLevel < subClassXpData.finalLevel)
		{
			subClassXpData.currentLevel = subClassXpData.currentLevel + 1;
			items.AddRange(UnlockScreen.GetClanLevelUpUnlockItems(saveManager, subClassXpData.classData, subClassXpData.currentLevel));
		}
		yield return ShowUnlocksCoroutine(items, timeBetweenTweens);
	}

	private IEnumerator ShowRunUnlocksCoroutine()
	{
		// Get unlocks that occured during run
		var unlockedFeatures = saveManager.GetAndClearPendingUnlocks();

		// Add unlocked class data to checklist changes
		foreach (var feature in unlockedFeatures)
		{
			// Class unlocks are also queued as checklist changes, which the Compendium step near
			// the end of AnimateInCoroutine shows.
			if (feature.feature == MetagameSaveData.UnlockedFeature.Class)
			{
				saveManager.GetMetagameSave().AddChecklistChange(new ChecklistChangeData()
				{
					feature = ChecklistFeature.ClassUnlock,
					mainClassId = feature.dataId
				});
			}
		}

		var runUnlocks = UnlockScreen.GetFeatureUnlockItems(saveManager.GetAllGameData(), unlockedFeatures);
		yield return ShowUnlocksCoroutine(runUnlocks, timeBetweenTweens);
	}

	// Animations --------------------------------------------

	private IEnumerator AnimateInCoroutine()
	{
		animateScoreCoroutine = StartCoroutine(AnimateScoreCoroutine());
		// Waiting on the field rather than the coroutine lets RevealScore end this wait by
		// stopping and nulling it.
		yield return new WaitWhile(() => animateScoreCoroutine != null);

		yield return ShowRunUnlocksCoroutine();

		if (RunTypeUtil.AllowXPGain(currentRunType))
		{
			animateXPCoroutine = StartCoroutine(AnimateXPCoroutine());
			yield return new WaitWhile(() => animateXPCoroutine != null);

			yield return ShowRemainingClassUnlocksCoroutine();
		}

		// Only widgets left active after Initialize's Clear, Refresh and Set calls are animated,
		// each followed by a double pause.
		if(winStreakUI.gameObject.activeSelf)
		{
			soundManager.PlaySfx("UI_StatBoom");
			yield return winStreakUI.AnimateInCoroutine(scoreTweenDuration);
			yield return CoreUtil.WaitForSecondsOrBreak(timeBetweenTweens * 2);
		}

		foreach(var ui in statHighlightUIs)
		{
			if(ui.gameObject.activeSelf)
			{
				soundManager.PlaySfx("UI_StatBoom");
				yield return ui.AnimateInCoroutine(scoreTweenDuration);
				yield return CoreUtil.WaitForSecondsOrBreak(timeBetweenTweens * 2);
			}
		}

		// Checklist, show changes if any
		if(saveManager.GetMetagameSave().HasChecklistChangesToShow())
		{
			yield return CoreUtil.WaitForSecondsOrBreak(timeBetweenTweens * 2);

			var checklistChanges = saveManager.GetMetagameSave().GetAndClearChecklistChanges();
			screenManager.ShowScreen(ScreenName.Compendium, screen =>
			{
				(screen as CompendiumScreen).ShowChecklistChanges(checklistChanges);
			});
			bool checklistOpen = true;
			// The completion callback clears the flag, so the sequence stays paused until the
			// Compendium screen completes.
			screenManager.OnScreenCompleted(ScreenName.Compendium, (screen) =>
			{
				checklistOpen = false;
			});

			yield return new WaitWhile(() => checklistOpen);
		}

		// The buttons become interactable at the start of the fade, not after it.
		buttonCanvasGroup.interactable = true;
		currentTween = buttonCanvasGroup.DOFade(1, scoreTweenDuration);
		yield return currentTween.WaitForCompletion();
	}

	private IEnumerator AnimateScoreCoroutine()
	{
		yield return CoreUtil.WaitForSecondsOrBreak(timeBetweenTweens);

		// Battle rows play in order, then gold and crystals; the final ShowScore sets the label to
		// finalScore whatever the tweens ended on.
		for(int i = 0; i < battleScoreUIs.Count; i++)
		{
			yield return AnimateScoreModifierCoroutine(battleScoreUIs[i].scoreModifierDisplay, i);
		}

		yield return CoreUtil.WaitForSecondsOrBreak(timeBetweenTweens);
		yield return AnimateScoreModifierCoroutine(goldUI);
		yield return AnimateScoreModifierCoroutine(crystalsUI);
		ShowScore(finalScore);
		
		// Nulling the field marks the score phase as done for AnimateInCoroutine and FastForward.
		animateScoreCoroutine = null;
	}

	/// <summary>
	/// With scoreTweenDuration 0.5 and timeBetweenTweens 0.2, the local duration is 0.7 and the
	/// offset 0.25: the row appears, its tween runs from 0.25 to 0.95, and the method returns at
	/// 0.7, so the next row's tween starts at 0.95 and the tweens play back to back. Rows with no
	/// data are skipped.
	/// </summary>
	private IEnumerator AnimateScoreModifierCoroutine(ScoreModifierDisplay scoreUI, int index = 0)
	{
		if(scoreUI.data == null)
		{
			yield break;
		}

		var scoreTweenDuration = this.scoreTweenDuration + timeBetweenTweens;
		var offset = this.scoreTweenDuration / 2;
		var battleScore = scoreUI.GetComponent<BattleScoreUI>();
		if(battleScore != null)
		{
			// The sound suffix is 1-based, so row index 0 plays the cue with _1; gold and crystal
			// rows have no BattleScoreUI and play the generic sound.
			var sfxIndex = index + 1;
			var battleSfxName = $"{battleScore.scoreEventData.scoreSfxCueName}_{sfxIndex}";
			soundManager.PlaySfx(battleSfxName);
		}
		else
		{
			soundManager.PlaySfx("UI_StatBoom");
		}
		scoreUI.Appear();
		yield return CoreUtil.WaitForSecondsOrBreak(offset);
		// The new target is stored before the tween finishes so the next modifier builds on it.
		var newScore = scoreUI.data.ApplyTo(currentlyDisplayedScore);
		currentTween = AnimateScore(currentlyDisplayedScore, newScore, scoreTweenDuration);
		currentlyDisplayedScore = newScore;
		yield return CoreUtil.WaitForSecondsOrBreak(scoreTweenDuration -offset);
	}

	/// <summary>
	/// Animates the main class, pauses, then the sub class; innerAnimateXPCoroutine is kept so
	/// RevealXP can stop whichever one is running.
	/// </summary>
	private IEnumerator AnimateXPCoroutine()
	{
		classCanvasGroup.alpha = 1;
		yield return CoreUtil.WaitForSecondsOrBreak(timeBetweenTweens);

		innerAnimateXPCoroutine = StartCoroutine(AnimateClassXPCoroutine(mainClassLevelMeter, mainClassInfo, mainClassXpData));
		yield return innerAnimateXPCoroutine;

		yield return CoreUtil.WaitForSecondsOrBreak(timeBetweenTweens);

		innerAnimateXPCoroutine = StartCoroutine(AnimateClassXPCoroutine(subClassLevelMeter, subClassInfo, subClassXpData));
		yield return innerAnimateXPCoroutine;

		// Clearing both fields marks the XP phase as done.
		animateXPCoroutine = null;
		innerAnimateXPCoroutine = null;
	}

	/// <summary>
	/// The XP goes in per-level chunks: needing 100 with currentXp 60 and 150 to add, the first
	/// chunk is 40 over 0.4 of xpTweenDuration, levels up and resets XP to 0, leaving 110; if the
	/// next level needs 120, the second chunk is 110 with no level-up. Classes with nothing to add
	/// are skipped, highlight included.
	/// </summary>
	private IEnumerator AnimateClassXPCoroutine(ClassLevelMeterUI levelMeter, ClassInfoUI classInfoUI, ClassXpData data)
	{
		if(data.xpToAdd <= 0)
		{
			yield break;
		}

		var balanceData = saveManager.GetBalanceData();
		classInfoUI.SetHighlight(true, scoreTweenDuration);

		while(data.xpToAdd > 0)
		{
			var xpForNextLevel = balanceData.GetXPRequiredForNextClassLevel(data.currentLevel);
			var xpRequiredForNextLevel = xpForNextLevel - data.currentXp;
			var xpToAdd = Mathf.Min(data.xpToAdd, xpRequiredForNextLevel);
			var tweenDuration = ((float)xpToAdd / (float)xpForNextLevel) * xpTweenDuration;
			currentTween = levelMeter.AddXP(data.currentLevel, data.currentXp, xpToAdd, balanceData, tweenDuration);
			yield return currentTween.WaitForCompletion();

			// A chunk that fills the bar levels the class up, and that level's unlocks are shown
			// before the next chunk.
			if(xpToAdd >= xpRequiredForNextLevel)
			{
				// Ding!
				data.currentLevel++;
				data.currentXp = 0;

				// Check for unlocks
				yield return ShowUnlocksCoroutine(UnlockScreen.GetClanLevelUpUnlockItems(saveManager, data.classData, data.currentLevel), timeBetweenTweens);
			}

			data.xpToAdd -= xpToAdd;
		}

		classInfoUI.SetHighlight(false, scoreTweenDuration);
	}

	private Tween AnimateScore(float start, float end, float duration)
	{
		// Each tweened value is rounded to an int for the label, with an ease-in-out curve.
		return DOVirtual.Float(start, end, duration, d =>
		{
			ShowScore(Mathf.RoundToInt(d));
		}).SetEase(Ease.InOutQuad);
	}

	private void ShowScore(int score)
	{
		finalScoreStatLabel.SetTextSafe(score.FormatNumber());
	}

	// Types ------------------------------------

	private class ClassXpData
	{
		public ClassData classData;
		public int currentLevel;
		public int currentXp;
		public int xpToAdd;
		public int finalLevel;
		public int finalXp;

		/// <summary>
		/// For example, score 1000 and a factor of 0.5 give 500 XP, capped at the XP left to reach
		/// the max level. finalLevel and finalXp are fixed targets from ApplyClassXP, while
		/// currentLevel, currentXp and xpToAdd are used up as the animation runs.
		/// </summary>
		public ClassXpData(ClassData classData, int level, int xp, int score, bool isMainClan, BalanceData balanceData)
		{
			this.classData = classData;
			currentLevel = level;
			currentXp = xp;

			var adjustedScore = Mathf.RoundToInt((float)score * balanceData.GetClanXpFactor(isMainClan));
			var maxXpToAdd = balanceData.GetXPRequiredForMaxClassLevel(level, xp);
			xpToAdd = Mathf.Min(adjustedScore, maxXpToAdd);

			finalLevel = currentLevel;
			finalXp = currentXp + xpToAdd;
			balanceData.ApplyClassXP(ref finalLevel, ref finalXp);
		}
	}
}
