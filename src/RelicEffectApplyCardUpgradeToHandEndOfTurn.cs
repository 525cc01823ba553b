/*
 * At end of turn, while the params' room is index 0 and not in preview mode, gives each hand card
 * that carries all the configured traits a newly set-up temporary upgrade. For each such card it
 * plays the upgrade animation, rebuilds the body text, refreshes the card and records one relic
 * trigger.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class RelicEffectApplyCardUpgradeToHandEndOfTurn : RelicEffectBase, IEndOfTurnRelicEffect, IRelicEffect
{
	private List<CardTraitData> triggerOnTraits;

	private CardUpgradeData cardUpgradeData;

	private bool removeOnDiscard;

	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		triggerOnTraits = relicEffectData.GetTraits();
		cardUpgradeData = relicEffectData.GetParamCardUpgradeData();
		removeOnDiscard = relicEffectData.GetParamBool();
	}

	public bool TestEffect(EndOfTurnRelicEffectParams relicEffectParams)
	{
		return true;
	}

	public IEnumerator ApplyEffect(EndOfTurnRelicEffectParams relicEffectParams)
	{
		if (relicEffectParams.roomState.GetRoomIndex() != 0 || relicEffectParams.saveManager.PreviewMode)
		{
			yield break;
		}
		foreach (CardState card in relicEffectParams.cardManager.GetHand())
		{
			// Counts the configured traits the card has, and the inner break counts each one once
			// even if the card holds it twice. With traits [A, B], a card with only A counts 1,
			// not 2, and is skipped. An empty trait list gives 0 == 0, so every card qualifies.
			int traitsFound = 0;
			foreach (CardTraitData trait in triggerOnTraits)
			{
				foreach (CardTraitState cardTrait in card.GetTraitStates())
				{
					if (cardTrait.GetTraitStateName() == trait.GetTraitStateName())
					{
						traitsFound++;
						break;
					}
				}
			}
			if (traitsFound != triggerOnTraits.Count)
			{
				continue;
			}

			CardStateModifiers temporaryCardStateModifiers = card.GetTemporaryCardStateModifiers();
			// Each card gets its own upgrade state, so its temporary upgrade and remove-on-discard
			// flag are set up apart from every other card's.
			CardUpgradeState cardUpgradeState = new CardUpgradeState();
			cardUpgradeState.Setup(cardUpgradeData);
			cardUpgradeState.SetRemoveOnDiscard(removeOnDiscard);

			CardAnimator.CardUpgradeAnimationInfo obj = new CardAnimator.CardUpgradeAnimationInfo(card, cardUpgradeState, CardPile.None, CardPile.DeckPileTop);
			CardAnimator.DoAddRecentCardUpgrade.Dispatch(obj);
			temporaryCardStateModifiers.AddUpgrade(cardUpgradeState, null);
			card.UpdateCardBodyText(null);
			relicEffectParams.cardManager?.RefreshCardInHand(card);
			NotifyRelicTriggered(relicEffectParams.relicManager);
		}
	}
}
