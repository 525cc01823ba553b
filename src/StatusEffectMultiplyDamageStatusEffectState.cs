/*
 * Raises an attacker's damage when the attacked character carries the status named by the string
 * parameter, scaling by the float parameter; it backs exploit poison. The output damage starts as
 * the input damage, so a false result leaves it unchanged.
 */
using UnityEngine;

public sealed class StatusEffectMultiplyDamageStatusEffectState : StatusEffectState
{
    public const string StatusId_ExploitPoison = "exploit poison";

    public override bool TestTrigger(
        InputTriggerParams inputTriggerParams,
        OutputTriggerParams outputTriggerParams)
    {
        outputTriggerParams.damage = inputTriggerParams.damage;

        // With either character missing, it logs both names, or NULL, and keeps the base damage.
        if (inputTriggerParams.attacker == null || inputTriggerParams.attacked == null)
        {
            string attackedName = inputTriggerParams.attacked != null && inputTriggerParams.attacked.GetSourceCharacterData() != null 
                ? inputTriggerParams.attacked.GetSourceCharacterData().name : "NULL";
            string attackerName = inputTriggerParams.attacker != null && inputTriggerParams.attacker.GetSourceCharacterData() != null 
                ? inputTriggerParams.attacker.GetSourceCharacterData().name : "NULL";
            LansaLix.Logging.Log.Warning(LansaLix.Logging.LogGroups.Gameplay, 
                "Tried multiply damage for a character that's null! Returning base damage [{0}] for Attacker=[{1}] Attacked=[{2}]", 
                inputTriggerParams.damage, attackerName, attackedName);
            return false;
        }

        // Stacks are capped at 1, so (attackerExploitStacks - 1) is 0 and the factor is the float
        // parameter alone. For example, 1.5 times 7 damage floors to 10.
        int attackerExploitStacks = Mathf.Min(inputTriggerParams.attacker.GetStatusEffectStacks(GetStatusId()), 1);
        string exploitedStatusId = GetParamStr();
        float ambushBaseIncrese = GetParamFloat();

        outputTriggerParams.damage = inputTriggerParams.damage;
        // Zero or negative damage is never scaled.
        if (attackerExploitStacks >= 1 && outputTriggerParams.damage > 0
                                       && inputTriggerParams.attacked.HasStatusEffect(exploitedStatusId))
        {
            outputTriggerParams.damage =
                Mathf.FloorToInt((ambushBaseIncrese + (attackerExploitStacks - 1)) * outputTriggerParams.damage);
        }

        return outputTriggerParams.damage != inputTriggerParams.damage;
    }
}
