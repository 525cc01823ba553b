/*
 * Deals poison damage to its own character when fired. TestTrigger stores the living character,
 * the combat manager and the current stack count in fields. OnTriggered then applies damage from
 * those fields, so both must run in that order on the same instance.
 */
using System.Collections;
using LansaLix;
using UnityEngine;

public sealed class StatusEffectPoisonState : StatusEffectState, IDamageStatusEffect
{
    public const string StatusId = "poison";

    private CharacterState associatedCharacter;
    private CombatManager combatManager;

    private int stacks;

    public override bool TestTrigger(
        InputTriggerParams inputTriggerParams,
        OutputTriggerParams outputTriggerParams)
    {
        if (inputTriggerParams.associatedCharacter != null && inputTriggerParams.associatedCharacter.IsAlive)
        {
            associatedCharacter = inputTriggerParams.associatedCharacter;
        }
        else
        {
            associatedCharacter = null;
        }

        combatManager = inputTriggerParams.combatManager;

        // A dead or missing character gives 0 stacks, so the test fails and OnTriggered is not
        // reached with null fields.
        stacks = (associatedCharacter?.GetStatusEffectStacks(GetStatusId()) ?? 0);

        return stacks > 0 && combatManager != null && associatedCharacter != null;
    }

    protected override IEnumerator OnTriggered(
        InputTriggerParams inputTriggerParams,
        OutputTriggerParams outputTriggerParams)
    {
        CoreSignals.DamageAppliedPlaySound.Dispatch(Damage.Type.Poison);
        // Passes on the suppressing relic that the manager placed in the input, so the damage step
        // can take it into account.
        yield return combatManager.ApplyDamageToTarget(GetDamageAmount(stacks), associatedCharacter,
            new CombatManager.ApplyDamageToTargetParameters()
            {
                damageType = Damage.Type.Poison,
                vfxAtLoc = GetSourceStatusEffectData()?.GetOnAffectedVFX(),
                showDamageVfx = true,
                relicState = inputTriggerParams.suppressingRelic
            });
    }

    public override int GetEffectMagnitude(int stacks = 1)
    {
        return GetDamageAmount(stacks);
    }

    /// <summary>
    /// The integer parameter plus the relic modifier for the associated character's team is the
    /// per-stack damage. With parameter 2, modifier 1 and 3 stacks, it deals 9.
    /// </summary>
    private int GetDamageAmount(int stacks)
    {
        return (GetParamInt() + relicManager.GetModifiedStatusMagnitudePerStack(StatusId, GetAssociatedCharacter().GetTeamType()))
               * stacks;
    }
}
