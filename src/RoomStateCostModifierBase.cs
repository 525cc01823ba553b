/*
 * Shared base for cost modifiers: it caches the data's integer parameter as modifiedCost, and each
 * subclass decides per card whether that amount or 0 applies.
 */
using LansaLix;

public abstract class RoomStateCostModifierBase : RoomStateModifierBase, IRoomStateCostModifier
{
    protected int modifiedCost;

    public abstract int GetModifiedCost(CardState cardState, CardStatistics cardStatistics, MonsterManager monsterManager);

    public override void Initialize(RoomModifierData roomModifierData, RoomManager roomManager)
    {
        base.Initialize(roomModifierData, roomManager);
        
        this.modifiedCost = roomModifierData.GetParamInt();
    }
}
