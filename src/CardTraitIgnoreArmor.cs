/// <summary>
/// Supplies only the localized card text for this armor-ignoring trait.
/// </summary>
public sealed class CardTraitIgnoreArmor : CardTraitState
{
	public override string GetCardText()
	{
		return LocalizeTraitKey("CardTraitIgnoreArmor_CardText");
	}
}
