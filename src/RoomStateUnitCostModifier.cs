/*
 * Cost modifier that applies modifiedCost to monster cards whose spawned character passes the
 * monster manager's subtype check against the data's subtype.
 */
using LansaLix;

public class RoomStateUnitCostModifier : RoomStateCostModifierBase
{
    private SubtypeData subtypeData;

    public override void Initialize(RoomModifierData roomModifierData, RoomManager roomManager)
    {
        base.Initialize(roomModifierData, roomManager);

        // Resolved once here from the data's subtype string and reused for every cost check.
        this.subtypeData = roomModifierData.GetParamSubtype();
    }

    public override int GetModifiedCost(CardState cardState, CardStatistics cardStatistics, MonsterManager monsterManager)
    {
        bool isDiscountableCard = cardState.GetCardType() == CardType.Monster && monsterManager.DoesCharacterPassSubtypeCheck(cardState.GetSpawnCharacterData(), subtypeData);

        return isDiscountableCard ? modifiedCost : 0;
    }
}
