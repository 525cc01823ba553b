/*
 * Reads a float multiplier from the effect data to scale merchant costs, and reports
 * RelicRewardData as the reward type it targets.
 */
using System;

public sealed class RelicEffectModifyMerchantBlessingCosts : RelicEffectBase, IMerchantRelicEffect
{
	public float CostMultiplier { get; private set; }

	public Type RewardType => typeof(RelicRewardData);

	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		CostMultiplier = relicEffectData.GetParamFloat();
	}
}
