/*
 * Scales status effect stacks by an integer percentage read from the effect's parameters, so 150
 * means ×1.5. It can also run in preview mode and shows no notifications.
 */
using UnityEngine;

public sealed class RelicEffectAddStatusEffectMultiplier: RelicEffectBase, IOnStatusEffectAddedRelicEffect, IStatusEffectRelicEffect
{
    int multiplier;
    public override bool CanApplyInPreviewMode => true;
    public override bool CanShowNotifications => false;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);

        multiplier = relicEffectData.GetParamInt();
    }

    public void OnStatusEffectAddedApplyMultiplier(OnStatusEffectAddedRelicEffectParams relicEffectParams)
    {
        // Only notifies here; the scaling itself happens in
        // GetModifiedStatusEffectStacksFromMultiplier.
        NotifyRelicTriggered(relicEffectParams.relicManager, relicEffectParams.characterState);
    }

    public void OnStatusEffectAddedApplyAdder(OnStatusEffectAddedRelicEffectParams relicEffectParams)
    {}

    public void OnStatusEffectRemoved(OnStatusEffectAddedRelicEffectParams relicEffectParams)
    {
        // Removal adjustments apply only when the change came from CardEffectEnchant.
        if (relicEffectParams.fromEffectType != typeof(CardEffectEnchant))
        {
            return;
        }

        // The product is truncated and then turned into a delta. With 5 stacks at 200, (int)10
        // minus 5 gives +5, so stacksAdded becomes 10.
        int changeInStacks = (int)(relicEffectParams.stacksAdded * (multiplier / 100f)) - relicEffectParams.stacksAdded;
        relicEffectParams.stacksAdded += changeInStacks;
        NotifyRelicTriggered(relicEffectParams.relicManager, relicEffectParams.characterState);
    }

    public int GetModifiedStatusEffectStacksFromMultiplier(StatusEffectStackData statusEffectStackData, CharacterState onCharacter)
    {        
        // With count 3 at 150, (int)4.5 is 4, so the delta is +1 and the result is 4; the result
        // is floored at 0.
        int changeInStacks = (int)(statusEffectStackData.count * (multiplier / 100f)) - statusEffectStackData.count;
        return Mathf.Max(statusEffectStackData.count + changeInStacks, 0);
    }

    public int GetStatusEffectStacksToAdd(StatusEffectStackData statusEffectStackData, CharacterState onCharacter)
    {        
        // Adds no flat stacks; this effect only multiplies.
        return 0;
    }

    public StatusEffectStackData[] GetStatusEffects()
    {
        return _srcRelicEffectData.GetParamStatusEffects();
    }
}
