/*
 * Relic effect called with relic parameters on relic acquisition.
 */
using UnityEngine;

public interface IRelicAcquireRelicEffect : IRelicEffect
{
    void OnRelicAcquired(RelicEffectParams relicEffectParams);
}
