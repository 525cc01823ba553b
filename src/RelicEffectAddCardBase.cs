/*
 * Base for relic effects that draw cards from a pool read in Initialize; it also supplies tooltip
 * previews of the cards the effect can generate. The preview data and state lists are built on
 * first request and reused after that. Subclasses set getAllCardsInPool to choose between listing
 * the whole pool and listing a single fixed card.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class RelicEffectAddCardBase : RelicEffectBase, ICardGeneratingRelicEffect
{
	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		this.cardPool = relicEffectData.GetParamCardPool();
	}

	public List<CardData> GetGeneratedCardDataForTooltip()
	{
		if (this.generatedTooltipCardDataList != null)
		{
			return this.generatedTooltipCardDataList;
		}
		this.generatedTooltipCardDataList = new List<CardData>();
		if (this.getAllCardsInPool)
		{
			// Duplicates are dropped, so a pool of A, A, B lists A and B.
			for (int i = 0; i < this.cardPool.GetNumCards(); i++)
			{
				CardData cardAtIndex = this.cardPool.GetCardAtIndex(i);
				if (!this.generatedTooltipCardDataList.Contains(cardAtIndex))
				{
					this.generatedTooltipCardDataList.Add(cardAtIndex);
				}
			}
		}
		else if (this.cardPool.GetNumCards() == 1)
		{
			// Without getAllCardsInPool, a card is listed only when the pool holds exactly one;
			// two or more cards leave the list empty.
			this.generatedTooltipCardDataList.Add(this.cardPool.GetCardAtIndex(0));
		}
		return this.generatedTooltipCardDataList;
	}

	public List<CardState> GetGeneratedCardStateForTooltip(out bool showTitle)
	{
		// showTitle is set on every call, even when the cached list is returned.
		showTitle = !this.getAllCardsInPool;
		if (this.generatedTooltipCardStateList != null)
		{
			return this.generatedTooltipCardStateList;
		}
		List<CardData> generatedCardDataForTooltip = this.GetGeneratedCardDataForTooltip();
		this.generatedTooltipCardStateList = new List<CardState>(generatedCardDataForTooltip.Count);
		foreach (CardData data in generatedCardDataForTooltip)
		{
			// The preview states are built without a relic or save manager.
			this.generatedTooltipCardStateList.Add(new CardState(data, (RelicManager)null, (SaveManager)null, true));
		}
		return this.generatedTooltipCardStateList;
	}

	protected CardPool cardPool;

	protected bool getAllCardsInPool;

	private List<CardData> generatedTooltipCardDataList;

	private List<CardState> generatedTooltipCardStateList;
}
