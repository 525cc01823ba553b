/*
 * Splash status effect: when a direct attack lands, it deals splash damage to every other living
 * character of the opposite team in the attacker's room. TestTrigger and OnTriggered each refill
 * the shared splashTargets list from the room, so the list only holds the latest query. Damage per
 * target comes from GetDamageAmount, which uses the attacker's stack count of this status.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LansaLix.Logging;

public sealed class StatusEffectSplashState : StatusEffectState
{
    public const string StatusId = "splash";
    /// <summary>
    /// Reused scratch list; each use clears it first, so results never carry over between calls.
    /// </summary>
    private List<CharacterState> splashTargets = new List<CharacterState>();

    public override bool TestTrigger(InputTriggerParams inputTriggerParams, OutputTriggerParams outputTriggerParams)
    {
        if (inputTriggerParams.attacked == null)
        {
            Log.Warning(LogGroups.Gameplay, "StatusEffectSplashState.OnTriggered() attacked character should not be null!");
            return false;
        }

        // Only applies on direct attack and only if there are other targets to strike at.
        if (inputTriggerParams.damageType == Damage.Type.DirectAttack)
        {
            int numStacks = inputTriggerParams.attacker.GetStatusEffectStacks(GetStatusId());

            RoomState room = inputTriggerParams.attacker.GetSpawnPoint(false).GetRoomOwner();
            Team.Type oppositeTeam = Team.GetOppositeTeam(inputTriggerParams.attacker.GetTeamType());

            splashTargets.Clear();
            room.AddCharactersToList(splashTargets, oppositeTeam, false);

            // Triggers as soon as any opposite-team character other than the attacked one exists;
            // destroyed characters are not filtered out here, only in OnTriggered.
            foreach (CharacterState character in splashTargets)
            {
                if (character != inputTriggerParams.attacked)
                {
                    return true;
                }
            }
        }
        return false;
    }

    protected override IEnumerator OnTriggered(InputTriggerParams inputTriggerParams, OutputTriggerParams outputTriggerParams)
    {
        int numStacks = inputTriggerParams.attacker.GetStatusEffectStacks(GetStatusId());

        RoomState room = inputTriggerParams.attacker.GetSpawnPoint(false).GetRoomOwner();
        Team.Type oppositeTeam = Team.GetOppositeTeam(inputTriggerParams.attacker.GetTeamType());

        splashTargets.Clear();
        room.AddCharactersToList(splashTargets, oppositeTeam, false);

        // Apply splash damage to all non-attacked enemies
        foreach (CharacterState character in splashTargets)
        {
            // Skips the main target, which already took the direct hit, and any character already
            // destroyed.
            if (character != inputTriggerParams.attacked && !character.IsDestroyed)
            {
                // Each damage application is yielded to completion before the next target is hit.
                yield return inputTriggerParams.combatManager.ApplyDamageToTarget(GetDamageAmount(numStacks), character, new CombatManager.ApplyDamageToTargetParameters
                {
                    damageType = Damage.Type.Splash,
                    selfTarget = inputTriggerParams.attacker,
                    vfxAtLoc = GetSourceStatusEffectData()?.GetOnAffectedVFX(),
                    showDamageVfx = true,
                });
            }
        }
    }

    /// <summary>
    /// Base damage from the primary int param plus the secondary param per extra stack: with base
    /// 2, bonus 1 and 3 stacks, the result is 2 + 1 * (3 - 1) = 4. A stack count of 0 or 1 gives
    /// just the base.
    /// </summary>
    private int GetDamageAmount(int stacks)
    {
        int baseDamage = GetParamInt();
        int bonusDamage = GetParamSecondaryInt();

        int totalDamage = baseDamage;
        if (stacks > 1)
        {
            totalDamage += bonusDamage * (stacks - 1);
        }

        return totalDamage;
    }
}
