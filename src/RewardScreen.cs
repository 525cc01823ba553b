/*
 * Shows rewards to the player in batches and then grants or skips each batch with animations
 * before moving on. Show or ShowDisplayableRewards stores the source, callback and flags and fills
 * pendingRewards. Initialization then reaches Initialize, but CanInitialize lets it through only
 * once NewProviderAvailable has supplied the save and player managers, and ShowNextReward then
 * takes over. ShowNextReward moves rewards from pendingRewards into currentRewards and either
 * grants a lone reward directly or builds the display sequence, whose buttons start
 * StartGrantSequence. The grant and skip paths pass HandleRewardCollected on as their completion
 * callback, and it schedules ShowNextReward again until the queue is empty and the screen closes.
 */
using LansaLix;
using System;
using System.Collections.Generic;
using System.Linq;
using LansaLix.Analytics;
using LansaLix.Audio;
using LansaLix.Loading;
using LansaLix.Logging;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class RewardScreen : UIScreen
{
	[SerializeField] private CanvasGroup headerRoot;
	[SerializeField] private TMP_Text headerLabel;
	[SerializeField] private TransformResizer contentRoot;
	[SerializeField] private FaderUI overlay;
	[SerializeField] private CardTooltipHelper cardTooltipHelper;

	[Header("Reward Details")]
	[SerializeField] private LayoutGroup rewardDetailsRoot;
	[SerializeField] private List<RewardDetailsUI> rewardDetailsUIs;

	[Header("Buttons")]
	[SerializeField] private GameUISelectableButton collectButton;
	[SerializeField] private TMP_Text collectButtonLabel;
	[SerializeField] private GameUISelectableButton skipButton;
	[SerializeField] private TMP_Text skipButtonLabel;

	[Header("Localization")]
	[SerializeField, LocalizedTextKey(true)] private string skipButtonKey;
	[SerializeField, LocalizedTextKey(true)] private string goldForSkipFormatKey;

	private SaveManager saveManager;
	private PlayerManager playerManager;
	private FloatingRewardManager floatingRewardManager;
	/// <summary>
	/// Passed to every grant call and to CanGrantWithoutRewardSequence; an Event source also
	/// disables skipping unless the first reward sets CanBeSkippedOverride.
	/// </summary>
	private GrantableRewardData.Source source;
	/// <summary>
	/// Forwarded to each reward's GrantReward.
	/// </summary>
	private Action<GrantResult> rewardGrantedCallback;
	/// <summary>
	/// When false, ShowNextReward puts exactly one reward in each batch.
	/// </summary>
	private bool showMultipleRewardsAtOnce;
	private bool collectOnEscape;
	/// <summary>
	/// Queue consumed from the front by ShowNextReward; it is cleared when the screen is
	/// deactivated.
	/// </summary>
	private List<IRewardDisplayable> pendingRewards;
	/// <summary>
	/// The batch on display: entry i is drawn in rewardDetailsUIs[i], so its count never exceeds
	/// that list's count.
	/// </summary>
	private List<IRewardDisplayable> currentRewards = new List<IRewardDisplayable>();
	private Sequence grantSequenceTween;
	private Tween rewardCollectedTween;
	/// <summary>
	/// Wait before the next batch; set per batch from the first reward, and replaced by
	/// SKIP_REWARD_DELAY when the player skips.
	/// </summary>
	private float nextRewardDelay;
	/// <summary>
	/// Set true only after a batch and its buttons are set up, and false as soon as a grant or skip
	/// starts, so a second Submit cannot start another grant on the same batch.
	/// </summary>
	private volatile bool inputAllowed;

    /// <summary>
    /// Relic asset keys that never produce a BlessingPick analytics event.
    /// </summary>
    private string[] skipSingleBlessingAnalyticsTrackingList = new string[]
    {
        "GenericDuplicator"
    };

	/// <summary>
	/// Also the stagger between slots animating out and the duration of the buttons' scale-out.
	/// </summary>
	private const float REWARD_DELAY = 0.2f;
	private const float REWARD_REQUIRES_INPUT_DELAY = 0.4f;
	private const float SKIP_REWARD_DELAY = 0.4f;

	public const string CONTENT_DIMENSIONS_BOTTOM_BUTTON = "bottomButton";

	public override ScreenName GetScreenName()
	{
		return ScreenName.Reward;
	}

	public override IGameUIComponent GetDefaultGameUISelectable()
	{
		return collectButton;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		CleanUpTweens();
	}

	/// <summary>
	/// Kills every tween this screen starts, so no delayed ShowNextReward or fade runs after
	/// destruction or deactivation.
	/// </summary>
	private void CleanUpTweens()
	{
		grantSequenceTween?.Kill();
		rewardCollectedTween?.Kill();
		overlay.DOKill();
		transform.DOKill();
	}

	/// <summary>
	/// A Map-sourced immediate grant skips the display entirely: only rewards[0] is granted, any
	/// other entries are ignored, and rewardLocation must not be null. Every other call shows the
	/// rewards one per batch with no header.
	/// </summary>
	public void Show(List<RewardState> rewards, GrantableRewardData.Source source, Action<GrantResult> rewardGrantedCallback = null, bool grantImmediately = false, RewardState.Location rewardLocation = null)
	{
		if (grantImmediately && source == GrantableRewardData.Source.Map)
		{
			this.source = source;
			this.rewardGrantedCallback = rewardGrantedCallback;
			DoImmediateGrant(rewards[0], rewardLocation.CurrentViewportPoint);
		}
		else
		{
			ShowDisplayableRewards(rewards.Cast<IRewardDisplayable>(), source, null, false, rewardGrantedCallback);
		}
	}

	/// <summary>
	/// Resets the per-call state, sizes the content, hides both buttons and collapses every reward
	/// slot to zero scale before initialization reaches ShowNextReward.
	/// </summary>
	public void ShowDisplayableRewards(IEnumerable<IRewardDisplayable> rewards, GrantableRewardData.Source source, string headerKey = null, bool showMultipleRewardsAtOnce = true, Action<GrantResult> rewardGrantedCallback = null, string contentDimensionsOverride = null, bool collectOnEscape = false)
	{
		this.source = source;
		this.rewardGrantedCallback = rewardGrantedCallback;
		this.showMultipleRewardsAtOnce = showMultipleRewardsAtOnce;
		this.collectOnEscape = collectOnEscape;

		// Set up header
		bool showHeader = headerKey != null;
		headerRoot.gameObject.SetActive(showHeader);

		// A named dimensions override wins; otherwise the layout depends only on whether a header
		// is shown.
		if (!String.IsNullOrEmpty(contentDimensionsOverride))
		{
			contentRoot.ApplyDimensions(contentDimensionsOverride);
		}
		else
		{
			contentRoot.ApplyAlternativeDimensions(showHeader);
		}
		if (showHeader)
		{
			TextMeshProHelper.SetLocKey(headerLabel, headerKey);
			headerRoot.alpha = 0f;
			headerRoot.DOFade(1f, 0.3f);
		}

		// Initialize pending rewards
		pendingRewards = rewards.ToList();

        // Initialize buttons
		collectButton.gameObject.SetActive(false);
		skipButton.gameObject.SetActive(false);

		// Set up other UI
		foreach (RewardDetailsUI detailsUI in rewardDetailsUIs)
		{
			detailsUI.rewardContainer.transform.SetScale(0f, 0f, float.NaN);
		}

		// Initialize
		TryInitialize(true);
	}

	/// <summary>
	/// Always returns true, so input counts as handled even while inputAllowed is false. Escape
	/// collects only when collectOnEscape was requested, and Close skips only while the skip button
	/// is visible, which StartRewardDisplaySequence sets from canBeSkipped.
	/// </summary>
	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		if (!inputAllowed)
			return true;

		switch (triggeredMappingID)
		{
			case InputManager.Controls.Cheat:
			case InputManager.Controls.Settings:
				screenManager.HandleCommonInputs(triggeredMappingID);
				break;
			case InputManager.Controls.Escape:
				if (collectOnEscape)
				{
					StartGrantSequence(false);
				}
				else
				{
					screenManager.HandleCommonInputs(triggeredMappingID);
				}
				break;
			case InputManager.Controls.Submit:
				StartGrantSequence(false);
				break;
			case InputManager.Controls.Close:
				if (skipButton.gameObject.activeSelf)
				{
					StartGrantSequence(true);
				}
				break;
			case InputManager.Controls.LudacrisMode:
				break;
			case InputManager.Controls.Rooms:
				break;
		}

		cardTooltipHelper.OrNull()?.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID);
		return true;
	}

	protected override bool CanInitialize()
	{
		// An empty or null reward list keeps this false, and so does a missing save or player
		// manager.
		return base.CanInitialize()
			&& saveManager != null
			&& playerManager != null
			&& !pendingRewards.IsNullOrEmpty();
	}

	protected override void Initialize()
	{
		base.Initialize();
		ShowNextReward();
	}

	/// <summary>
	/// Reset clears the slots first; with an overlay, base.Close waits for the overlay's fade-out,
	/// otherwise it runs at once.
	/// </summary>
	public override void Close()
	{
		Reset();
		if (overlay)
		{
			overlay.FadeOff(false).OnComplete(base.Close);

			// Fade out the header
			if (headerRoot.gameObject.activeSelf)
			{
				headerRoot.DOFade(0f, 0.25f);
			}
		}
		else
		{
			base.Close();
		}
	}

	/// <summary>
	/// Clearing the queue and killing tweens on deactivation stops a scheduled ShowNextReward from
	/// running on a hidden screen.
	/// </summary>
	public override void SetScreenActive(bool active)
	{
		if (!active)
		{
			pendingRewards?.Clear();
			CleanUpTweens();
		}

		base.SetScreenActive(active);
	}

	private void Reset()
	{
		foreach (RewardDetailsUI detailsUI in rewardDetailsUIs)
		{
			detailsUI.OrNull()?.Clear();
		}
		collectButton.OrNull()?.gameObject.SetActive(false);
		grantSequenceTween?.Kill();
		rewardCollectedTween?.Kill();
	}

	/// <summary>
	/// Builds the next batch and decides how to show it. For example, with pending [A, B, C], three
	/// slots and multiple rewards allowed, if B matches A but C has a different
	/// CollectButtonLabelKey, the batch is A and B and C waits for the next call.
	/// </summary>
	private void ShowNextReward()
	{
		currentRewards.Clear();

		// Copy pending rewards into currentRewards until currentRewards is full or we hit a reward that can't be shown at the same time
		while (!pendingRewards.IsNullOrEmpty() && currentRewards.Count < rewardDetailsUIs.Count)
		{
			// Compatibility is checked only against the batch's first reward.
			if (currentRewards.Count > 0 && (!showMultipleRewardsAtOnce || !CanDisplayTogether(currentRewards[0], pendingRewards[0], saveManager, source)))
			{
				break;
			}
			currentRewards.Add(pendingRewards[0]);
			pendingRewards.RemoveAt(0);
		}

		// If there are no rewards to show, we're done
		if (currentRewards.Count == 0)
		{
			// An empty batch means the queue is exhausted, which ends the flow.
			Close();
			return;
		}

		// The whole batch uses the delay of its first reward.
		nextRewardDelay = currentRewards[0].RewardRequiresPlayerInput ? REWARD_REQUIRES_INPUT_DELAY : REWARD_DELAY;

		// If we don't need to show anything and can claim the reward automatically, do it
		if (currentRewards.Count == 1 && currentRewards[0].CanGrantWithoutRewardSequence(saveManager, source))
		{
			DoGrant(currentRewards[0], null, HandleRewardCollected);
		}
		else
		{
			StartRewardDisplaySequence();
		}
	}

	/// <summary>
	/// Fills slot i from reward i and joins each slot's tween-in to one sequence. The collect
	/// button is usable only if at least one reward is unlocked, and the skip button's label adds
	/// the total skip gold when it is above zero.
	/// </summary>
	private void StartRewardDisplaySequence()
	{
		Reset();
		overlay.FadeOn(false);
		rewardDetailsRoot.enabled = true;

		bool anyUnlockedRewards = false;
		int skippingReward = 0;
		var sequence = DOTween.Sequence();
		for (int i = 0; i < currentRewards.Count; i++)
		{
			IRewardDisplayable reward = currentRewards[i];

			// Make sure reward data is up-to-date.
			reward.RefreshStateWhenDisplayed(saveManager);

			// Determine if any rewards are unlocked so we know if we need to present the collect button as usable or not
			anyUnlockedRewards |= reward.Unlocked;

			// Add up gold we'd get if we skip the reward.
			skippingReward += saveManager.GetAdjustedGoldAmount(reward.GetGoldForSkipping(saveManager.GetBalanceData()), true);
            RewardDetailsUI rewardUI = rewardDetailsUIs[i];
			rewardUI.MarkUnlocked(reward.Unlocked);

			reward.SetUpDisplay(rewardUI, saveManager);

			rewardUI.JoinTweenInToSequence(sequence, 0.3f);
		}

		// Set up collect button
		collectButton.gameObject.SetActive(true);
		TextMeshProHelper.SetLocKey(collectButtonLabel, currentRewards[0].CollectButtonLabelKey);
		collectButton.interactable = anyUnlockedRewards;
		// Selection is reapplied once the collect button has finished scaling in.
		TweenInTransform(collectButton.transform, inputManager.ReselectSelectedUI);

		// Decided by the first reward alone: skippable unless the source is Event, or always when
		// CanBeSkippedOverride is set.
		bool canBeSkipped = ((currentRewards[0].CanBeSkipped && source != GrantableRewardData.Source.Event) || currentRewards[0].CanBeSkippedOverride);

		// Set up skip button
		skipButton.gameObject.SetActive(canBeSkipped);
		if (canBeSkipped)
		{
			string skipButtonText = skipButtonKey.Localize();
			if (skippingReward > 0)
			{
				skipButtonText += string.Format(goldForSkipFormatKey.Localize(), skippingReward);
			}
			TextMeshProHelper.SetTextSafe(skipButtonLabel, skipButtonText);

			skipButton.interactable = true;
			TweenInTransform(skipButton.transform);
		}

		// Enable user input
		inputAllowed = true;
	}

	/// <summary>
	/// Kills any running tween on the transform, collapses it to zero scale and grows it back to 1
	/// over 0.3 s with an OutBack overshoot, running the callback when it finishes.
	/// </summary>
	private void TweenInTransform(Transform transform, TweenCallback callback = null)
	{
		transform.DOKill();
		transform.SetScale(0f, 0f, float.NaN);
		Tween tween = transform.DOScale(1f, 0.3f).SetEase(Ease.OutBack);
		if (callback != null)
		{
			tween.OnComplete(callback);
		}
	}

	private void TweenOutTransform(Transform transform)
	{
		transform.DOScale(0f, REWARD_DELAY).SetEase(Ease.InQuad);
	}

	/// <summary>
	/// Blocks input and disables the layout group so it no longer rearranges slots while they
	/// animate out. An empty batch goes straight to HandleRewardCollected.
	/// </summary>
	private void StartGrantSequence(bool skipReward)
	{
		soundManager.PlaySfx(skipReward ? "UI_Skip" : "UI_Click", AudioSfxPriority.Normal);
		inputAllowed = false;
		rewardDetailsRoot.enabled = false;

		if (currentRewards.IsNullOrEmpty())
		{
			HandleRewardCollected();
		}
		else
		{
			TweenOutTransform(collectButton.transform);
			TweenOutTransform(skipButton.transform);

			if (skipReward)
			{
				nextRewardDelay = SKIP_REWARD_DELAY;
				// Only the first slot's AnimateOut receives DoSkip and later slots get null, so
				// DoSkip runs once for the whole batch.
				Action finishedSkipping = DoSkip;
				foreach (RewardDetailsUI detailsUI in rewardDetailsUIs)
				{
					detailsUI.AnimateOut(0f, finishedSkipping);
					finishedSkipping = null;
				}
			}
			else
			{
				// Slots animate out staggered by REWARD_DELAY: with three rewards they start at 0,
				// 0.2 and 0.4 s. Each grants its own reward when done, and only the last passes
				// HandleRewardCollected. The loop-body locals give each lambda its own reward and
				// slot.
				grantSequenceTween?.Kill();
				grantSequenceTween = DOTween.Sequence();

				float delay = 0f;
				for (int i = 0; i < currentRewards.Count; i++)
				{
					IRewardDisplayable currentReward = currentRewards[i];
					RewardDetailsUI rewardDetailsUI = rewardDetailsUIs[i];
					bool isLastReward = (i == currentRewards.Count - 1);
					Action animateOutCallback = () => DoGrant(currentReward, rewardDetailsUI, isLastReward ? HandleRewardCollected : (Action)null);
					rewardDetailsUI.AnimateOut(delay, animateOutCallback);
					delay += REWARD_DELAY;
				}
			}
		}
	}

	/// <summary>
	/// Grants the reward, and on completion shows its floating reward from the slot's
	/// floatingRewardRoot when there is one, otherwise from the default position. The collected
	/// callback is passed to the floating reward or, when there is none, invoked at once. Analytics
	/// record it as picked.
	/// </summary>
	private void DoGrant(IRewardDisplayable reward, RewardDetailsUI rewardUI = default, Action rewardCollectedCallback = null)
	{
		soundManager.PlaySfx(reward.CollectSFXCueName, AudioSfxPriority.Normal);
		reward.GrantReward(saveManager, playerManager, screenManager, rewardGrantedCallback, () =>
		{
			FloatingRewardUI.Data floatingReward = reward.GetFloatingReward();
			if (floatingReward != null)
			{
				// If a custom start pos for this reward is not set, lets use the options from the source
				if (rewardUI?.floatingRewardRoot != null)
				{
					floatingRewardManager.CreateFloatingRewardFromObject(floatingReward, rewardUI.floatingRewardRoot.gameObject, rewardCollectedCallback, true);
				}
				else
				{
					floatingRewardManager.CreateFloatingReward(floatingReward, rewardCollectedCallback);
				}
			}
			else
			{
				rewardCollectedCallback?.Invoke();
			}
		}, source);
		AnalyticsTryTrackReward(reward, true);
	}

	/// <summary>
	/// Grants without the display; the floating reward starts at the map node's viewport point. The
	/// screen closes immediately without waiting for the grant to complete, and no next batch
	/// follows.
	/// </summary>
	private void DoImmediateGrant(IRewardDisplayable reward, Vector3 viewportPoint)
	{
		collectButton.gameObject.SetActive(false);
		skipButton.gameObject.SetActive(false);
		soundManager.PlaySfx(reward.CollectSFXCueName, AudioSfxPriority.Normal);
		reward.GrantReward(saveManager, playerManager, screenManager, rewardGrantedCallback, () =>
		{
			FloatingRewardUI.Data floatingReward = reward.GetFloatingReward();
			if (floatingReward != null)
			{
				floatingRewardManager.CreateFloatingRewardFromMapNode(floatingReward, viewportPoint);
			}
		}, source);
		AnalyticsTryTrackReward(reward, true);
		Close();
	}

	/// <summary>
	/// Claims each reward with true, then sums the raw skip gold and adjusts the total once.
	/// Positive gold flies from the skip button before HandleRewardCollected runs; otherwise it
	/// runs at once. Analytics record each reward as not picked.
	/// </summary>
	private void DoSkip()
	{
		int goldToGrant = 0;
		foreach (IRewardDisplayable reward in currentRewards)
		{
			reward.ClaimReward(true);
			goldToGrant += reward.GetGoldForSkipping(saveManager.GetBalanceData());
			AnalyticsTryTrackReward(reward, false);
		}

		int adjustedGoldToGrant = saveManager.AdjustGold(goldToGrant, true);
		if (adjustedGoldToGrant > 0)
		{
			floatingRewardManager.CreateFloatingReward(new FloatingRewardUI.Data
			{
				type = RewardType.Gold,
				count = saveManager.GetAdjustedGoldAmount(adjustedGoldToGrant, true),
				startPos = skipButton.transform.position,
			}, HandleRewardCollected);
		}
		else
		{
			HandleRewardCollected();
		}
	}

	/// <summary>
	/// Killing the previous delayed call leaves at most one ShowNextReward pending. It is scheduled
	/// only while the Reward screen is active and this object is alive, and the final true makes
	/// the delay ignore Time.timeScale.
	/// </summary>
	private void HandleRewardCollected()
	{
		rewardCollectedTween?.Kill();

		if (screenManager.GetScreenActive(ScreenName.Reward) && !this.IsDestroyedOrInactive())
		{
			rewardCollectedTween = DOVirtual.DelayedCall(nextRewardDelay, ShowNextReward, true);
		}
	}

	/// <summary>
	/// Each MapProvider call fills the matching manager field by reference; a StatusEffectManager
	/// is handed to every reward slot.
	/// </summary>
	public override void NewProviderAvailable(IProvider newProvider)
	{
		base.NewProviderAvailable(newProvider);
		newProvider.MapProvider(ref saveManager);
		newProvider.MapProvider(ref playerManager);
		newProvider.MapProvider(ref floatingRewardManager);

		if (newProvider is StatusEffectManager statusEffectManager)
		{
			foreach (RewardDetailsUI detailsUI in rewardDetailsUIs)
			{
				detailsUI.SetStatusEffectManager(statusEffectManager);
			}
		}
	}

	/// <summary>
	/// Only RewardState rewards are tracked. BlessingChosen is the relic key when picked and "None"
	/// when skipped. Health picks are tracked without regard to wasPicked, and gold and blessing
	/// pacts only when their reward node has a positive DlcHellforgedCrystalsCost.
	/// </summary>
	private void AnalyticsTryTrackReward(IRewardDisplayable reward, bool wasPicked)
	{
		RewardState analyticsReward = (reward as RewardState);
		if (analyticsReward?.RewardData is RelicRewardData relicReward && relicReward != null)
		{
			// track the blessing picked
			var blessingAssetKey = relicReward.GetRelicData().GetAssetKey();
			if (!skipSingleBlessingAnalyticsTrackingList.Contains(blessingAssetKey))
			{
				var props = saveManager.CreateCommonAnalyticsProps();

				props["Blessing1"] = new AnalyticsValueString(blessingAssetKey);
				props["BlessingChosen"] = new AnalyticsValueString(wasPicked ? blessingAssetKey : "None");

				Analytics.Track("BlessingPick", props);
			}
		}
		else if (analyticsReward?.RewardData is HealthRewardData healthReward && healthReward != null)
		{
			// track health detail
			var props = saveManager.CreateCommonAnalyticsProps();
			props["HealthRewardDetail"] = new AnalyticsValueString(healthReward.RewardDetail);
			Analytics.Track("HealthPick", props);
		}
		else if (analyticsReward?.RewardData is GoldRewardData goldReward && goldReward != null)
		{
			if (analyticsReward.FromRewardNode != null && analyticsReward.FromRewardNode.DlcHellforgedCrystalsCost > 0)
			{
				// track gold pact choice
				var props = saveManager.CreateCommonAnalyticsProps();
				props["Amount"] = new AnalyticsValueInt (goldReward.RewardValue);
				props["ObtainedCrystals"] = new AnalyticsValueInt (analyticsReward.FromRewardNode.DlcHellforgedCrystalsCost);
				Analytics.Track("GoldPactPick", props);
			}
		}
		else if (analyticsReward?.RewardData is RelicDraftRewardData)
		{
			RelicDraftRewardData blessingPactReward = (RelicDraftRewardData)analyticsReward.RewardData;
			if (blessingPactReward != null && analyticsReward.FromRewardNode != null && analyticsReward.FromRewardNode.DlcHellforgedCrystalsCost > 0)
			{
				var props = saveManager.CreateCommonAnalyticsProps();
				props["ObtainedCrystals"] = new AnalyticsValueInt(analyticsReward.FromRewardNode.DlcHellforgedCrystalsCost);
				Analytics.Track("BlessingPactPick", props);
			}
		}
	}

	/// <summary>
	/// Two rewards share a batch only if neither needs player input or can be granted without the
	/// sequence, and they agree on skippability and collect label. They must agree because one
	/// collect button and one skip button serve the batch, both set up from its first reward.
	/// </summary>
	private bool CanDisplayTogether(IRewardDisplayable rewardA, IRewardDisplayable rewardB, SaveManager saveManager, GrantableRewardData.Source source)
	{
		if (rewardA.RewardRequiresPlayerInput)
		{
			return false;
		}
		if (rewardA.CanGrantWithoutRewardSequence(saveManager, source))
		{
			return false;
		}
		if (rewardB.RewardRequiresPlayerInput)
		{
			return false;
		}
		if (rewardB.CanGrantWithoutRewardSequence(saveManager, source))
		{
			return false;
		}
		if (rewardA.CanBeSkipped != rewardB.CanBeSkipped)
		{
			return false;
		}
		if (rewardA.CollectButtonLabelKey != rewardB.CollectButtonLabelKey)
		{
			return false;
		}
		return true;
	}
}
