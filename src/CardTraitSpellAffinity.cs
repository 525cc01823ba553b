/*
 * Trait that lets a card be played only while every card in hand is a spell, and applies the same
 * check when playing from play.
 */
using LansaLix.Loading;
using UnityEngine;

public sealed class CardTraitSpellAffinity : CardTraitState
{
	public override bool GetIsPlayableFromHand(CardManager cardManager, RoomManager roomManager, out CardSelectionBehaviour.SelectionError selectionError)
	{
		// A single non-spell in hand blocks the play with the SpellAffinity error, while an empty
		// hand passes.
		foreach (CardState card in cardManager.GetHand())
		{
			if (card.GetCardType() != CardType.Spell)
			{
				selectionError = CardSelectionBehaviour.SelectionError.SpellAffinity;
				return false;
			}
		}

		selectionError = CardSelectionBehaviour.SelectionError.None;
		return true;
	}

	public override bool GetIsPlayableFromPlay(CardManager cardManager, RoomManager roomManager, out CardSelectionBehaviour.SelectionError selectionError)
	{
		return GetIsPlayableFromHand(cardManager, roomManager, out selectionError);
	}

	public override string GetCardText()
	{
		return LocalizeTraitKey("CardTraitSpellAffinity_CardText");
	}
}
