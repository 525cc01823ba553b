/// <summary>
/// Draws its own card before the opening hand is dealt; apart from that it only supplies localized
/// text.
/// </summary>
public sealed class CardTraitIntrinsicState : CardTraitState
{
	public override void OnPreOpeningHand(CardState thisCard, CardManager cardManager, PlayerManager playerManager)
	{
		cardManager.DrawSpecificCard(thisCard);
	}

	public override string GetCardText()
	{
		return LocalizeTraitKey("CardTraitIntrinsicState_CardText");
	}
}
