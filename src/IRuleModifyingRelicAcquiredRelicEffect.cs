/*
 * Relic effect called on relic acquisition with rule-modifying parameters.
 */
using UnityEngine;

public interface IRuleModifyingRelicAcquiredRelicEffect : IRelicEffect
{
    void OnRelicAcquired(RuleModifyingRelicAcquiredRelicEffectParams relicEffectParams);
}
