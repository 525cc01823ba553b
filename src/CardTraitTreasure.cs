/*
 * Trait that replays a discarded spell card as a discard and then waits for the effects queue to
 * finish. Non-spells are only logged, and some discards are skipped.
 */
using System.Collections;
using LansaLix.Loading;
using UnityEngine;

public sealed class CardTraitTreasure : CardTraitState
{
	public override IEnumerator OnCardDiscarded(CardManager.DiscardCardParams discardCardParams, CardManager cardManager, RelicManager relicManager, CombatManager combatManager, RoomManager roomManager, SaveManager saveManager)
	{
		var card = discardCardParams.discardCard;
		if (card.GetCardType() != CardType.Spell)
		{
			LansaLix.Logging.Log.Warning(LansaLix.Logging.LogGroups.Gameplay,
					$"Preventing triggering of {nameof(CardTraitTreasure)} on '{card.GetTitle()}', this trait is supported for spell cards only.");
			yield break;
		}

		// Because && binds first, this stops when the card was played without being triggered by a
		// card, or when the whole hand was discarded.
		if (discardCardParams.wasPlayed && !discardCardParams.triggeredByCard || discardCardParams.handDiscarded)
		{
			yield break;
		}

		cardManager.PlayAnyCard(card, discardCard: true);
		// Processing the queue here resolves the replayed card's effects before this coroutine
		// ends.
		yield return combatManager.ManuallyProcessEffectsQueue();
	}

	public override string GetCardText()
	{
		return LocalizeTraitKey("CardTraitTreasure_CardText");
	}
}
