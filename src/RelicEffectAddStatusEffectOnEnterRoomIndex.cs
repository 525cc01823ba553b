/*
 * On PostAscension or AfterSpawnEnchant triggers, gives a character one random status from the
 * configured list when it stands in the configured room index and matches the team filter.
 * Untouchable and destroyed characters are skipped. A boolean parameter limits the effect to the
 * Start combat phase.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class RelicEffectAddStatusEffectOnEnterRoomIndex : RelicEffectBase, ICharacterActionRelicEffect, IStatusEffectRelicEffect
{
    StatusEffectStackData[] statusEffects;
    int targetRoomIndex;
    Team.Type targetTeamType;
    bool firstWaveOnly;
    public override bool CanShowNotifications => false;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);

        statusEffects = relicEffectData.GetParamStatusEffects();
        targetRoomIndex = relicEffectData.GetParamInt();
        targetTeamType = relicEffectData.GetParamSourceTeam();
        firstWaveOnly = relicEffectData.GetParamBool();
    }

    public bool TestCharacterTriggerEffect(CharacterTriggerRelicEffectParams relicEffectParams)
    {
        if (relicEffectParams.characterState.IsDestroyed)
            return false;

        // Defaults to -1, so a character with no spawn point matches only if targetRoomIndex is
        // also -1.
        int roomIndex = -1;        
        SpawnPoint spawnPoint = relicEffectParams.characterState.GetSpawnPoint();
        if (spawnPoint != null)
            roomIndex = spawnPoint.GetRoomOwner().GetRoomIndex();
        bool isValidTrigger = relicEffectParams.trigger == CharacterTriggerData.Trigger.PostAscension || relicEffectParams.trigger == CharacterTriggerData.Trigger.AfterSpawnEnchant;
        // None matches any team; otherwise the team flags are tested bitwise. For example, a
        // Monsters filter and a Heroes character AND to 0, so the check fails.
        bool doesAffectTeam = (targetTeamType == Team.Type.None || (targetTeamType & relicEffectParams.characterState.GetTeamType()) != 0);
        bool inRoom = roomIndex == targetRoomIndex;
        bool hasUntouchableStatus = relicEffectParams.characterState.HasStatusEffect("untouchable");
        // With firstWaveOnly set, the trigger counts only while combat is in the Start phase.
        bool waveValid = firstWaveOnly == false || relicEffectParams.combatManager.GetCombatPhase() == CombatManager.Phase.Start;
        return isValidTrigger && doesAffectTeam && inRoom && !hasUntouchableStatus && waveValid;
    }

    public IEnumerator ApplyCharacterTriggerEffect(CharacterTriggerRelicEffectParams relicEffectParams)
    {
        int randomIndex = RandomManager.Range(0, statusEffects.Length, RngId.Battle);
        // A count of zero or less still grants 1 stack.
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

    public StatusEffectStackData[] GetStatusEffects()
    {
        return statusEffects;
    }
}
