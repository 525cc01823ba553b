/// <summary>
/// Shared relic parameters plus the CardManager discard details for discard effects.
/// </summary>
public sealed class CardDiscardedRelicEffectParams : RelicEffectParams
{
	public CardManager.DiscardCardParams discardCardParams;

	public CardDiscardedRelicEffectParams(RelicEffectParams relicParams)
		: base(relicParams)
	{
	}
}
