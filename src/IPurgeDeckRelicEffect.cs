/*
 * Relic effect that acts on the starter deck, given relic effect parameters.
 */
using UnityEngine;

public interface IPurgeDeckRelicEffect : IRelicEffect
{
    void PurgeStarterDeck(RelicEffectParams relicEffectParams);
}
