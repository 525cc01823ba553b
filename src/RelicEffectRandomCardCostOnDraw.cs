/*
 * When a non-champion card is drawn, rolls a new cost with the rewards RNG and applies the
 * difference as a temporary upgrade that is removed on discard. An existing discount carries over
 * onto the rolled cost, and a card whose upgrades already reduce its cost by more than 90 becomes
 * free. The method returns true for every non-null, non-champion card, even when the cost stays
 * the same.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class RelicEffectRandomCardCostOnDraw : RelicEffectBase, ICardDrawnRelicEffect
{
	private RelicEffectData _relicEffectData;

	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		_relicEffectData = relicEffectData;
	}

	public bool OnCardDrawn(CardDrawnRelicEffectParams relicEffectParams)
	{
		CardState cardState = relicEffectParams.cardState;
		if (cardState != null && !cardState.IsChampionCard())
		{
			int costWithoutAnyModifications = cardState.GetCostWithoutAnyModifications();
			int cost = cardState.GetCost(relicEffectParams.cardStatistics, relicEffectParams.monsterManager, relicEffectParams.heroManager);
			int costDifference = cost - costWithoutAnyModifications;
			int newCost = 0;
			if (_relicEffectData.GetParamBool())
			{
				// With the bool set, rolls at or above the max wrap around: with a max of 3, a
				// roll of 3 becomes 1 and a roll of 4 becomes 2.
				newCost = RandomManager.Range(_relicEffectData.GetParamMinInt(), _relicEffectData.GetParamMaxInt() + 2, RngId.Rewards);
				if (newCost >= _relicEffectData.GetParamMaxInt())
				{
					newCost = 1 + (newCost - _relicEffectData.GetParamMaxInt());
				}
			}
			else
			{
				newCost = RandomManager.Range(_relicEffectData.GetParamMinInt(), _relicEffectData.GetParamMaxInt(), RngId.Rewards);
			}
			int totalCostReduction = 0;
			List<CardUpgradeState> temporaryUpgrades = cardState.GetTemporaryCardStateModifiers().GetCardUpgrades();
			foreach (CardUpgradeState temporaryUpgrade in temporaryUpgrades)
			{
				totalCostReduction += temporaryUpgrade.GetCostReduction();
			}
			List<CardUpgradeState> permanentUpgrades = cardState.GetCardStateModifiers().GetCardUpgrades();
			foreach (CardUpgradeState permanentUpgrade in permanentUpgrades)
			{
				totalCostReduction += permanentUpgrade.GetCostReduction();
			}
			if (totalCostReduction > 90)
			{
				newCost = 0;
			}
			else if (costDifference < 0)
			{
				// A card costing 1 against a base of 3 carries its -2 onto the roll, so a roll of
				// 2 gives 0; an added cost is not carried over.
				newCost = Mathf.Max(newCost + costDifference, 0);
			}
			if (newCost != cost)
			{
				CardUpgradeState cardUpgradeState = new CardUpgradeState();
				cardUpgradeState.Setup();
				// A cost of 2 and a new cost of 0 give a reduction of 2, while a higher new cost
				// gives a negative reduction.
				cardUpgradeState.SetCostReduction(cost - newCost);
				cardUpgradeState.SetRemoveOnDiscard(setRemoveOnDiscard: true);
				cardState.GetTemporaryCardStateModifiers().AddUpgrade(cardUpgradeState);
				cardState.UpdateCardBodyText();
			}
			return true;
		}
		return false;
	}
}
