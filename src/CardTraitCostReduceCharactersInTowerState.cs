/*
 * Lowers a card's cost by the integer parameter for each character of the configured subtype that
 * the monster manager lists, clamped to 0–99. For example, cost 4 with two matches and parameter 1
 * gives 2. Without a monster manager the cost is unchanged.
 */
using System.Collections.Generic;
using LansaLix;
using UnityEngine;

public sealed class CardTraitCostReduceCharactersInTowerState : CardTraitState
{
	private List<CharacterState> characters = new List<CharacterState>(9);

	public override int GetModifiedCost(int cost, CardState thisCard, CardStatistics cardStats, MonsterManager monsterManager)
	{
		if (monsterManager != null)
		{
			characters.Clear();
			monsterManager.AddCharactersWithSubtypeToList(characters, GetParamSubtype());
			int paramInt = GetParamInt();
			cost = Mathf.Clamp(cost - characters.Count * paramInt, 0, 99);
		}
		return cost;
	}

	public override bool HasMultiWordDesc()
	{
		return true;
	}

	public override string GetCardText()
	{
		return string.Format("CardTraitCostReduceCharactersInTowerState_CardText".Localize(), GetParamSubtype());
	}
}
