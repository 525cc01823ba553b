/*
 * Damage modifier that adds a flat amount, the integer parameter, to characters holding this
 * instance when their room has any corruption. Unlike the per-corruption version, the bonus does
 * not grow with the corruption level.
 */
using LansaLix;

public sealed class RoomStateSelfDamageWhenCorruptionModifier : RoomStateModifierBase, IRoomStateDamageModifier
{
    private int additionalDamage;

    public override void Initialize(RoomModifierData roomModifierData, RoomManager roomManager)
    {
        base.Initialize(roomModifierData, roomManager);

        this.additionalDamage = roomModifierData.GetParamInt();
    }

    public int GetModifiedDamage(Damage.Type damageType, CharacterState attackerState, bool requestingForCharacterStats)
    {
        // Outside stat requests this modifier contributes 0.
        if (requestingForCharacterStats)
        {
            if (attackerState.GetRoomStateModifiers().Contains(this))
            {
                // A unit without a spawn point gets no bonus.
                var spawnPoint = attackerState.GetSpawnPoint(false);
                if (spawnPoint == null)
                {
                    return 0;
                }

                RoomState roomState = spawnPoint.GetRoomOwner();

                if (roomState != null)
                {
                    int corruption = roomState.GetCurrentCorruption();

                    // Corruption of 1 or 100 gives the same bonus; 0 or less gives none.
                    if (corruption > 0)
                    {
                        return additionalDamage;
                    }
                }
            }
        }

        return 0;
    }
}
