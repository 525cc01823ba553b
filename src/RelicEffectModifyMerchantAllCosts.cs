/*
 * Reads a float cost multiplier for merchant goods from the effect data and gives no reward type,
 * leaving RewardType null.
 */
using System;

public sealed class RelicEffectModifyMerchantAllCosts : RelicEffectBase, IMerchantRelicEffect
{
	public float CostMultiplier { get; private set; }

	public Type RewardType => null;
	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		CostMultiplier = relicEffectData.GetParamFloat();
	}
}
