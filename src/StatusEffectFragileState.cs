/*
 * Status that turns any nonzero hit into damage equal to the attacked character's maximum HP. When
 * triggered, it shows the fragile notification on the attacked character.
 */
using System.Collections;
using System.Collections.Generic;

public sealed class StatusEffectFragileState : StatusEffectState 
{
    public const string StatusId = "fragile";

    public override bool TestTrigger(InputTriggerParams inputTriggerParams, OutputTriggerParams outputTriggerParams)
    {
        if(inputTriggerParams.damage == 0)
        {
            return false;
        }

        // For example, a hit of 3 on a character with 20 max HP becomes a hit of 20, whatever the
        // character's current HP is.
        CharacterState attacked = inputTriggerParams.attacked;
        if (attacked == null)
        {
            return false;
        }

        // Deal max hp worth of damage
        outputTriggerParams.damage = attacked.GetMaxHP();
        
        return true;
    }

    protected override IEnumerator OnTriggered(InputTriggerParams inputTriggerParams, OutputTriggerParams outputTriggerParams)
    {
        CharacterState attacked = inputTriggerParams.attacked;
        
        if(attacked == null)
        {
            yield break;
        }

        string localizedNotification = "StatusEffect_Fragile_NotificationText".Localize(null);
        attacked.ShowNotification(localizedNotification);
    }
}
