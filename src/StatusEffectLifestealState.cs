/*
 * Lets an attacker heal from its direct attacks. TestTrigger passes the damage through unchanged
 * and fires only for direct attacks on a present target. OnTriggered heals the attacker by the
 * unmodified damage when the damage dealt plus the damage blocked was above zero.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

public sealed class StatusEffectLifestealState : StatusEffectState
{
    public const string StatusId = "lifesteal";

    public override bool TestTrigger(InputTriggerParams inputTriggerParams, OutputTriggerParams outputTriggerParams)
    {
        if (inputTriggerParams.attacked == null)
        {
            return false;
        }

        outputTriggerParams.damage = inputTriggerParams.damage;
        return inputTriggerParams.damageType == Damage.Type.DirectAttack;
    }

    protected override IEnumerator OnTriggered(InputTriggerParams inputTriggerParams, OutputTriggerParams outputTriggerParams)
    {
        if (inputTriggerParams.attacked == null)
        {
            Log.Warning(LogGroups.Gameplay, $"StatusEffectLifestealState.OnTriggered() attacked character should not be null!");
            yield break;
        }
        
        // Counting blocked damage means a fully absorbed hit still heals. For example, 0 dealt and
        // 5 blocked passes this check, and the heal uses unmodifiedDamage rather than either of
        // those values.
        if (inputTriggerParams.damage + inputTriggerParams.damageBlocked > 0
            && inputTriggerParams.damageType == Damage.Type.DirectAttack)
        {
            yield return inputTriggerParams.attacker.ApplyHeal(inputTriggerParams.unmodifiedDamage);
        }
    }
}
