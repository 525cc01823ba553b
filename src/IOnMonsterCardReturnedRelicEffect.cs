/*
 * Relic effect run as a coroutine when a monster card is returned.
 */
using System.Collections;

public interface IOnMonsterCardReturnedRelicEffect : IRelicEffect
{
	IEnumerator OnMonsterCardReturned(OnMonsterCardReturnedRelicEffectParams relicEffectParams);
}
