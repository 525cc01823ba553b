/*
 * Pays gold when a character of a chosen team fires a chosen trigger while carrying every listed
 * status effect. Initialize copies only the status IDs out of the parameter data.
 * TestCharacterTriggerEffect checks the trigger, the team and the statuses, and for death also
 * checks that the character is no longer alive. ApplyCharacterTriggerEffect plays the relic's VFX
 * on the character, adds the gold and notifies.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LansaLix;

public sealed class RelicEffectGoldOnTrigger : RelicEffectBase, ICharacterActionRelicEffect
{
    int goldAmount;
    CharacterTriggerData.Trigger trigger;
    Team.Type sourceTeam;
    /// <summary>
    /// These are status IDs the character must all have; an empty list adds no requirement.
    /// </summary>
    List<string> statusEffects;

    public override void Initialize(RelicState relicState, RelicData srcRelicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, srcRelicData, relicEffectData);
        this.goldAmount = relicEffectData.GetParamInt();
        this.trigger = relicEffectData.GetParamTrigger();
        this.sourceTeam = relicEffectData.GetParamSourceTeam();
        this.statusEffects = new List<string>();
        var e = relicEffectData.GetParamStatusEffects();
        foreach (var effect in e)
        {
            statusEffects.Add(effect.statusId);
        }
    }

    public bool TestCharacterTriggerEffect(CharacterTriggerRelicEffectParams relicEffectParams)
    {
        // Both the trigger and the team must equal the configured values exactly.
        if (relicEffectParams.trigger == this.trigger && relicEffectParams.characterState.GetTeamType() == this.sourceTeam)
        {
            // Must have all tracked status effects to trigger the effect
            foreach (string state in statusEffects)
            {
                // A single missing status rejects the trigger.
                if (!relicEffectParams.characterState.HasStatusEffect(state))
                {
                    return false;
                }
            }
            // Death is special because we test this effect before we process the character's death
            if (trigger == CharacterTriggerData.Trigger.OnDeath && relicEffectParams.characterState.IsAlive)
            {
                return false;
            }
            return true;
        }
        return false;
    }

    public IEnumerator ApplyCharacterTriggerEffect(CharacterTriggerRelicEffectParams relicEffectParams)
    {
        CharacterState characterState = relicEffectParams.characterState;
        // The null-conditional skips the VFX when the params carry no character.
        characterState?.GetCharacterUI().ShowEffectVFX(characterState, _srcRelicEffectData.GetAppliedVfx());

        // The gold change is applied before the trigger is reported.
        relicEffectParams.saveManager.AdjustGold(goldAmount, true);
        NotifyRelicTriggered(relicEffectParams.relicManager, relicEffectParams.characterState);
        yield break;
    }
}
