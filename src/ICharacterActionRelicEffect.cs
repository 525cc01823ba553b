/*
 * Relic effect for character triggers: a bool test, a coroutine that applies it, and a flag for
 * whether notifications may show.
 */
using System.Collections;

public interface ICharacterActionRelicEffect : IRelicEffect
{
	bool CanShowNotifications { get; }

	bool TestCharacterTriggerEffect(CharacterTriggerRelicEffectParams relicEffectParams);

	IEnumerator ApplyCharacterTriggerEffect(CharacterTriggerRelicEffectParams relicEffectParams);
}
