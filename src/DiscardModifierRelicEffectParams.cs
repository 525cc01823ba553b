/// <summary>
/// Discard-modifier parameters: the played card, whether a card caused the trigger, and that card.
/// </summary>
public sealed class DiscardModifierRelicEffectParams : RelicEffectParams
{
	public CardState playedCard;

	public bool triggeredByCard;

	public CardState triggeredCard;

	public DiscardModifierRelicEffectParams(RelicEffectParams relicParams)
		: base(relicParams)
	{
	}
}
