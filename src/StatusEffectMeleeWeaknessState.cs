/*
 * Multiplies direct-attack damage against a living victim by one plus the victim's melee weakness
 * stacks, and records the stack count. An untouchable victim stops it.
 */
using UnityEngine;

public sealed class StatusEffectMeleeWeaknessState : StatusEffectState
{
    public const string StatusId = "melee weakness";

    public override bool TestTrigger(InputTriggerParams inputTriggerParams, OutputTriggerParams outputTriggerParams)
    {
        if (inputTriggerParams.attacker != null && inputTriggerParams.damageType == Damage.Type.DirectAttack)
        {
            CharacterState victim = null;
            if (inputTriggerParams.attacked != null && inputTriggerParams.attacked.IsAlive)
            {
                victim = inputTriggerParams.attacked;
            }

            if (victim == null)
            {
                return false;
            }

            if (victim.HasStatusEffect("untouchable"))
            {
                return false;
            }

            // A victim with damage shield makes the test pass before any damage is written, so the
            // output damage stays as the caller supplied it.
            if (victim.GetStatusEffectStacks("damage shield") > 0)
            {
                return true;
            }

            int numStacks = victim.GetStatusEffectStacks(GetStatusId());
            int damageMultiplier = GetDamageMultiplier(numStacks);

            LansaLix.Logging.Log.Assert(inputTriggerParams.attacked != null, LansaLix.Logging.LogGroups.Gameplay,
                "There must be an attacked character which is being tested for spell weakess damage.");

            // With 2 stacks the multiplier is 3, so 5 damage becomes 15.
            outputTriggerParams.damage = inputTriggerParams.damage * damageMultiplier;
            outputTriggerParams.count = numStacks;
        }

        // For non-direct damage the result compares whatever output damage the caller supplied
        // with the input damage.
        return outputTriggerParams.damage != inputTriggerParams.damage;
    }

    public override int GetEffectMagnitude(int stacks = 1)
    {
        return GetDamageMultiplier(stacks);
    }

    private int GetDamageMultiplier(int stacks)
    {
        return stacks + 1;
    }
}
