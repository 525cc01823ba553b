/*
 * Room modifier that carries a hand size change equal to the data's integer parameter, read back
 * through GetModifiedHandSize.
 */
using LansaLix;

public sealed class RoomStateHandSizeModifier : RoomStateModifierBase, IRoomStateHandSizeModifier
{
    private int modifiedHandSize;

    public override void Initialize(RoomModifierData roomModifierData, RoomManager roomManager)
    {
        base.Initialize(roomModifierData, roomManager);
        
        this.modifiedHandSize = roomModifierData.GetParamInt();
    }

    public int GetModifiedHandSize()
    {
        return modifiedHandSize;
    }
}
