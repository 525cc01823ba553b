/*
 * Relic effect tied to turn timing, with a bool test and an IEnumerator apply.
 */
using UnityEngine;
using System.Collections;

public interface ITurnTimingRelicEffect : IRelicEffect
{
    bool TestEffect(RelicEffectParams relicEffectParams);
    IEnumerator ApplyEffect(RelicEffectParams relicEffectParams);
}
