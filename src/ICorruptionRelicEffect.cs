/*
 * Relic effect run as a coroutine when corruption is added.
 */
using System.Collections;

public interface ICorruptionRelicEffect : IRelicEffect
{
	IEnumerator ApplyCorruptionAddedEffect(CorruptionRelicEffectParams relicEffectParams);
}
