/*
 * Damage-over-time status whose damage grows with its stacks and with the current corruption of
 * the room that owns the character's spawn point. TestTrigger needs a present, living character
 * that still holds stacks. OnTriggered plays the corrupt poison sound, works out the damage with
 * GetDamageAmount and applies it through the combat manager, using this effect's affected VFX.
 * GetEffectMagnitude uses the same formula but returns 0 when the character, spawn point or room
 * is missing.
 */
using System.Collections;
using LansaLix;

public sealed class StatusEffectCorruptPoisonState : StatusEffectState, IDamageStatusEffect
{
    public const string StatusId = "corrupt_poison";

    private int stacks = 0;

    public override bool TestTrigger(InputTriggerParams inputTriggerParams, OutputTriggerParams outputTriggerParams)
    {
        return inputTriggerParams.associatedCharacter != null &&
                inputTriggerParams.associatedCharacter.IsAlive &&
                inputTriggerParams.associatedCharacter.GetStatusEffectStacks(GetStatusId()) > 0;
    }

    protected override IEnumerator OnTriggered(InputTriggerParams inputTriggerParams, OutputTriggerParams outputTriggerParams)
    {
        LansaLix.CoreSignals.DamageAppliedPlaySound.Dispatch(Damage.Type.CorruptPoison);

        int stacks = inputTriggerParams.associatedCharacter.GetStatusEffectStacks(GetStatusId());

        // Reads the room with no null checks, so the character must have a spawn point with a room
        // owner when this trigger runs.
        RoomState roomState = inputTriggerParams.associatedCharacter.GetSpawnPoint().GetRoomOwner();
        int damageAmount = GetDamageAmount(stacks, roomState);

        // Yielded so the damage coroutine completes before this trigger finishes.
        yield return inputTriggerParams.combatManager.ApplyDamageToTarget(
            damageAmount,
            inputTriggerParams.associatedCharacter,
            new CombatManager.ApplyDamageToTargetParameters()
            {
                damageType = Damage.Type.CorruptPoison,
                vfxAtLoc = GetSourceStatusEffectData()?.GetOnAffectedVFX(),
                showDamageVfx = true,
                relicState = inputTriggerParams.suppressingRelic,
            }
        );
    }

    public override int GetEffectMagnitude(int stacks = 1)
    {
        CharacterState character = GetAssociatedCharacter();

        if( character != null && character.GetSpawnPoint() != null && character.GetSpawnPoint().GetRoomOwner() != null)
        {
            RoomState roomState = character.GetSpawnPoint().GetRoomOwner();

            return GetDamageAmount(stacks, roomState);
        }

        return 0;
    }

    /// <summary>
    /// The per-stack value is the param int plus any relic modifier for the character's team, times
    /// stacks, times corruption. For example, param 2, modifier 1, 3 stacks and corruption 4 give
    /// (2 + 1) * 3 * 4 = 36. Zero corruption deals no damage.
    /// </summary>
    private int GetDamageAmount(int stacks, RoomState roomState)
    {
        int currentCorruption = roomState.GetCurrentCorruption();
        return (GetParamInt() + relicManager.GetModifiedStatusMagnitudePerStack(StatusId, GetAssociatedCharacter().GetTeamType())) * stacks * currentCorruption;
    }
}
