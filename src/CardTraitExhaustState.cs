/*
 * Exhausts a played card once its play count in this scenario reaches one plus the relic modifier.
 * On discard it records the card and moves it to standby with a condition delegate. That delegate
 * later picks the discard pile if the card can be drawn, and the exhausted pile otherwise.
 */
using System.Collections;
using LansaLix;

public sealed class CardTraitExhaustState : CardTraitState
{
	private CardState exhaustedCard;

	private RemoveFromStandByCondition condition;

	private bool isExhausted;

	public CardTraitExhaustState()
	{
		// The delegate is created once and bound to this instance, so it reads exhaustedCard at
		// the time it is invoked.
		condition = new RemoveFromStandByCondition(StandByCondition);
	}

	private CardPile StandByCondition()
	{
		if (exhaustedCard != null && exhaustedCard.CanBeDrawn())
		{
			return CardPile.DiscardPile;
		}
		return CardPile.ExhaustedPile;
	}

	public override IEnumerator OnCardDiscarded(CardManager.DiscardCardParams discardCardParams, CardManager cardManager, RelicManager relicManager, CombatManager combatManager, RoomManager roomManager, SaveManager saveManager)
	{
		if (discardCardParams.wasPlayed && GetShouldExhaust(discardCardParams.discardCard, relicManager))
		{
			isExhausted = true;
			exhaustedCard = discardCardParams.discardCard;
			cardManager.MoveToStandByPile(discardCardParams.discardCard, discardCardParams.wasPlayed, wasExhausted: true, condition, discardCardParams);
			yield return combatManager.TryExhaustIntroFtue();
		}
	}

	public override void OnTraitStateReset()
	{
		isExhausted = false;
	}

	public bool IsExhausted()
	{
		return isExhausted;
	}

	public bool WillExhaustOnNextPlay(CardState cardState, RelicManager relicManager)
	{
		return GetShouldExhaust(cardState, relicManager, lookAheadToNextPlay: true);
	}

	private bool GetShouldExhaust(CardState cardState, RelicManager relicManager, bool lookAheadToNextPlay = false)
	{
		// The base threshold is 1: with a modifier of 1, a card exhausts on its 2nd play. The
		// lookahead adds 1 to the count to ask whether the next play would exhaust it.
		int exhaustPlayCount = 1 + relicManager.GetPlayCountForExhaustModifier();
		int playCount = cardState.GetCurrentScenarioPlayCount();
		if (lookAheadToNextPlay)
		{
			playCount++;
		}
		return playCount >= exhaustPlayCount;
	}

	public override string GetCardText()
	{
		return LocalizeTraitKey("CardTraitExhaustState_CardText");
	}
}
