/*
 * Room modifier that raises buff by the data's integer parameter, exposed both through the
 * buff-specific getter and through the generic per-status lookup.
 */
using LansaLix;

public sealed class RoomStateBuffModifier : RoomStateModifierBase, IRoomStateBuffModifier, IRoomStateStatusEffectModifier
{
    private int modifiedBuff;

    public override void Initialize(RoomModifierData roomModifierData, RoomManager roomManager)
    {
        base.Initialize(roomModifierData, roomManager);

        this.modifiedBuff = roomModifierData.GetParamInt();
    }

    public int GetModifiedBuff()
    {
        return this.modifiedBuff;
    }

    /// <summary>
    /// Answers only for the "buff" id; every other status gets 0.
    /// </summary>
    public int GetStatusEffectModifier(string id)
    {
        if (id == "buff")
        {
            return this.modifiedBuff;
        }

        return 0;
    }
}
