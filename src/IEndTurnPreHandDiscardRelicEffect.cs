/*
 * Relic effect with a bool test and a coroutine, each taking the pre-hand-discard parameter type.
 */
using System.Collections;

public interface IEndTurnPreHandDiscardRelicEffect : IRelicEffect
{
	bool TestEffect(EndTurnPreHandDiscardRelicEffectParams relicEffectParams);

	IEnumerator ApplyEffect(EndTurnPreHandDiscardRelicEffectParams relicEffectParams);
}
