/*
 * Relic effect with a bool test and a coroutine, taking end-of-turn parameters.
 */
using System.Collections;

public interface IEndOfTurnRelicEffect : IRelicEffect
{
	bool TestEffect(EndOfTurnRelicEffectParams relicEffectParams);

	IEnumerator ApplyEffect(EndOfTurnRelicEffectParams relicEffectParams);
}
