/// <summary>
/// Discard relic effect that adds a bool pre-discard test on the card-discarded parameters.
/// </summary>
public interface IOnDiscardRandomRelicEffect : IOnDiscardRelicEffect, IRelicEffect
{
	bool TestOnPlayCardPreDiscard(CardDiscardedRelicEffectParams relicEffectParams);
}
