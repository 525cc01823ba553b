/*
 * Trait that always refuses play from hand and from play with the Unplayable selection error, and
 * supplies its card text.
 */
using LansaLix.Loading;
using UnityEngine;

public sealed class CardTraitUnplayable : CardTraitState
{
	public override bool GetIsPlayableFromHand(CardManager cardManager, RoomManager roomManager, out CardSelectionBehaviour.SelectionError selectionError)
	{
		selectionError = CardSelectionBehaviour.SelectionError.Unplayable;
		return false;
	}

	public override bool GetIsPlayableFromPlay(CardManager cardManager, RoomManager roomManager, out CardSelectionBehaviour.SelectionError selectionError)
	{
		selectionError = CardSelectionBehaviour.SelectionError.Unplayable;
		return false;
	}

	public override string GetCardText()
	{
		return LocalizeTraitKey("CardTraitUnplayable_CardText");
	}
}
