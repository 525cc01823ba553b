/*
 * Relic effect run as a coroutine when a card is purged.
 */
using System.Collections;

public interface IOnPurgeRelicEffect : IRelicEffect
{
	IEnumerator OnCardPurged(CardPurgedRelicEffectParams relicEffectParams);
}
