/// <summary>
/// Cancels spell-card damage: positive damage from a spell card becomes zero and the test passes,
/// unless the card has the ignore-armor trait, in which case the damage is left alone.
/// </summary>
public class StatusEffectSpellShieldState : StatusEffectState
{
    public const string StatusId = "spell shield";

    public override bool TestTrigger(InputTriggerParams inputTriggerParams,
        OutputTriggerParams outputTriggerParams)
    {
        bool hasTrait = false;
        if (inputTriggerParams.damageSourceCard != null)
        {
            hasTrait = inputTriggerParams.damageSourceCard.HasTrait(typeof(CardTraitIgnoreArmor));
        }

        if (!hasTrait && inputTriggerParams.damage > 0 && inputTriggerParams.damageSourceCard != null &&
            inputTriggerParams.damageSourceCard.GetCardType() == CardType.Spell)
        {
            outputTriggerParams.damage = 0;
            return true;
        }

        return false;
    }
}
