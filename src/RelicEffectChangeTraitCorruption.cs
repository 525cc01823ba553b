/// <summary>
/// Exposes the configured integer as an additive change to the corruption added when a trait is
/// corrupted.
/// </summary>
public sealed class RelicEffectChangeTraitCorruption : RelicEffectBase, IBalanceEditingRelicEffect, IRelicEffect
{
	public MutableRules.Type Type => MutableRules.Type.Additive;

	public MutableRules.Condition Condition => MutableRules.Condition.CorruptionAddedOnTraitCorrupt;

	public float Value { get; private set; }

	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		Value = relicEffectData.GetParamInt();
	}
}
