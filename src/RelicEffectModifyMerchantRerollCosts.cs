/*
 * Reads a float multiplier from the effect data to scale merchant costs, and reports
 * RerollMerchantRewardData as the reward type it targets.
 */
using System;

public sealed class RelicEffectModifyMerchantRerollCosts : RelicEffectBase, IMerchantRelicEffect
{
	public float CostMultiplier { get; private set; }

	public Type RewardType => typeof(RerollMerchantRewardData);

	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		CostMultiplier = relicEffectData.GetParamFloat();
	}
}
