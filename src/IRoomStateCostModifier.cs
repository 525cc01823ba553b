/*
 * Room modifier that returns a card's modified cost from the card, its statistics and the monster
 * manager.
 */
using UnityEngine;

public interface IRoomStateCostModifier : IRoomStateModifier
{
    int GetModifiedCost(CardState cardState, CardStatistics cardStatistics, MonsterManager monsterManager);
}
