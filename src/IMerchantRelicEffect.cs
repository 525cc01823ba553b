/*
 * Relic effect giving a float cost multiplier and the reward Type it applies to.
 */
using System;

public interface IMerchantRelicEffect : IRelicEffect
{
	float CostMultiplier { get; }

	Type RewardType { get; }
}
