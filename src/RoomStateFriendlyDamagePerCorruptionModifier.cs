/*
 * Damage modifier that gives Monsters-team units a bonus equal to their room's current corruption
 * times the integer parameter, reported only when character stats are requested.
 */
using LansaLix;

public sealed class RoomStateFriendlyDamagePerCorruptionModifier : RoomStateModifierBase, IRoomStateDamageModifier
{
    private int additionalDamagePerCorrupt;

    public override void Initialize(RoomModifierData roomModifierData, RoomManager roomManager)
    {
        base.Initialize(roomModifierData, roomManager);

        this.additionalDamagePerCorrupt = roomModifierData.GetParamInt();
    }

    public int GetModifiedDamage(Damage.Type damageType, CharacterState attackerState, bool requestingForCharacterStats)
    {
        // Other requests get 0, so the bonus shows up only through the stats path.
        if (requestingForCharacterStats)
        {
            return GetDynamicInt(attackerState);
        }

        return 0;
    }

    /// <summary>
    /// Returns 0 unless the character is on the Monsters team, has a spawn point and that point has
    /// an owning room; corruption 3 with a parameter of 2 gives 6.
    /// </summary>
    public override int GetDynamicInt(CharacterState characterContext)
    {
        if (characterContext.GetTeamType() == Team.Type.Monsters)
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
