/// <summary>
/// Shared relic parameters plus the CardState for card-added-to-hand effects.
/// </summary>
public sealed class CardAddedToHandRelicEffectParams : RelicEffectParams
{
	public CardState cardState;

	public CardAddedToHandRelicEffectParams(RelicEffectParams relicParams)
		: base(relicParams)
	{
	}
}
