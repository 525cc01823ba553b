/*
 * Character event callbacks. Added, removed and no-heroes-left run as coroutines, while status
 * effect application is a plain call.
 */
using System.Collections;

public interface ICharacterNotifications
{
	IEnumerator CharacterAdded(CharacterState character, CardState fromCard);

	IEnumerator CharacterRemoved(CharacterState character, SpawnPoint usedPoint);

	void CharacterStatusEffectApplied(CharacterState character, StatusEffectState statusEffect, bool spawnEffect);

	IEnumerator NoMoreHeroes();
}
