/*
 * Relic effect with a bool test and a coroutine, both taking end-of-turn parameters.
 */
using System.Collections;

public interface IEndOfCombatRelicEffect : IRelicEffect
{
	bool TestEffect(EndOfTurnRelicEffectParams relicEffectParams);

	IEnumerator ApplyEffect(EndOfTurnRelicEffectParams relicEffectParams);
}
