/// <summary>
/// Exposes the configured integer as an additive change to how many cards a random draft enhancer
/// is applied to.
/// </summary>
public sealed class RelicEffectChangeNumCardsToApplyRandomDraftEnhancerTo : RelicEffectBase, IBalanceEditingRelicEffect, IRelicEffect
{
	public MutableRules.Type Type => MutableRules.Type.Additive;

	public MutableRules.Condition Condition => MutableRules.Condition.NumCardsToApplyRandomDraftEnhancerTo;

	public float Value { get; private set; }

	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		Value = relicEffectData.GetParamInt();
	}
}
