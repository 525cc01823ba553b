/*
 * Displays one reward in a detail panel by choosing among a card view, a relic view, a mutator
 * view and a generic icon view. All three entry points (Set for a grantable reward, Set for a
 * story-choice preview, and SetCardOrRelic) activate the object and call Reset to hide every child
 * view. They then enable only the view that matches the data and record its transform in
 * floatingRewardRoot. JoinTweenInToSequence and AnimateOut scale _rewardContainer in and out. The
 * exit sequence stored by AnimateOut is killed, together with any container tweens, by Clear and
 * OnDestroy.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class RewardDetailsUI : MonoBehaviour, IDataView<GrantableRewardData>, IDataView<RewardDetailsUI.RewardPreviewData>
{
	/// <summary>
	/// Describes a story-choice preview. previewType picks which game-data lookup runs, and dataKey
	/// is the name searched for. saveManager supplies the lookups and the discovery saves, and
	/// relicManager applies relic modifiers to previewed cards.
	/// </summary>
	public class RewardPreviewData
	{
		public StoryChoiceData.PreviewType previewType;
		public string dataKey;
		public SaveManager saveManager;
		public RelicManager relicManager;

		public RewardPreviewData()
		{
		}

		public RewardPreviewData(StoryChoiceData.RewardInfo rewardInfo, SaveManager saveManager, RelicManager relicManager)
		{
			this.previewType = rewardInfo.previewType;
			this.dataKey = rewardInfo.dataKey;
			this.saveManager = saveManager;
			this.relicManager = relicManager;
		}
	}

	/// <summary>
	/// Assigned only by Set(GrantableRewardData) and Clear. AnimateOut reads it to choose between
	/// the long and the short exit.
	/// </summary>
	public GrantableRewardData rewardData { get; private set; }
	/// <summary>
	/// Transform of whichever child view is currently showing the reward. It is null after Reset or
	/// Clear, and it stays null when the lookup for the shown data returns null.
	/// </summary>
	public Transform floatingRewardRoot { get; private set; }
	public Transform rewardContainer { get { return _rewardContainer; } }
	public StoryChoiceData.PreviewType previewType { get; private set; }

	[SerializeField]
	private Transform _rewardContainer;
	[SerializeField]
	private RelicInfoUI relicUI;
	[SerializeField]
	private RelicInfoUI mutatorUI;
	[SerializeField]
	private CardUI cardUI;
	[SerializeField]
	private RewardIconUI genericRewardUI;
	[SerializeField]
	private CardTooltipContainer autoShowTooltipContainer;
	[SerializeField]
	private CardTooltipContainer.LoreTooltipSetting loreTooltipSetting;

	/// <summary>
	/// Written only through MarkUnlocked. When true, cards are drawn in the Locked state instead of
	/// Screen. Reset does not touch it, so it carries over between Set calls.
	/// </summary>
	bool locked;
	/// <summary>
	/// Holds only the exit sequence built by AnimateOut. The sequence passed into
	/// JoinTweenInToSequence belongs to the caller.
	/// </summary>
	Sequence sequence;

	/// <summary>
	/// Stops the exit sequence and any tweens on the container so they do not keep running against
	/// a destroyed object.
	/// </summary>
	void OnDestroy()
	{
		this.sequence?.Kill();
		_rewardContainer.DOKill();
	}

	/// <summary>
	/// Besides hiding the panel, it kills the exit sequence. A pending AnimateOut callback
	/// therefore no longer fires after the panel is cleared.
	/// </summary>
	public void Clear()
	{
		rewardData = null;
		this.gameObject.SetActive(false);
		floatingRewardRoot = null;
		previewType = StoryChoiceData.PreviewType.None;
		sequence?.Kill();
		_rewardContainer.DOKill();
	}

	public void MarkUnlocked(bool unlocked)
	{
		this.locked = !unlocked;
	}

	/// <summary>
	/// Checks are made in order: card, then relic, then the generic icon. A card reward on a panel
	/// with no cardUI therefore falls through to the generic icon. Relic rewards here always use
	/// relicUI, even for mutators.
	/// </summary>
	public void Set(GrantableRewardData data, int index = 0)
	{
		if (data == null)
		{
			Clear();
			return;
		}

		rewardData = data;
		this.gameObject.SetActive(true);

		// Runs after activation so that only the view chosen below is left visible.
		Reset();

		if (cardUI != null && data is CardRewardData cardReward)
		{
			ShowCard(cardReward.GetCardData(), data.saveManager);
		}
		else if (relicUI != null && data is RelicRewardData relicReward)
		{
			ShowRelic(relicUI, relicReward.GetRelicData());
		}
		else if (genericRewardUI != null)
		{
			genericRewardUI.Set(data);
			// When the icon view has no Icon, floatingRewardRoot stays null.
			floatingRewardRoot = genericRewardUI.Icon?.transform;
		}
	}

	/// <summary>
	/// An index of 0 places tooltips on the right and any other index places them on the left. For
	/// example, the second of two side-by-side previews gets Left. Each case looks its data up by
	/// name in all game data and shows it with tooltips. A preview type not listed here leaves the
	/// panel empty after Reset.
	/// </summary>
	public void Set(RewardPreviewData data, int index = 0)
	{
		if (data == null)
		{
			Clear();
			return;
		}

		this.gameObject.SetActive(true);

		Reset();

		TooltipSide side = index == 0 ? TooltipSide.Right : TooltipSide.Left;

		// Must follow Reset, because Reset sets previewType back to None.
		this.previewType = data.previewType;
		switch (data.previewType)
		{
			case StoryChoiceData.PreviewType.Card:
				{
					var card = data.saveManager.GetAllGameData().FindCardDataByName(data.dataKey);
					ShowCard(card, data.saveManager, data.relicManager, autoShowTooltips: true, tooltipSide: side);
					data.saveManager.GetMetagameSave().MarkCardDiscovered(card);
				}
				break;
			case StoryChoiceData.PreviewType.Relic:
				{
					var relic = data.saveManager.GetAllGameData().FindCollectableRelicDataByName(data.dataKey);
					ShowRelic(relicUI, relic, autoShowTooltips: true, tooltipSide: side);
					data.saveManager.GetMetagameSave().MarkRelicDiscovered(relic);
				}
				break;
			// Upgrades are enhancer data, shown through the relic view and saved as discovered
			// relics.
			case StoryChoiceData.PreviewType.Upgrade:
				{
					var relic = data.saveManager.GetAllGameData().FindEnhancerDataByName(data.dataKey);
					ShowRelic(relicUI, relic, autoShowTooltips: true, tooltipSide: side);
					data.saveManager.GetMetagameSave().MarkRelicDiscovered(relic);
				}
				break;
			case StoryChoiceData.PreviewType.Reward:
				{
					var reward = data.saveManager.GetAllGameData().FindRewardDataByName(data.dataKey);

					// The two checks are independent. The cached-card branch rebuilds the stored
					// card's permanent modifiers and then adds its single upgrade. The build-card
					// branch applies the reward's whole upgrade list to a fresh card and is the
					// only one of the two that marks the card discovered.
					if (reward is GrantUpgradedCachedCardRewardData snapshotReward)
					{
						var startingModifiers = snapshotReward.GetCardState(data.saveManager).GetCardStateModifiers();
						var upgradeDatas = new List<CardUpgradeData>();
						upgradeDatas.Add(snapshotReward.GetCardUpgradeData());
						ShowUpgradedCard(data.saveManager, data.relicManager, upgradeDatas, snapshotReward.GetCardData(data.saveManager), startingModifiers, autoShowTooltips: true, tooltipSide: side);
					}
					if (reward is BuildCardRewardData buildCardReward)
					{
						var cardData = buildCardReward.GetCardData();
						ShowUpgradedCard(data.saveManager, data.relicManager, buildCardReward.GetUpgradeDatas(data.saveManager), cardData, autoShowTooltips: true, tooltipSide: side);
						data.saveManager.GetMetagameSave().MarkCardDiscovered(cardData);
					}
				}
				break;
		}
	}

	/// <summary>
	/// When both arguments are given, the card wins. Mutators are routed to mutatorUI and every
	/// other relic goes to relicUI.
	/// </summary>
	public void SetCardOrRelic(CardData cardData, RelicData relicData, SaveManager saveManager)
	{
		if (cardData == null && relicData == null)
		{
			Clear();
			return;
		}

		this.gameObject.SetActive(true);

		Reset();

		if (cardData != null)
		{
			ShowCard(cardData, saveManager);
			saveManager.MarkCardDiscovered(cardData);
		}
		else if (relicData != null)
		{
			ShowRelic(relicData is MutatorData ? mutatorUI : relicUI, relicData);
			saveManager.MarkRelicDiscovered(relicData);
		}
	}

	public void HideTooltips()
	{
		autoShowTooltipContainer?.DisableTooltips();
		cardUI?.SetTooltipActive(false);
	}

	/// <summary>
	/// Forces tooltips only for the relic view, and only while it is active. The mutator view is
	/// not included.
	/// </summary>
	public void ForceRelicTooltips()
	{
		if (relicUI && relicUI.gameObject.activeSelf)
		{
			UIElementTooltipManager.ForceTooltipSignal.Dispatch(relicUI, UIElementTooltipManager.ForcedDuration.Temporary);
		}
	}

	/// <summary>
	/// Hides every child view, clears the auto-shown tooltips and resets floatingRewardRoot and
	/// previewType. rewardData and locked are left unchanged.
	/// </summary>
	public void Reset()
	{
		relicUI.OrNull()?.gameObject.SetActive(false);
		mutatorUI.OrNull()?.gameObject.SetActive(false);
		cardUI.OrNull()?.SetCardVisibleAndInteractable(false, null);
		genericRewardUI.OrNull()?.gameObject.SetActive(false);
		autoShowTooltipContainer.OrNull()?.ClearTooltipUIs();

		floatingRewardRoot = null;
		previewType = StoryChoiceData.PreviewType.None;
	}

	/// <summary>
	/// A null card shows nothing, which leaves floatingRewardRoot null. Relic modifiers are applied
	/// only when a relicManager is passed, which happens on the preview path.
	/// </summary>
	void ShowCard(CardData cardData, SaveManager saveManager, RelicManager relicManager = null, bool autoShowTooltips = false, TooltipSide? tooltipSide = null)
	{
		if (cardData == null)
		{
			return;
		}
		var cardState = new CardState(cardData, relicManager, saveManager, true);
		relicManager?.ApplyCardStateModifiers(cardState);
		ShowCardState(cardState, saveManager, relicManager, autoShowTooltips, tooltipSide);
	}

	void ShowCardState(CardState cardState, SaveManager saveManager, RelicManager relicManager, bool autoShowTooltips, TooltipSide? tooltipSide)
	{
		cardUI.gameObject.SetActive(true);
		cardUI.SetCardVisibleAndInteractable(true, null);
		// Mastery falls back to None when no saveManager is given.
		cardUI.ApplyStateToUI(new CardUI.StateParams
		{
			uiState = locked ? CardUI.CardUIState.Locked : CardUI.CardUIState.Screen,
			cardState = cardState,
			masteryType = saveManager?.GetMastery(cardState) ?? CardUI.MasteryType.None,
			saveManager = saveManager,
			relicManager = relicManager,
		});
		floatingRewardRoot = cardUI.transform;

		// The tooltip side is set before focusing so the auto-shown tooltips open on that side.
		if (tooltipSide.HasValue)
		{
			cardUI.SetTooltipSide(tooltipSide.Value);
		}

		if (autoShowTooltips)
		{
			cardUI.ResetFocus();
			cardUI.SetFocus(null, true, loreTooltipSetting);
		}
	}

	/// <summary>
	/// The relicUI parameter hides the field of the same name, which lets the caller pick between
	/// the relic view and the mutator view. Tooltips come from StatusEffectManager.Instance rather
	/// than from the preview's managers, and they appear only if a container is assigned.
	/// </summary>
	void ShowRelic(RelicInfoUI relicUI, RelicData relicData, bool autoShowTooltips = false, TooltipSide? tooltipSide = null)
	{
		if (relicData == null)
		{
			return;
		}

		relicUI.gameObject.SetActive(true);

		RelicState relicState = new(relicData);
		relicUI.Set(relicState);
		floatingRewardRoot = relicUI.IconRoot?.transform;

		if (autoShowTooltips && autoShowTooltipContainer != null)
		{
			if (tooltipSide.HasValue)
			{
				autoShowTooltipContainer.SetSide(tooltipSide.Value);
			}

			var tooltips = new List<TooltipContent>();

			TooltipGenerator.GetRelicTooltips(tooltips, relicState, StatusEffectManager.Instance, StatusEffectManager.Instance.GetRelicManager(), TooltipGenerator.OptionalFlags.Lore);

			autoShowTooltipContainer.ShowNewTooltips(tooltips);
		}
	}

	/// <summary>
	/// Builds the card in a fixed order: relic modifiers first, then copied permanent upgrades,
	/// then each upgrade in list order. An empty list shows the card with no new upgrades, while a
	/// null list or null card shows nothing.
	/// </summary>
	void ShowUpgradedCard(SaveManager saveManager, RelicManager relicManager, List<CardUpgradeData> cardUpgradeDatas, CardData cardData, CardStateModifiers startingModifiers = null, bool autoShowTooltips = false, TooltipSide? tooltipSide = null)
	{
		if (cardUpgradeDatas == null || cardData == null)
		{
			return;
		}

		var cardState = new CardState(cardData, relicManager, saveManager, false);
		relicManager?.ApplyCardStateModifiers(cardState);

		if (startingModifiers != null)
		{
			cardState.CopyPermanentUpgrades(startingModifiers, saveManager.GetAllGameData(), saveManager, null);
		}

		foreach (var data in cardUpgradeDatas)
		{
			CardUpgradeState upgrade = new CardUpgradeState();
			upgrade.Setup(data);
			cardState.Upgrade(upgrade, saveManager);
		}

		ShowCardState(cardState, saveManager, relicManager, autoShowTooltips, tooltipSide);
	}

	public void SetStatusEffectManager(StatusEffectManager statusEffectManager)
	{
		relicUI.OrNull()?.SetStatusEffectManager(statusEffectManager);
		mutatorUI.OrNull()?.SetStatusEffectManager(statusEffectManager);
	}

	public void ToggleInteractivity(bool interactive)
	{
		cardUI.OrNull()?.EnableInteractivity(interactive);
	}

	/// <summary>
	/// Sets the container to scale zero immediately, so it stays invisible until the caller's
	/// sequence reaches this point. OutBack overshoots past 1 before settling, and Join lets the
	/// pop-in run alongside the caller's other tweens.
	/// </summary>
	public void JoinTweenInToSequence(Sequence sequence, float duration)
	{
		_rewardContainer.SetScale(0f);

		var popIn = _rewardContainer.DOScale(1f, duration).SetEase(Ease.OutBack);

		sequence.Join(popIn);

		// React to bounce past edges of spine container (which itself has a tweened bounce as well)
		popIn.OnUpdate(() =>
		{
			ForceCurvedTextRedraw();
		});
	}

	/// <summary>
	/// Redraws only the first active view, checking the card view, then the relic view, then the
	/// mutator view.
	/// </summary>
	void ForceCurvedTextRedraw()
	{
		if (cardUI && cardUI.gameObject.activeSelf)
		{
			cardUI.ForceCurvedTextRedraw();
		}
		else if (relicUI && relicUI.gameObject.activeSelf)
		{
			relicUI.ForceCurvedTextRedraw();
		}
		else if (mutatorUI && mutatorUI.gameObject.activeSelf)
		{
			mutatorUI.ForceCurvedTextRedraw();
		}
	}

	/// <summary>
	/// Kills any earlier exit and container tweens so scale animations never overlap. For example,
	/// with a delay of 0.2 and a reward that needs input, the sequence waits 0.2s, grows to 1.75
	/// over 0.5s, runs the callback and shrinks over 0.25s, for 0.95s in total. Otherwise it runs
	/// the callback after 0.2s and shrinks over 0.5s, for 0.7s. Z scale stays at 1 throughout.
	/// </summary>
	public void AnimateOut(float delay = 0, Action callback = null)
	{
		_rewardContainer.DOKill();
		this.sequence?.Kill();
		sequence = DOTween.Sequence();
		sequence.AppendInterval(delay);
		if (rewardData != null && rewardData.RequiresPlayerInput)
		{
			sequence.Append(_rewardContainer.DOScale(new Vector3(1.75f, 1.75f, 1f), 0.5f).SetEase(Ease.InQuad));
			sequence.AppendCallback(() => callback?.Invoke());
			sequence.Append(_rewardContainer.DOScale(new Vector3(0f, 0f, 1f), 0.25f).SetEase(Ease.InCubic));
		}
		else
		{
			sequence.AppendCallback(() => callback?.Invoke());
			sequence.Append(_rewardContainer.DOScale(new Vector3(0, 0, 1f), 0.5f).SetEase(Ease.InQuad));
		}
	}
}
