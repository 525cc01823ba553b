using System.Collections;
using LansaLix;

/// <summary>
/// The card removes itself from the deck for the rest of the run once it is played. Discarding it
/// unplayed keeps it. Where the card also has the exhaust trait, self-purge wins (see
/// CardState.RefreshCombinedCardTraits).
/// </summary>
public sealed class CardTraitSelfPurge : CardTraitState
{
	public override IEnumerator OnCardDiscarded(CardManager.DiscardCardParams discardCardParams, CardManager cardManager, RelicManager relicManager, CombatManager combatManager, RoomManager roomManager, SaveManager saveManager)
	{
		if (discardCardParams.wasPlayed)
		{
			// Takes the card out of the run deck and the combat piles, and runs the on-purge relic
			// effects.
			yield return cardManager.PurgeCard(discardCardParams.discardCard);
		}
	}

	public override string GetCardText()
	{
		return LocalizeTraitKey("CardTraitSelfPurge_CardText");
	}
}
