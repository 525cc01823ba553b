/*
 * Room modifier that carries an energy change equal to the data's integer parameter, read back
 * through GetModifiedEnergy.
 */
using LansaLix;

public sealed class RoomStateEnergyModifier : RoomStateModifierBase, IRoomStateEnergyModifier
{
    private int modifiedEnergy;

    public override void Initialize(RoomModifierData roomModifierData, RoomManager roomManager)
    {
        base.Initialize(roomModifierData, roomManager);

        this.modifiedEnergy = roomModifierData.GetParamInt();
    }

    public int GetModifiedEnergy()
    {
        return this.modifiedEnergy;
    }
}
