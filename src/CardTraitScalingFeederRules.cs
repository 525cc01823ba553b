using LansaLix;
using UnityEngine;

/// <summary>
/// Makes the card's feeder rules fire paramInt times for each point of the tracked statistic,
/// instead of once (read by CardEffectFeederRules).
/// </summary>
public sealed class CardTraitScalingFeederRules : CardTraitState
{
	/// <summary>
	/// How many times the feeder rules fire for this card: paramInt for each point of the tracked
	/// statistic, never below zero. For example 1 per unit eaten this battle, with 3 eaten, gives 3.
	/// </summary>
	public int GetAdditionalTriggers(CardStatistics cardStatistics)
	{
		return Mathf.Max(cardStatistics.GetStatValue(StatValueData) * GetParamInt(), 0);
	}

	public override string GetCurrentEffectText(CardStatistics cardStatistics, SaveManager saveManager, RelicManager relicManager)
	{
		if (cardStatistics == null || !cardStatistics.GetStatValueShouldDisplayOnCardNow(StatValueData))
		{
			return string.Empty;
		}
		return "CardTraitScalingFeederRules_CurrentScaling_CardText".Localize(new LocalizedIntegers(new int[] { GetAdditionalTriggers(cardStatistics) }));
	}
}
