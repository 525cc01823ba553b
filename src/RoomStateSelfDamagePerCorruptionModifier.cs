/*
 * Damage modifier that adds the room's current corruption times the integer parameter. It applies
 * only to characters whose own room-state modifier list contains this instance, and only when
 * stats are requested.
 */
using LansaLix;

public sealed class RoomStateSelfDamagePerCorruptionModifier : RoomStateModifierBase, IRoomStateDamageModifier
{
    private int additionalDamagePerCorrupt;
    
    public override void Initialize(RoomModifierData roomModifierData, RoomManager roomManager)
    {
        base.Initialize(roomModifierData, roomManager);

        this.additionalDamagePerCorrupt = roomModifierData.GetParamInt();
    }

    public int GetModifiedDamage(Damage.Type damageType, CharacterState attackerState, bool requestingForCharacterStats)
    {
        if (requestingForCharacterStats)
        {
            return GetDynamicInt(attackerState);
        }

        return 0;
    }

    public override int GetDynamicInt(CharacterState characterContext)
    {

        // Membership is checked on this instance, so a character holding a different modifier of
        // this type gets 0; corruption 4 with a parameter of 1 gives 4.
        if (characterContext.GetRoomStateModifiers().Contains(this))
        {
            SpawnPoint spawnPoint = characterContext.GetSpawnPoint(false);

            if (spawnPoint != null)
            {
                RoomState roomState = spawnPoint.GetRoomOwner();

                if (roomState != null)
                {
                    return roomState.GetCurrentCorruption() * additionalDamagePerCorrupt;
                }
            }
        }
        return 0;
    }
}
