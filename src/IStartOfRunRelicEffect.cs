/*
 * Relic effect applied at run start as a plain void call.
 */
using UnityEngine;

public interface IStartOfRunRelicEffect : IRelicEffect
{
    void ApplyEffect(RelicEffectParams relicEffectParams);
}
