

/// <summary>
/// Balance effect registering an additive change to the TreasureUnitMultiplier condition from the
/// relic's integer parameter, read in Initialize and stored as a float.
/// </summary>
public sealed class RelicEffectChangeTreasureUnitCount : RelicEffectBase, IBalanceEditingRelicEffect
{
    public MutableRules.Type Type { get { return MutableRules.Type.Additive; } }
    public MutableRules.Condition Condition { get { return MutableRules.Condition.TreasureUnitMultiplier; }}
    public float Value { get; private set; }

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
         
        Value = relicEffectData.GetParamInt();
    }
}
