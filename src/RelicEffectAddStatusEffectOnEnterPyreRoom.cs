/*
 * On a character's PostAscension trigger inside a pyre room, gives that character one status
 * picked at random from the configured list. Destroyed and untouchable characters are skipped, and
 * a boolean parameter can also exclude minibosses and outer train bosses. Notifications are off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class RelicEffectAddStatusEffectOnEnterPyreRoom : RelicEffectBase, ICharacterActionRelicEffect, IStatusEffectRelicEffect
{
    StatusEffectStackData[] statusEffects;
    bool ignoreBosses;
    public override bool CanShowNotifications => false;
    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);

        statusEffects = relicEffectData.GetParamStatusEffects();
        ignoreBosses = relicEffectData.GetParamBool();
    }

    public bool TestCharacterTriggerEffect(CharacterTriggerRelicEffectParams relicEffectParams)
    {
        // The spawn point is checked first because the pyre-room test below dereferences it.
        if (relicEffectParams.characterState.GetSpawnPoint() == null)
            return false;
        
        var target = relicEffectParams.characterState;
        if (relicEffectParams.trigger == CharacterTriggerData.Trigger.PostAscension &&
            target.IsDestroyed == false &&
            target.GetSpawnPoint().GetRoomOwner().GetIsPyreRoom() &&
            !target.HasStatusEffect("untouchable"))
        {
            // With ignoreBosses false every qualifying character passes; with it true, minibosses
            // and outer train bosses are rejected.
            if (!ignoreBosses) return true;
            return !target.IsMiniboss() && !target.IsOuterTrainBoss();
        }
        else
        {
            return false;
        }
    }

    public IEnumerator ApplyCharacterTriggerEffect(CharacterTriggerRelicEffectParams relicEffectParams)
    {
        // A single entry is picked with the battle RNG, and its count falls back to 1 when it is
        // zero or less.
        int randomIndex = RandomManager.Range(0, statusEffects.Length, RngId.Battle);
        int numStacks = statusEffects[randomIndex].count > 0 ? statusEffects[randomIndex].count : 1;

        var addStatusEffectParams = new CharacterState.AddStatusEffectParams()
        {
            sourceRelicState = _srcRelicState,
        };

        CharacterState target = relicEffectParams.characterState;
        // The subtype check runs with a null subtype before the status is added.
        if (target.GetCharacterManager().DoesCharacterPassSubtypeCheck(target, null))
        {
            target.AddStatusEffect(statusEffects[randomIndex].statusId, numStacks, addStatusEffectParams);
        }

        yield break;
    }

    public StatusEffectStackData[] GetStatusEffects() {return statusEffects;}
}
