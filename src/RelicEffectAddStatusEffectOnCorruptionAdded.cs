/*
 * When corruption is added to a room, gathers targets in that room by the configured target mode
 * and team, gives each living target every configured status, and then has combat remove dead
 * characters. Targets are collected into a list field that is cleared at the start of each call.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public sealed class RelicEffectAddStatusEffectOnCorruptionAdded : RelicEffectBase, ICorruptionRelicEffect
{
    Team.Type targetTeam;
    TargetMode targetMode;
    StatusEffectStackData[] statusEffects;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);

        // A None team parameter falls back to the combined Heroes and Monsters flags, so both
        // sides are targeted.
        targetTeam = relicEffectData.GetParamSourceTeam() != Team.Type.None ? relicEffectData.GetParamSourceTeam() : Team.Type.Heroes | Team.Type.Monsters;
        targetMode = relicEffectData.GetTargetMode();
        statusEffects = relicEffectData.GetParamStatusEffects();
    }

    /// <summary>
    /// Reused across calls to avoid allocating; it is cleared before each collection.
    /// </summary>
    List<CharacterState> targets = new List<CharacterState>();
    public IEnumerator ApplyCorruptionAddedEffect(CorruptionRelicEffectParams relicEffectParams)
    {        
        targets.Clear();
        // Collects with an empty status filter, health filter Both and inCombat set to false, so
        // targeting is not limited by status or health.
        TargetHelper.CollectTargets(data : new TargetHelper.CollectTargetsData
                                    {
                                        targetMode = targetMode,
                                        targetModeStatusEffectsFilter = new List<string>(),
                                        targetModeHealthFilter = CardEffectData.HealthFilter.Both,
                                        targetTeamType = targetTeam,
                                        roomIndex = relicEffectParams.roomIndex,
                                        heroManager = relicEffectParams.heroManager,
                                        monsterManager = relicEffectParams.monsterManager,
                                        roomManager = relicEffectParams.roomManager,
                                        inCombat = false
                                    }, 
                                    targets: ref targets);

        // One params object, tagged with this relic's state as the source, is shared by every
        // status added below.
        var addStatusEffectParams = new CharacterState.AddStatusEffectParams()
        {
            sourceRelicState = _srcRelicState
        };
        foreach(var target in targets)
        {
            // Dead targets are skipped but stay in the list.
            if (target.IsAlive == false)
            {
                continue;
            }
            foreach(var statusEffectStackData in statusEffects)
            {
                // A count of zero or less still grants 1 stack.
                int numStacks = statusEffectStackData.count > 0 ? statusEffectStackData.count : 1;
                target.AddStatusEffect(statusEffectStackData.statusId, numStacks, addStatusEffectParams);
            }
        }

        // This could happen during combat. Ensure everything that died is removed.
        yield return relicEffectParams.combatManager.RemoveDeadCharacters();
    }
}
