/*
 * Relic effect with a bool test and a coroutine for when a card is played.
 */
using System.Collections;

public interface ICardPlayedRelicEffect : IRelicEffect
{
	bool TestCardPlayed(CardPlayedRelicEffectParams relicEffectParams);

	IEnumerator OnCardPlayed(CardPlayedRelicEffectParams relicEffectParams);
}
