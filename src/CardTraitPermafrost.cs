using LansaLix;

/// <summary>
/// A lasting freeze: like CardTraitFreeze the card stays in hand at the end of the turn, but the
/// trait is not dropped when the card is played.
/// </summary>
public sealed class CardTraitPermafrost : CardTraitState
{
	public override void OnTraitAdded(CardState cardState, CardManager cardManager)
	{
		cardManager.ShowHandCardVFX(cardState, HandUI.HandVFX.Freeze);
	}

	public override bool GetIsDiscardable()
	{
		return false;
	}

	public override string GetCardText()
	{
		return LocalizeTraitKey("CardTraitPermafrost_CardText");
	}
}
