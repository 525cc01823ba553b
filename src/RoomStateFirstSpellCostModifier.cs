/*
 * Cost modifier that applies modifiedCost only to a spell when CardStatistics shows no spell
 * played yet this turn; the second spell in a turn sees a count of 1 and gets 0.
 */
using LansaLix;

public class RoomStateFirstSpellCostModifier : RoomStateCostModifierBase
{
    public override int GetModifiedCost(CardState cardState, CardStatistics cardStatistics, MonsterManager monsterManager)
    {
        int cardsPlayedThisTurnOfThisType = cardStatistics.GetNumCardsPlayedThisTurnOfType(CardType.Spell);

        bool isFirstSpellToBePlayedThisRoom = cardState.GetCardType() == CardType.Spell && cardsPlayedThisTurnOfThisType == 0;

        return isFirstSpellToBePlayedThisRoom ? modifiedCost : 0;
    }
}
