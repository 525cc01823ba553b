/*
 * Runs the ranked game-over screen. Initialize resets the header, footer and victory dialog, then
 * calls AnimateInContent either at once or after the loading screen's transition completes.
 * AnimateInContent marks content as shown and calls RefreshRankDisplay, which also runs on each
 * leaderboard rank signal once a provider is mapped. First place opens the victory dialog with a
 * stinger and delayed music, while other ranks show the rank title or the info panel. Each refresh
 * then starts the unlock sequence, and OnDestroy removes both listeners and stops the sounds and
 * coroutine the screen started.
 */
using System.Collections;
using DG.Tweening;
using ExtendedTMPro;
using LansaLix;
using LansaLix.Audio;
using LansaLix.Logging;
using LansaLix.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RankedGameOverScreen : GameOverScreenBase
{
	[Space, SerializeField] private float titleTweenDuration = 0.2f;
	[SerializeField] private float headerInOutTweenDuration = 0.2f;
	[SerializeField] private float victoryDialogTweenDuration = 0.5f;
	[SerializeField] private float unlockDelay = 1f;

	[Header("Ranked GameOver")]
	[SerializeField] private Transform titleRoot;
	[SerializeField] private GameObject infoRoot;
	[SerializeField] private TMP_Text infoLabel;
	[Space, SerializeField] private TransformResizer headerResizer;
	[SerializeField] private TransformResizer footerResizer;
	[SerializeField] private Transform victoryDialog;
	[SerializeField] private ExtendedTextMeshProUGUI victoryDialogTitleLabel;
	[SerializeField, LocalizedTextKey] private string rankFormatKey;

	[Space, SerializeField] private float secondsBeforeMusic;
	[SerializeField] private float musicFadeTime;

	private bool showingContent;
	private bool showingRankDisplay;
	private Tween titleTween;
	private Coroutine musicCoroutine;


	public override ScreenName GetScreenName()
	{
		return ScreenName.RankedGameOver;
	}

	public override Hud.State GetHudState()
	{
		return Hud.State.Spectator;
	}

	public override bool DoesBlockInteractions()
	{
		// Interactions are blocked only while the victory dialog is active in the hierarchy.
		return IsVictoryDialogOpen();
	}

	private bool IsVictoryDialogOpen()
	{
		return victoryDialog.gameObject.activeInHierarchy;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		titleTween?.Kill();

		soundManager.StopAllSfxByTag("FlameLoop");
		soundManager.StopMusic(0.25f);
		if (musicCoroutine != null) {
			StopCoroutine(musicCoroutine);
		}

		pubsubManager?.PresenceLeaderboard.BattleModeRankSignal.RemoveListener(RefreshRankDisplay);
		LoadingScreen.TransitionCompleteSignal?.RemoveListener(AnimateInContent);
	}

	public override void NewProviderAvailable(IProvider newProvider)
	{
		base.NewProviderAvailable(newProvider);

		// The rank listener is added only when MapProvider returns true for this provider;
		// OnDestroy removes the same listener.
		if (DepInjector.MapProvider(newProvider, ref pubsubManager)) {
			pubsubManager.PresenceLeaderboard.BattleModeRankSignal.AddListener(RefreshRankDisplay);
		}
	}

	protected override void Initialize()
	{
		Log.Verbose(LogGroups.Gameflow, "Entered Ranked Game Over");
		base.Initialize();

		headerResizer.ApplyAlternativeDimensions(true);
		footerResizer.ApplyAlternativeDimensions(true);
		victoryDialog.gameObject.SetActive(false);
		
		// With showingContent false, rank signals that arrive before the content animates in are
		// ignored by RefreshRankDisplay.
		showingContent = false;
		showingRankDisplay = false;

		if (LoadingScreen.IsDisplaying()) {
			LoadingScreen.TransitionCompleteSignal.AddListener(AnimateInContent);
		}
		else {
			AnimateInContent();
		}
	}

	private void AnimateInContent()
	{
		// Removing the listener here keeps later transition signals from running the animate-in a
		// second time.
		LoadingScreen.TransitionCompleteSignal.RemoveListener(AnimateInContent);

		showingContent = true;
		footerResizer.ApplyAlternativeDimensions(false, headerInOutTweenDuration, Ease.OutQuad);
		RefreshRankDisplay();
	}

	private void RefreshRankDisplay()
	{
		if (!showingContent) {
			return;
		}

		// Rank 1 is first place; a rank of 0 or below is treated as unranked in the else branch.
		bool playerIsFirstPlace = pubsubManager.PresenceLeaderboard.PlayerRank == 1;
		victoryDialog.gameObject.SetActive(playerIsFirstPlace);
		// The run data records the rank on every refresh, so a later rank signal overwrites the
		// earlier value.
		currentRunData.SetBattleModeRank(pubsubManager.PresenceLeaderboard.PlayerRank);

		if (playerIsFirstPlace) {
			headerResizer.ApplyAlternativeDimensions(true, headerInOutTweenDuration, Ease.InQuad);
			soundManager.StopMusic(0);
			soundManager.PlaySfx("BattleWinStinger", AudioSfxPriority.MustPlay, true);
			soundManager.PlayAllSfxByTag("FlameLoop");
			// The coroutine is stored so OnDestroy can stop it before the victory music starts.
			musicCoroutine = StartCoroutine(StartVictoryMusic());
			
			CoreSignals.HideAllTooltips.Dispatch();

			// The dialog grows from zero scale with an overshoot. Each tween update refreshes the
			// curved title text so it keeps up with the changing scale, and the update is skipped
			// if the label is gone.
			GameObjectUtil.SetScale(victoryDialog, 0f, 0f);
			victoryDialog.DOScale(1f, victoryDialogTweenDuration)
				.SetEase(Ease.OutBack)
				.OnUpdate(() => {
					if (GameObjectUtil.OrNull(victoryDialogTitleLabel) is { } dialog) {
						dialog.RefreshCurvedText();
					}
				});
		}

		else {
			headerResizer.ApplyAlternativeDimensions(false, headerInOutTweenDuration, Ease.OutQuad);
			
			// For example, a rank of 0 shows the info panel and hides the title, while a rank of 3
			// shows the title.
			bool playerRanked = pubsubManager.PresenceLeaderboard.PlayerRank > 0;
			infoRoot.SetActive(!playerRanked);
			titleRoot.gameObject.SetActive(playerRanked);
			
			if (playerRanked) {
				ShowRankTitle();
			}

			// showingRankDisplay lets the scale-in play once, while ShowRankTitle still updates
			// the text on every refresh.
			if (playerRanked && !showingRankDisplay) {
				AnimateRankDisplay();
				showingRankDisplay = true;
			}
		}

		// This runs after every refresh, including refreshes triggered by later rank signals.
		StartCoroutine(ShowUnlocksCoroutine());
	}

	private void AnimateRankDisplay()
	{
		// Any running title tween is killed first so two tweens never drive the title's scale at
		// once.
		titleTween?.Kill();
		GameObjectUtil.SetScale(titleRoot, 0f, float.NaN);
		titleTween = titleRoot.DOScaleX(1f, titleTweenDuration)
			.SetEase(Ease.OutBack);
	}

	private void ShowRankTitle()
	{
		TextMeshProHelper.SetTextSafe(titleLabel, rankFormatKey.LocalizeWithNumber(pubsubManager.PresenceLeaderboard.PlayerRank));
	}

	private IEnumerator StartVictoryMusic()
	{
		yield return new WaitForSeconds(secondsBeforeMusic);
		soundManager.PlayMusic("Spoils", musicFadeTime);
	}

	private IEnumerator ShowUnlocksCoroutine()
	{
		var unlockedFeatures = saveManager.GetAndClearPendingUnlocks();
		var unlockDisplayData = UnlockScreen.GetFeatureUnlockItems(saveManager.GetAllGameData(), unlockedFeatures);
		yield return ShowUnlocksCoroutine(unlockDisplayData, unlockDelay);
	}
}
