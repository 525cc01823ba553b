/*
 * Trample status: when a hit deals more damage than the target sustained, the excess carries over
 * as a new Trample hit. It lands on the first other non-stealthy character of the target's team in
 * the same room. TestTrigger accepts Trample-type damage as well as direct attacks, so a
 * carried-over hit can qualify again, and in that case the status icon is suppressed.
 * FindTrampleTarget refills the shared trampleTargets list and is called afresh by TestTrigger,
 * OnTriggered and ModifyVisualDamage. GetTriggerOrder reports 1 instead of the default 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LansaLix.Logging;

public sealed class StatusEffectTrampleState : StatusEffectState
{
    public const string StatusId = "trample";

    private List<CharacterState> trampleTargets = new List<CharacterState>();

    public override int GetTriggerOrder()
    {
        return (int)TriggerOrder.Trample;
    }

    public override bool TestTrigger(InputTriggerParams inputTriggerParams, OutputTriggerParams outputTriggerParams)
    {
        if (inputTriggerParams.attacked == null)
        {
            Log.Warning(LansaLix.Logging.LogGroups.Gameplay, "StatusEffectTrampleState.OnTriggered() attacked character should not be null!");
            return false;
        }

        bool isHit = inputTriggerParams.damageType == Damage.Type.DirectAttack || inputTriggerParams.damageType == Damage.Type.Trample;
        // Overkill is damage minus damage sustained: a 7-damage hit on a target that sustained
        // only 3 leaves 4 to carry over. Zero or less means there is no trample.
        int overkillDamage = inputTriggerParams.damage - inputTriggerParams.damageSustained;

        if (isHit && overkillDamage > 0)
        {
            // The icon shows for the original direct attack and is hidden for chained trample
            // hits.
            if (inputTriggerParams.damageType == Damage.Type.DirectAttack)
            {
                outputTriggerParams.supressStatusEffectIcon = false;
            }
            else
            {
                outputTriggerParams.supressStatusEffectIcon = true;
            }

            return FindTrampleTarget(inputTriggerParams.attacker, inputTriggerParams.attacked) != null;
        }
        return false;
    }

    protected override IEnumerator OnTriggered(InputTriggerParams inputTriggerParams, OutputTriggerParams outputTriggerParams)
    {
        // The target is looked up again instead of reused from TestTrigger; if none qualifies now,
        // nothing happens.
        CharacterState targetCharacter = FindTrampleTarget(inputTriggerParams.attacker, inputTriggerParams.attacked);
        int overkillDamage = inputTriggerParams.damage - inputTriggerParams.damageSustained;
        
        if (targetCharacter == null)
        {
            yield break;
        }

        yield return inputTriggerParams.combatManager.ApplyDamageToTarget(overkillDamage, targetCharacter, new CombatManager.ApplyDamageToTargetParameters
        {
            damageType = Damage.Type.Trample,
            selfTarget = inputTriggerParams.attacker,
            vfxAtLoc = GetSourceStatusEffectData()?.GetOnAffectedVFX(),
            showDamageVfx = true,
        });
    }

    private CharacterState FindTrampleTarget(CharacterState attacker, CharacterState attacked)
    {
        // Uses the attacked character's room while it still exists; once it is destroyed, falls
        // back to the attacker's room.
        RoomState room = (attacked != null && !attacked.IsDestroyed) ? attacked.GetSpawnPoint()?.GetRoomOwner() : attacker?.GetSpawnPoint()?.GetRoomOwner();
        if (room == null || attacked == null)
        {
            return null;
        }

        trampleTargets.Clear();
        // Candidates come from the attacked character's team.
        room.AddCharactersToList(trampleTargets, attacked.GetTeamType());
        if (trampleTargets.Count > 0)
        {
            // Iterates backward so that RemoveAt does not skip the element that follows each
            // removed one.
            for (int i = trampleTargets.Count - 1; i >= 0; i--)
            {
                // Stealthy units and the attacked unit itself cannot receive trample damage.
                if (trampleTargets[i] == attacked || trampleTargets[i].HasStealthyStatusEffect())
                {
                    trampleTargets.RemoveAt(i);
                }
            }
        }

        // The first remaining character in the room's list order receives the trample.
        return trampleTargets.Count > 0 ? trampleTargets[0] : null;
    }

    /// <summary>
    /// When a trample target exists and the hit target is no longer alive, the shown number shrinks
    /// to what the target absorbed. For example, 7 damage with 3 sustained and 1 blocked shows 4. A
    /// null target finds no trample target, so it takes the unchanged base path.
    /// </summary>
    public override void ModifyVisualDamage(ref int visualDamage, int damageApplied, int unmodifiedDamage, int damageSustained, int damageBlocked, CharacterState attacker, CharacterState target)
    {
        if (FindTrampleTarget(attacker, target) == null || (target?.IsAlive ?? false))
        {
            base.ModifyVisualDamage(ref visualDamage, damageApplied, unmodifiedDamage, damageSustained, damageBlocked, attacker, target);
            return;
        }

        visualDamage = damageSustained + damageBlocked;
    }
}
