/*
 * Healing counterpart of corrupt poison: each trigger heals the character by an amount that grows
 * with stacks and with the corruption of its spawn point's room. TestTrigger checks only for
 * stacks. OnTriggered checks them again, then reads the room and applies the heal.
 */
using System.Collections;

public sealed class StatusEffectCorruptRegenState : StatusEffectState
{
    public const string StatusId = "corrupt_regen";

    public override bool TestTrigger(InputTriggerParams inputTriggerParams, OutputTriggerParams outputTriggerParams)
    {
        return inputTriggerParams.associatedCharacter.GetStatusEffectStacks(GetStatusId()) > 0;
    }

    protected override IEnumerator OnTriggered(InputTriggerParams inputTriggerParams, OutputTriggerParams outputTriggerParams)
    {
        int stacks = inputTriggerParams.associatedCharacter.GetStatusEffectStacks(GetStatusId());

        // With zero or negative stacks the trigger ends here without healing and without reading
        // the room.
        if (stacks <= 0)
        {
            yield break;
        }

        RoomState roomState = inputTriggerParams.associatedCharacter.GetSpawnPoint().GetRoomOwner();
        int regenAmount = GetRegenAmount(stacks, roomState);

        yield return inputTriggerParams.associatedCharacter.ApplyHeal(regenAmount);
    }

    /// <summary>
    /// Like the poison version this checks the character, spawn point and room, and returns 0
    /// when any of them is missing.
    /// </summary>
    public override int GetEffectMagnitude(int stacks = 1)
    {
        if (GetAssociatedCharacter() != null && GetAssociatedCharacter().GetSpawnPoint() != null && GetAssociatedCharacter().GetSpawnPoint().GetRoomOwner() != null)
        {
            RoomState roomState = GetAssociatedCharacter().GetSpawnPoint().GetRoomOwner();
            return GetRegenAmount(stacks, roomState);
        }

        return 0;
    }

    /// <summary>
    /// Uses the same formula as the poison damage. For example, param 1, no relic modifier, 2
    /// stacks and corruption 5 heal (1 + 0) * 2 * 5 = 10.
    /// </summary>
    private int GetRegenAmount(int stacks, RoomState roomState)
    {
        int currentCorruption = roomState.GetCurrentCorruption();
        return (GetParamInt() + relicManager.GetModifiedStatusMagnitudePerStack(StatusId, GetAssociatedCharacter().GetTeamType())) * stacks * currentCorruption;
    }
}
