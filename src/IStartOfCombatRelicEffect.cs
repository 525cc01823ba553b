/*
 * Relic effect at combat start, with a bool test and an IEnumerator apply.
 */
using UnityEngine;
using System.Collections;

public interface IStartOfCombatRelicEffect : IRelicEffect
{
    bool TestEffect(RelicEffectParams relicEffectParams);
    IEnumerator ApplyEffect(RelicEffectParams relicEffectParams);
}
