/// <summary>
/// Shared relic parameters plus the CardState of a card after its discard.
/// </summary>
public sealed class CardPostDiscardRelicEffectParams : RelicEffectParams
{
	public CardState cardState;

	public CardPostDiscardRelicEffectParams(RelicEffectParams relicParams)
		: base(relicParams)
	{
	}
}
