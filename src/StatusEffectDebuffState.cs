/*
 * Status that lowers a character's damage by a per-stack amount. Adding stacks calls DebuffDamage
 * and removing stacks calls BuffDamage, each with the stack count times GetMagnitudePerStack. An
 * add and the matching remove cancel out only if the magnitude is the same both times.
 */
using LansaLix.Logging;
using UnityEngine;

public sealed class StatusEffectDebuffState : StatusEffectState
{
    public const string StatusId = "debuff";

    private int DamageValue(int stacks)
    {
        return GetMagnitudePerStack() * stacks;
    }
    
    public override void OnStacksAdded(CharacterState character, int numStacksAdded)
    {
        if (character == null)
        {
            Log.Debug(LogGroups.Gameplay, $"StatusEffectDebuffState.OnStackAdded() could not add buff because a NULL character was provided.");
            return;
        }

        if (numStacksAdded > 0)
        {
            character.DebuffDamage(DamageValue(numStacksAdded));
        }
    }

    public override void OnStacksRemoved(CharacterState character, int numStacksRemoved)
    {
        if (character == null)
        {
            Log.Debug(LogGroups.Gameplay, $"StatusEffectDebuffState.OnStackRemoved() could not remove buff because a NULL character was provided.");
            return;
        }

        int debuffValue = GetParamInt();
        if (numStacksRemoved > 0)
        {
            character.BuffDamage(DamageValue(numStacksRemoved));
        }
    }

    public override int GetEffectMagnitude(int stacks = 1)
    {
        return DamageValue(stacks);
    }

    /// <summary>
    /// The per-stack value is the param int plus the relic modifier for the character's team. For
    /// example, param 2 and modifier 1 give 3 per stack, so 4 stacks change damage by 12.
    /// </summary>
    public override int GetMagnitudePerStack()
    {
        return GetParamInt() + relicManager.GetModifiedStatusMagnitudePerStack(StatusId, GetAssociatedCharacter().GetTeamType());
    }
}
