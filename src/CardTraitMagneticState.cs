/*
 * When a hand is drawn, draws this card unless the hand already holds it, and returns how many
 * cards that drew: 0 or 1. IgnoreDraw returns true.
 */
using System.Collections.Generic;

public sealed class CardTraitMagneticState : CardTraitState
{
	public override int OnDrawingHand(CardState thisCard, CardManager cardManager, PlayerManager playerManager, MonsterManager monsterManager)
	{
		List<CardState> hand = cardManager.GetHand();
		if (hand != null && hand.Contains(thisCard))
		{
			return 0;
		}
		if (!cardManager.DrawSpecificCard(thisCard))
		{
			return 0;
		}
		return 1;
	}

	public override bool IgnoreDraw()
	{
		return true;
	}

	public override string GetCardText()
	{
		return LocalizeTraitKey("CardTraitMagneticState_CardText");
	}
}
