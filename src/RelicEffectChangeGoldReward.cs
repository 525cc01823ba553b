/// <summary>
/// Balance effect that multiplies the gold reward by the relic's float parameter, read once in
/// Initialize; Type and Condition are fixed for every instance.
/// </summary>
public sealed class RelicEffectChangeGoldReward : RelicEffectBase, IBalanceEditingRelicEffect
{
    public MutableRules.Type Type { get { return MutableRules.Type.Multiplicative; } }
    public MutableRules.Condition Condition { get { return MutableRules.Condition.GoldRewardMultiplier; }}
    public float Value { get; private set; }

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
         
        Value = relicEffectData.GetParamFloat();
    }
}
