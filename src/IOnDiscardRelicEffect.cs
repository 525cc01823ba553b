/*
 * Relic effect with a bool test and a coroutine, both taking card-discarded parameters.
 */
using System.Collections;

public interface IOnDiscardRelicEffect : IRelicEffect
{
	bool TestOnCardDiscarded(CardDiscardedRelicEffectParams relicEffectParams);

	IEnumerator OnCardDiscarded(CardDiscardedRelicEffectParams relicEffectParams);
}
