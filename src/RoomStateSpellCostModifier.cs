/*
 * Cost modifier that applies modifiedCost to every spell card and 0 to other card types.
 */
using LansaLix;

public class RoomStateSpellCostModifier : RoomStateCostModifierBase
{
    public override int GetModifiedCost(CardState cardState, CardStatistics cardStatistics, MonsterManager monsterManager)
    {
        bool isSpellCard = cardState.GetCardType() == CardType.Spell;

        return isSpellCard ? modifiedCost : 0;
    }
}
