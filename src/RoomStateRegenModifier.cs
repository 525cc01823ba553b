/*
 * Room modifier that raises regen by the data's integer parameter, exposed both through the
 * regen-specific getter and through the generic per-status lookup.
 */
using LansaLix;

public sealed class RoomStateRegenModifier : RoomStateModifierBase, IRoomStateRegenModifier, IRoomStateStatusEffectModifier
{
    private int modifiedRegen;

    public override void Initialize(RoomModifierData roomModifierData, RoomManager roomManager)
    {
        base.Initialize(roomModifierData, roomManager);
        this.modifiedRegen = roomModifierData.GetParamInt();
    }

    public int GetModifiedRegen()
    {
        return this.modifiedRegen;
    }

    /// <summary>
    /// Answers only for the "regen" id; every other status gets 0.
    /// </summary>
    public int GetStatusEffectModifier(string id)
    {
        if(id == "regen")
        {
            return this.modifiedRegen;
        }
        return 0;
    }
}
