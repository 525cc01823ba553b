/*
 * Relic effect with a bool test and a coroutine, both taking character parameters.
 */
using System.Collections;

public interface IFloorRearrangeRelicEffect : IRelicEffect
{
	bool TestEffect(CharacterRelicEffectParams relicEffectParams);

	IEnumerator ApplyEffect(CharacterRelicEffectParams relicEffectParams);
}
