/*
 * Armor status: each armor stack soaks one point of incoming damage, multiplied by the status's
 * integer parameter. Cards with the ignore-armor trait skip the soak. It reports how much damage
 * it blocked.
 */
using UnityEngine;

public sealed class StatusEffectArmorState : StatusEffectState
{
    public const string StatusId = "armor";

    public override bool TestTrigger(InputTriggerParams inputTriggerParams, OutputTriggerParams outputTriggerParams)
    {
        int armorCount = inputTriggerParams.attacked.GetStatusEffectStacks(GetStatusId());

        // Zero damage never triggers armor and leaves the outputs unset.
        if (inputTriggerParams.damage == 0)
        {
            return false;
        }

        outputTriggerParams.damage = inputTriggerParams.damage;
        outputTriggerParams.visualDamage = outputTriggerParams.damage;
        if (CheckCardTraits(inputTriggerParams.attacker, inputTriggerParams.damageSourceCard))
        {
            // Example: 5 damage against 3 armor gives count 3. With a parameter of 1, the damage
            // drops to 2 and damageBlocked is 3.
            outputTriggerParams.count = GetApplicableStacksCount(armorCount, outputTriggerParams.damage);
            outputTriggerParams.damage = outputTriggerParams.damage - GetDamageSoakAmount(outputTriggerParams.count);
        }

        // Clamped so that a large parameter cannot turn the damage negative.
        outputTriggerParams.damage = Mathf.Max(0, outputTriggerParams.damage);
        outputTriggerParams.damageBlocked = inputTriggerParams.damage - outputTriggerParams.damage;

        // True only when some damage was blocked.
        return inputTriggerParams.damage != outputTriggerParams.damage;
    }

    public override int GetEffectMagnitude(int stacks = 1)
    {
        return GetDamageSoakAmount(stacks);
    }

    private int GetApplicableStacksCount(int stacks, int damage)
    {
        if (damage <= stacks)
        {
            return damage;
        }
        return stacks;
    }

    private int GetDamageSoakAmount(int stacks)
    {
        return GetParamInt() * stacks;
    }

    private bool CheckCardTraits(CharacterState attacker, CardState damageSourceCard)
    {
        var srcCardState = damageSourceCard;
        // Damage with no source card falls back to the card that spawned the attacker.
        if (srcCardState == null && attacker != null)
        {
            srcCardState = attacker.GetSpawnerCard();
        }

        // With no card at all, armor applies.
        return srcCardState == null || !srcCardState.HasTrait(typeof(CardTraitIgnoreArmor));
    }
}
