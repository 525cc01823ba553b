/// <summary>
/// Multiplies spell-card damage against a living victim by one plus the victim's spell weakness
/// stacks, and records the stack count. A victim with a shielding status blocks it unless the card
/// ignores armor, and an untouchable victim blocks it even then. For example, 3 stacks give a
/// multiplier of 4, so 6 damage becomes 24. For non-spell damage the result compares the output
/// damage the caller supplied with the input damage.
/// </summary>
public sealed class StatusEffectSpellWeaknessState : StatusEffectState
{
    public const string StatusId = "spell weakness";

    public override bool TestTrigger(
        InputTriggerParams inputTriggerParams,
        OutputTriggerParams outputTriggerParams)
    {
        if (inputTriggerParams.damageSourceCard != null && 
            inputTriggerParams.damageSourceCard.GetCardType() == CardType.Spell)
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

            if (victim.HasShieldingStatusEffect())
            {
                bool bypassRelentHoldingShield = inputTriggerParams.damageSourceCard.HasTrait(typeof(CardTraitIgnoreArmor));
                bool hasUntouchable = victim.HasStatusEffect("untouchable");

                if (!bypassRelentHoldingShield || hasUntouchable)
                {
                    return false;
                }
            }

            int numStacks = victim.GetStatusEffectStacks(GetStatusId());
            int damageMultiplier = GetDamageMultiplier(numStacks);

            LansaLix.Logging.Log.Assert(inputTriggerParams.attacked != null, LansaLix.Logging.LogGroups.Gameplay,
                "There must be an attacked character which is being tested for spell weakess damage.");

            outputTriggerParams.damage = inputTriggerParams.damage * damageMultiplier;
            outputTriggerParams.count = numStacks;
        }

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
