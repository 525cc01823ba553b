/// <summary>
/// Shared relic parameters plus an outDiscardHand flag that is set to true rather than the bool
/// default.
/// </summary>
public sealed class EndTurnPreHandDiscardRelicEffectParams : RelicEffectParams
{
	public bool outDiscardHand = true;

	public EndTurnPreHandDiscardRelicEffectParams(RelicEffectParams relicParams)
		: base(relicParams)
	{
	}
}
