/*
 * Relic effect that, at the start of the player turn after drawing, puts one card from its pool
 * into the hand with a temporary upgrade. TestEffect picks the card and must run before
 * ApplyEffect, which adds that card and waits for the card piles to report a change.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using UnityEngine;

public sealed class RelicEffectAddBattleCardToHand : RelicEffectAddCardBase, IStartOfPlayerTurnAfterDrawRelicEffect, ITurnTimingRelicEffect, IRelicEffect
{
	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		this.cardUpgradeData = relicEffectData.GetParamCardUpgradeData();
	}

	public bool TestEffect(RelicEffectParams relicEffectParams)
	{
		this.cardToAdd = null;
		if (this.cardPool != null)
		{
			// The pick uses the battle random stream and happens here, not in ApplyEffect; with no
			// pool, cardToAdd stays null and ApplyEffect does nothing, yet the test still passes.
			this.cardToAdd = this.cardPool.GetRandomChoice(RngId.Battle);
		}
		return true;
	}

	public IEnumerator ApplyEffect(RelicEffectParams relicEffectParams)
	{
		if (this.cardToAdd)
		{
			CardManager manager = relicEffectParams.cardManager;
			bool pileUpdated = false;
			manager.cardPilesChangedSignal.AddOnce(delegate(CardManager.CardPileInformation _)
			{
				// This one-shot listener releases the wait below once the piles change.
				pileUpdated = true;
			});
			CardManager.AddCardUpgradingInfo addCardUpgradingInfo = new CardManager.AddCardUpgradingInfo();
			if (this.cardUpgradeData != null)
			{
				addCardUpgradingInfo.upgradeDatas.Add(this.cardUpgradeData);
			}
			addCardUpgradingInfo.tempCardUpgrade = true;
			addCardUpgradingInfo.upgradingCardSource = null;
			if (manager.AddCard(this.cardToAdd, CardPile.HandPile, 1, 1, true, false, addCardUpgradingInfo) == null)
			{
				// A null result from AddCard sets the flag directly, so the wait below ends
				// without a pile change.
				pileUpdated = true;
			}
			yield return new WaitUntil(() => pileUpdated);
		}
		yield break;
	}

	private CardData cardToAdd;

	private CardUpgradeData cardUpgradeData;
}
