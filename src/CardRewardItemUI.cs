/*
 * Shows a card reward in a reward list and fades it out once claimed. Card data comes either from
 * the reward state in Refresh or directly through Set. Both paths store it in cardData and call
 * RefreshCard, which hides the card view when there is no card and otherwise redraws it in screen
 * state with no relic manager.
 */
using UnityEngine;
using DG.Tweening;

public class CardRewardItemUI : RewardItemUIBase, IDataView<CardData>
{
	[SerializeField]
	public CardUI cardUI;
	[SerializeField]
	public CanvasGroup canvasGroup;

	private CardData cardData;

	private void OnDestroy()
	{
		// Stops any fade still running on the canvas group when the object is destroyed.
		canvasGroup.DOKill();
	}

	protected override void Refresh()
	{
		base.Refresh();
		// No reward state, or a reward that is not a CardRewardData, gives null, so RefreshCard
		// hides the card.
		cardData = (rewardState?.RewardData as CardRewardData)?.GetCardData();
		RefreshCard();
	}

	public void Set(CardData data, int index)
	{
		if (data == null)
		{
			Clear();
			return;
		}

		gameObject.SetActive(true);
		cardData = data;
		RefreshCard();
		// Set always starts the item unclaimed at full alpha, with no fade.
		ShowAsClaimed(false, true);
	}
	
	public void SetupCardUI()
	{
		if (cardUI != null)
		{
			RefreshCard();
		}
	}

	public override void ShowAsClaimed(bool claimed, bool instantly = false)
	{
		base.ShowAsClaimed(claimed, instantly);
		if (canvasGroup)
		{
			// Claimed fades to alpha 0 and unclaimed returns to 1, over 0.5 seconds unless
			// instantly is true.
			float targetAlpha = (claimed ? 0.0f : 1.0f);
			if (instantly)
			{
				canvasGroup.alpha = targetAlpha;
			}
			else
			{
				canvasGroup.DOFade(targetAlpha, 0.5f);
			}
		}
	}

	protected void RefreshCard()
	{
		cardUI.gameObject.SetActive(cardData != null);

		if (cardData != null)
		{
			cardUI.SetUIState(CardUI.CardUIState.Screen);
            RelicManager relicManager = null;
            cardUI.ApplyStateToUI(new CardState(cardData, relicManager), null, null, null, null, null, CardUI.MasteryType.None, cleanupTweens: true, null, null);
		}
	}
}
