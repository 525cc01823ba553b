/*
 * Keeps a card from being discarded until it is played. Adding the trait shows the freeze effect
 * on the hand card, and playing the card removes the trait as a temporary one and refreshes the
 * text. The tooltip uses the freeze card effect's ID.
 */
using System.Collections;
using LansaLix;

public sealed class CardTraitFreeze : CardTraitState
{
	public override void OnTraitAdded(CardState cardState, CardManager cardManager)
	{
		cardManager.ShowHandCardVFX(cardState, HandUI.HandVFX.Freeze);
	}

	public override IEnumerator OnCardPlayed(CardState cardState, CardManager cardManager, RoomManager roomManager)
	{
		cardState.RemoveTemporaryTrait(this);
		cardState.UpdateCardBodyText();
		yield break;
	}

	public override bool GetIsDiscardable()
	{
		return false;
	}

	public override string GetCardText()
	{
		return LocalizeTraitKey("CardTraitFreeze_CardText");
	}

	public override string GetCardTooltipId()
	{
		return "CardEffectFreezeCard";
	}
}
