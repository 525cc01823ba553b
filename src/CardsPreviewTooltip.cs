/*
 * Shows a tooltip with a preview view for each card and can place it at a target. The views are
 * rebuilt only when the card list differs from the one already shown.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CardsPreviewTooltip : PreviewTooltip
{
	[SerializeField] private LayoutGroup cardLayout;
	
	private List<CardData> shownCards = new List<CardData>();

	public void Show(List<CardData> cards, SaveManager saveManager, RectTransform target = null)
	{
		gameObject.SetActive(true);
		
		// The same cards in the same order reuse the existing views; Hide empties the cache, so
		// the next Show always rebuilds.
		if (!shownCards.SequenceEqual(cards))
		{
			var cardPreviews = cards
				.Select(cardData => new RewardDetailsUI.RewardPreviewData()
				{
					previewType = StoryChoiceData.PreviewType.Card,
					dataKey = cardData.GetAssetKey(),
					saveManager = saveManager,
				})
				.ToList();
				
				
			cardLayout.PopulateViewList<RewardDetailsUI.RewardPreviewData, RewardDetailsUI>(cardPreviews);
			
			shownCards.Clear();
			shownCards.AddRange(cards);
		}

		if (target != null)
			Place(target);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
		
		shownCards.Clear();
	}
}
