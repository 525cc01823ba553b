/*
 * Base for screens where the player picks one of several draftable items or skips. A subclass
 * passes its item UIs to FinishSetup, which assigns tooltip sides and starts the reveal coroutine.
 * The items stack at their mean x, the layout slides down, the items fan back out with a tilt,
 * flip in turn with reveal VFX, then become interactive. Picking an item or the skip button goes
 * through ChooseItem, which disables interaction and shrinks the other items before ApplyDraft or
 * SkipDraft, both ending in Close. All three managers come from providers and must be mapped
 * before CanInitialize passes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public abstract class DraftScreenBase : UIScreen
{
	protected List<IDraftableUI> draftItems = new List<IDraftableUI>();

	[SerializeField]
	protected TMP_Text headerLabel;

	[SerializeField]
	private GameUISelectableButton skipButton;

	[SerializeField]
	private TMP_Text skipButtonLabel;

	[Space]
	[SerializeField]
	[LocalizedTextKey]
	private string skipButtonKey;

	[SerializeField]
	[LocalizedTextKey]
	private string goldForSkipFormatKey;

	protected bool canSkip = true;

	[Space]
	[SerializeField]
	protected LayoutGroupReplacementElement itemLayout;

	[SerializeField]
	private VFXData itemRevealFX;

	[SerializeField]
	private VFXData itemFocusFX;

	/// <summary>
	/// Timing values come from the save manager's balance data and are read fresh at each use.
	/// </summary>
	private BalanceData.AnimationTimingData timing => saveManager?.GetBalanceData().GetAnimationTimingData();

	/// <summary>
	/// NaN marks a value not yet captured; the layout's resting y is recorded on the first
	/// animate-in and reused, so repeated openings don't start from an already offset position.
	/// </summary>
	protected float originalLayoutY = float.NaN;

	protected Coroutine animateInCoroutine;

	protected bool animatingIn;

	protected IDraftableUI previouslyFocusedItem;

	protected FloatingRewardManager floatingRewardManager;

	protected SaveManager saveManager;

	protected GameVFXManager gameVfxManager;

	protected override bool CanInitialize()
	{
		if (base.CanInitialize() && saveManager != null && floatingRewardManager != null)
		{
			return gameVfxManager != null;
		}
		return false;
	}

	protected override void Initialize()
	{
		base.Initialize();
		SetUpSkipButton();
		previouslyFocusedItem = null;
	}

	public override IGameUIComponent GetDefaultGameUISelectable()
	{
		// Uses the selectable of the item GetValueOrDefault returns and falls back to the skip
		// button when that is null.
		return draftItems.GetValueOrDefault()?.SelectableUI ?? skipButton;
	}

	protected void SetUpSkipButton()
	{
		skipButton.gameObject.SetActive(canSkip);
		if (canSkip)
		{
			string text = skipButtonKey.Localize();
			// The amount text is appended only when the adjusted amount is positive; with the base
			// GetGoldForSkipping returning 0, a subclass must override it to offer gold.
			int skipGold = saveManager.GetAdjustedGoldAmount(GetGoldForSkipping(saveManager.GetBalanceData().GetGoldForSkippingRewards()));
			if (skipGold > 0)
			{
				text += LocalizationUtil.LocalizeWithNumber(goldForSkipFormatKey, skipGold);
			}
			TextMeshProHelper.SetTextSafe(skipButtonLabel, text);
			skipButton.interactable = true;
		}
	}

	public override void Close()
	{
		base.Close();
		ResetFocusedItem();
		CancelAnimateIn();
	}

	/// <summary>
	/// Subclasses override this to grant gold for skipping; the base grants none.
	/// </summary>
	protected virtual int GetGoldForSkipping(BalanceData.GoldForSkippingRewardsData data)
	{
		return 0;
	}

	protected void FinishSetup(List<IDraftableUI> uis)
	{
		draftItems = uis;
		UpdateTooltipSides();
		AnimateIn();
	}

	protected void UpdateTooltipSides()
	{
		for (int i = 0; i < draftItems.Count; i++)
		{
			// The first item's tooltip goes on the left and every later one on the right, e.g.
			// three items get Left, Right, Right.
			draftItems[i].SetTooltipSide((i == 0) ? TooltipSide.Left : TooltipSide.Right);
		}
	}

	protected void AnimateIn()
	{
		animateInCoroutine = StartCoroutine(AnimateInCoroutine());
	}

	private IEnumerator AnimateInCoroutine()
	{
		if (draftItems.Count == 0)
		{
			yield break;
		}
		animatingIn = true;
		// The layout group is disabled so it doesn't override the positions the tweens set.
		itemLayout.DisableLayoutGroup();
		List<float> sourceItemPosX = draftItems.Select((IDraftableUI c) => c.rootTransform.position.x).ToList();
		// Mean x of all items; e.g. items at 100, 200 and 300 all start stacked at 200 and later
		// tween back to their own x.
		float stackedPosX = sourceItemPosX.Sum() / (float)draftItems.Count;
		foreach (IDraftableUI draftItem in draftItems)
		{
			GameObjectUtil.SetScale(draftItem.rootTransform, 1f, 1f, 1f);
			GameObjectUtil.SetPosition(draftItem.rootTransform, stackedPosX, float.NaN, float.NaN);
			draftItem.EnableInteractivity(interactive: false);
		}
		float spreadDuration = timing.draftCardSpreadDuration;
		if (float.IsNaN(originalLayoutY))
		{
			originalLayoutY = itemLayout.transform.localPosition.y;
		}
		// Starts the layout above its resting y by 150 times the UI scale mode value divided by 3,
		// e.g. mode 2 gives +100, then eases back down over the spread delay plus spread duration.
		GameObjectUtil.SetLocalPosition(itemLayout.transform, float.NaN, originalLayoutY + 150f * (int)PreferencesManager.Instance.GetUIScaleMode() / 3f);
		itemLayout.transform.DOLocalMoveY(originalLayoutY, spreadDuration + timing.draftCardSpreadDelay).SetEase(Ease.OutSine);
		yield return CoreUtil.WaitForSecondsOrBreak(timing.draftCardSpreadDelay);
		// With one item there is nothing to fan out, so the spread and its wait are skipped; this
		// check also keeps the rotation factor from dividing by zero.
		if (draftItems.Count > 1)
		{
			for (int i = 0; i < draftItems.Count; i++)
			{
				draftItems[i].rootTransform.DOMoveX(sourceItemPosX[i], spreadDuration).SetEase(Ease.OutQuad);
				float rotateInDuration = spreadDuration * 0.8f;
				// Maps each index into -0.5..0.5 across the row; with three items the tilts are
				// -0.5, 0 and 0.5 times draftCardSpreadRotation, held for 80% of the spread and
				// straightened over the last 20%.
				float rotationFactor = (float)i / ((float)draftItems.Count - 1f) - 0.5f;
				draftItems[i].rootTransform.DORotate(new Vector3(0f, 0f, rotationFactor * timing.draftCardSpreadRotation), rotateInDuration).SetEase(Ease.InSine);
				draftItems[i].rootTransform.DORotate(Vector3.zero, spreadDuration - rotateInDuration).SetEase(Ease.InSine).SetDelay(rotateInDuration);
			}
			yield return CoreUtil.WaitForSecondsOrBreak(spreadDuration * 0.8f);
		}
		// Kept so that, when navigation input is in use, the first item's reveal tween is killed
		// without completing before that item is selected.
		Tween firstItemRevealTween = null;
		for (int j = 0; j < draftItems.Count; j++)
		{
			IDraftableUI draftableUI = draftItems[j];
			Tween tween = draftableUI.AnimateReveal();
			if (j == 0)
			{
				firstItemRevealTween = tween;
			}
			// Reveal VFX is reparented under this screen keeping its local scale; nothing spawns
			// when no VFX manager is mapped.
			GameObject revealVfx = gameVfxManager?.SpawnVfx(itemRevealFX.gameObject, draftableUI.rootTransform.position, playSfx: true);
			if (!(revealVfx == null))
			{
				GameObjectUtil.SetParentKeepLocalScale(revealVfx.transform, transform);
			}
			yield return CoreUtil.WaitForSecondsOrBreak(timing.draftCardFlipDelay);
		}
		yield return CoreUtil.WaitForSecondsOrBreak(0.2f);
		foreach (IDraftableUI draftItem in draftItems)
		{
			draftItem.EnableInteractivity(interactive: true);
		}
		// Cleared here so Submit and pointer input are handled again; while this is true,
		// ApplyScreenInput ignores them.
		animatingIn = false;
		if (inputManager.currentInputModeUsesNavigation && AllowUINavigation())
		{
			firstItemRevealTween?.Kill(complete: false);
			inputManager.SelectGameUIComponent(GetDefaultGameUISelectable());
			UpdateFocusedItem(draftItems.GetValueOrDefault());
		}
	}

	protected void ChooseItem(IDraftableUI item)
	{
		// Hides skip, stops the reveal and disables every item before the pick animation starts.
		DisableInteraction();
		StartCoroutine(AnimateCardDraftCoroutine(item));
	}

	private IEnumerator AnimateCardDraftCoroutine(IDraftableUI draftedItem)
	{
		foreach (IDraftableUI draftItem in draftItems)
		{
			draftItem.EnableInteractivity(interactive: false);
			if (draftItem != draftedItem)
			{
				// Unpicked items collapse to zero width; when draftedItem is null for a skip,
				// every item collapses.
				draftItem.rootTransform.DOScale(new Vector3(0f, 1f), timing.draftCardFlipDelay).SetEase(Ease.InQuad);
			}
		}
		if (draftedItem != null)
		{
			// Waits for the focus VFX duration before applying the draft; a skip goes straight to
			// SkipDraft with no wait.
			yield return CoreUtil.WaitForSecondsOrBreak(itemFocusFX.GetDuration());
			ApplyDraft(draftedItem);
		}
		else
		{
			SkipDraft();
		}
	}

	protected virtual void ApplyDraft(IDraftableUI draftedItem)
	{
		// The base closes at once through CreateFloatingReward's callback; subclasses can show a
		// reward first.
		CreateFloatingReward(draftedItem, Close);
	}

	protected virtual void CreateFloatingReward(IDraftableUI draftedItem, Action callback)
	{
		callback?.Invoke();
	}

	protected void SpawnSelectVFX(Transform itemTransform, Transform parentTransform)
	{
		GameObject selectVfx = gameVfxManager?.SpawnVfx(itemFocusFX.gameObject, itemTransform.position);
		if (!(selectVfx == null))
		{
			GameObjectUtil.SetParentKeepLocalScale(selectVfx.transform, parentTransform);
		}
	}

	protected virtual void SkipDraft()
	{
		int skipGold = GetGoldForSkipping(saveManager.GetBalanceData().GetGoldForSkippingRewards());
		// AdjustGold's return value decides the path: a positive amount shows a floating gold
		// reward from the skip button and closes when it finishes, otherwise the screen closes at
		// once.
		int goldAdded = saveManager.AdjustGold(skipGold);
		if (goldAdded > 0)
		{
			DisableInteraction();
			floatingRewardManager.CreateFloatingReward(new FloatingRewardUI.Data
			{
				type = RewardType.Gold,
				count = saveManager.GetAdjustedGoldAmount(goldAdded),
				startPos = skipButton.transform.position,
				useAlternateYTween = true
			}, Close);
		}
		else
		{
			Close();
		}
	}

	protected virtual void DisableInteraction()
	{
		skipButton.gameObject.SetActive(value: false);
		CancelAnimateIn();
		foreach (IDraftableUI draftItem in draftItems)
		{
			draftItem.EnableInteractivity(interactive: false);
		}
	}

	protected virtual void CancelAnimateIn()
	{
		if (animateInCoroutine != null)
		{
			StopCoroutine(animateInCoroutine);
			animateInCoroutine = null;
		}
		foreach (IDraftableUI draftItem in draftItems)
		{
			// Every item is set revealed, so a cancelled animate-in leaves none unrevealed.
			draftItem.SetRevealed(revealed: true);
		}
	}

	public override void NewProviderAvailable(IProvider provider)
	{
		base.NewProviderAvailable(provider);
		provider.MapProvider(ref saveManager);
		provider.MapProvider(ref floatingRewardManager);
		// Pools for both effects are set up only when this provider actually supplies the VFX
		// manager.
		if (provider.MapProvider(ref gameVfxManager))
		{
			gameVfxManager.SetupVfxPool(itemRevealFX.gameObject, null, 1u, 1u);
			gameVfxManager.SetupVfxPool(itemFocusFX.gameObject, null, 1u, 1u);
		}
	}

	public override void ProviderRemoved(IProvider removeProvider)
	{
		base.ProviderRemoved(removeProvider);
		removeProvider.UnmapProvider(ref saveManager);
		removeProvider.UnmapProvider(ref floatingRewardManager);
		removeProvider.UnmapProvider(ref gameVfxManager);
	}

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		switch (triggeredMappingID)
		{
		case InputManager.Controls.Cheat:
		case InputManager.Controls.Settings:
		case InputManager.Controls.Escape:
			screenManager.HandleCommonInputs(triggeredMappingID);
			break;
		case InputManager.Controls.Submit:
			if (!animatingIn)
			{
				IDraftableUI submittedItem = triggeredUI?.component.GetComponentInParent<IDraftableUI>();
				if (submittedItem != null)
				{
					ChooseItem(submittedItem);
				}
			}
			break;
		case InputManager.Controls.PointerEnter:
			if (!animatingIn)
			{
				IDraftableUI enteredItem = triggeredUI?.component.GetComponentInParent<IDraftableUI>();
				if (enteredItem != null)
				{
					UpdateFocusedItem(enteredItem);
				}
			}
			break;
		case InputManager.Controls.PointerExit:
			if (!animatingIn)
			{
				IDraftableUI exitedItem = triggeredUI?.component.GetComponentInParent<IDraftableUI>();
				if (exitedItem != null)
				{
					// Leaving an item clears focus entirely rather than moving it to another item.
					UpdateFocusedItem(null);
				}
			}
			break;
		}
		// Checked after the switch for every control; a trigger on the skip button goes through
		// ChooseItem(null), which is the skip path. The input is always reported as handled.
		if (skipButton.TryTrigger(triggeredUI, triggeredMappingID))
		{
			ChooseItem(null);
		}
		return true;
	}

	protected virtual void UpdateFocusedItem(IDraftableUI item)
	{
		// Focusing the same item again does nothing; otherwise the old item scales back before the
		// new one scales up.
		if (item != previouslyFocusedItem)
		{
			ResetFocusedItem();
			if (item != null)
			{
				DoFocusTween(item.contentTransform, focused: true);
				previouslyFocusedItem = item;
			}
		}
	}

	protected virtual void ResetFocusedItem()
	{
		if (previouslyFocusedItem != null)
		{
			DoFocusTween(previouslyFocusedItem.contentTransform, focused: false);
			previouslyFocusedItem = null;
		}
	}

	public static Tween DoFocusTween(Transform target, bool focused)
	{
		float to = 1f;
		if (focused)
		{
			// The focused scale is 1.2 with large UI scale, else 1.08; unfocused returns to 1,
			// each over 0.02 seconds.
			to = (PreferencesManager.Instance.UseLargeUIScale() ? 1.2f : 1.08f);
		}
		return target.DOScale(to, 0.02f).SetEase(Ease.InOutQuad);
	}
}
