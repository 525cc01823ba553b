/*
 * Strikes back at an attacker. When a direct or trample attack hits a character with spikes,
 * TestTrigger stores the attacker, the attacked character, the combat manager and the stacks in
 * fields. OnTriggered then deals spikes damage to the attacker, with the attacked character as the
 * self target. These fields carry state between the two calls, so they must run in order on the
 * same instance.
 */
using System.Collections;
using UnityEngine;

public sealed class StatusEffectSpikesState : StatusEffectState
{
    public const string StatusId = "spikes";
    
    private CharacterState attacker;
    private CharacterState attacked;
    private CombatManager combatManager;

    private int stacks;

    public override bool TestTrigger(
        InputTriggerParams inputTriggerParams,
        OutputTriggerParams outputTriggerParams)
    {
        if (inputTriggerParams.damageType != Damage.Type.DirectAttack && inputTriggerParams.damageType != Damage.Type.Trample) 
            return false;

        attacker = inputTriggerParams.attacker;
        attacked = inputTriggerParams.attacked;

        // A dead attacker or a missing victim fails the test, so no return damage is queued.
        if (attacker != null && attacker.IsAlive && attacked != null)
        {
            combatManager = inputTriggerParams.combatManager;
            stacks = attacked.GetStatusEffectStacks(GetStatusId());

            return stacks > 0 && combatManager != null;
        }

        return false;
    }

    protected override IEnumerator OnTriggered(InputTriggerParams inputTriggerParams, OutputTriggerParams outputTriggerParams)
    {
        // Uses the stack count captured during the test, not a fresh read.
        yield return combatManager.ApplyDamageToTarget(GetDamageAmount(stacks), attacker, new CombatManager.ApplyDamageToTargetParameters()
        {
            damageType = Damage.Type.Spikes,
            selfTarget = attacked,
            vfxAtLoc = GetSourceStatusEffectData()?.GetOnAffectedVFX(),
            showDamageVfx = true
        });
    }

    public override int GetEffectMagnitude(int stacks = 1)
    {
        return GetDamageAmount(stacks);
    }

    /// <summary>
    /// With parameter 1, relic modifier 1 and 2 stacks, it deals 4 damage.
    /// </summary>
    private int GetDamageAmount(int stacks)
    {
        return (GetParamInt() + relicManager.GetModifiedStatusMagnitudePerStack(StatusId, GetAssociatedCharacter().GetTeamType())) 
               * stacks;
    }
}
