using LansaLix.Logging;
using UnityEngine;

public sealed class StatusEffectHasteState : StatusEffectState
{
    public const string StatusId = "haste";

    public override bool TestTrigger(InputTriggerParams inputTriggerParams, OutputTriggerParams outputTriggerParams)
    {
        if (outputTriggerParams.movementSpeed > 0) //this will stop it from changing move distance for say fly or possum
        {
            // Assumes the two non-combat rooms are the last ones: 5 rooms leave 3 combat rooms,
            // and a unit in room 1 moves 2.
            int numCombatRooms = inputTriggerParams.roomManager.GetNumRooms() - 2; //-2 for pyre and forge
            int currentRoomIndex = inputTriggerParams.associatedCharacter.GetCurrentRoomIndex();
            int distanceToNextEvent = numCombatRooms - currentRoomIndex;
            // At least 1 so a unit already at or past the last combat room still moves.
            outputTriggerParams.movementSpeed = Mathf.Max(1, distanceToNextEvent);
        }

        // Returns true even when speed was left unchanged.
        return true;
    }
}
