/*
 * Damage buff status: adding stacks raises the character's damage, and removing stacks lowers it
 * by the same per-stack amount. A null character is logged and ignored.
 */
using LansaLix.Logging;

public sealed class StatusEffectBuffState : StatusEffectState
{
    public const string StatusId = "buff";

    private int DamageValue(int stacks) => GetMagnitudePerStack() * stacks;

    public override void OnStacksAdded(CharacterState character, int numStacksAdded)
    {
        if(character == null)
        {
            Log.Debug(LogGroups.Gameplay, $"{nameof(StatusEffectBuffState)}.OnStackAdded() could not add buff because a NULL character was provided.");
            return;
        }

        // Example: a parameter of 2, a relic bonus of 1 and 3 stacks added gives BuffDamage(9).
        if (numStacksAdded > 0)
        {
            character.BuffDamage(DamageValue(numStacksAdded), fromStatusEffect: true);
        }
    }

    public override void OnStacksRemoved(CharacterState character, int numStacksRemoved)
    {
        if(character == null)
        {
            Log.Debug(LogGroups.Gameplay, $"{nameof(StatusEffectBuffState)}.OnStackRemoved() could not remove buff because a NULL character was provided.");
            return;
        }

        GetParamInt();  
        // Removing uses the current magnitude, so if the relic bonus has changed since the stacks
        // were added, the amount removed can differ from the amount added.
        if (numStacksRemoved > 0)
        {
            character.DebuffDamage(DamageValue(numStacksRemoved), fromStatusEffect: true);
        }
    }

    public override int GetEffectMagnitude(int stacks = 1)
    => DamageValue(stacks);
    

    /// <summary>
    /// The per-stack amount is the parameter plus the relic modifier for this status id and this
    /// character's team.
    /// </summary>
    public override int GetMagnitudePerStack()
    => GetParamInt() + relicManager.GetModifiedStatusMagnitudePerStack(StatusId, GetAssociatedCharacter().GetTeamType());
}
