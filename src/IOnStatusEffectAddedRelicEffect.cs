/*
 * Relic effect hooks for a status effect being added or removed. Adding is split into a multiplier
 * step and an adder step. Each step has a query that returns a stack count for a given character.
 */
using UnityEngine;

public interface IOnStatusEffectAddedRelicEffect : IRelicEffect
{
    void OnStatusEffectAddedApplyMultiplier(OnStatusEffectAddedRelicEffectParams relicEffectParams);
    void OnStatusEffectAddedApplyAdder(OnStatusEffectAddedRelicEffectParams relicEffectParams);
    void OnStatusEffectRemoved(OnStatusEffectAddedRelicEffectParams relicEffectParams);

    int GetModifiedStatusEffectStacksFromMultiplier(StatusEffectStackData statusEffectStackData, CharacterState onCharacter);
    int GetStatusEffectStacksToAdd(StatusEffectStackData statusEffectStackData, CharacterState onCharacter);
}
