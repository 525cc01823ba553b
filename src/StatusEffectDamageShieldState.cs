/*
 * Status that cancels an incoming hit by setting its damage to zero. It does not fire when the
 * damaging card has the ignore-armor trait or when the damage is already zero or less. A missing
 * attacked character logs a warning and the status does not fire.
 */
using LansaLix;
using LansaLix.Logging;

public sealed class StatusEffectDamageShieldState : StatusEffectState
{
    public const string StatusId = "damage shield";

    public override bool TestTrigger(InputTriggerParams inputTriggerParams, OutputTriggerParams outputTriggerParams)
    {
        if (inputTriggerParams.attacked == null)
        {
            Log.Warning(LogGroups.Gameplay, $"StatusEffectDamageShieldState.OnPreAttacked() attacked character should not be null!");
            return false;
        }

        bool ignoreArmors = false;
        if (inputTriggerParams.damageSourceCard != null)
        {
            ignoreArmors = inputTriggerParams.damageSourceCard.HasTrait(typeof(CardTraitIgnoreArmor));
        }

        if (!ignoreArmors && inputTriggerParams.damage > 0)
        {
            outputTriggerParams.damage = 0;
            return true;
        }

        return false;
    }
}
