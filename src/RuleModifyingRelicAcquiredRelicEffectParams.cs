/// <summary>
/// Shared relic parameters plus the RelicModifiedRules passed when a rule-modifying relic is
/// acquired.
/// </summary>
public sealed class RuleModifyingRelicAcquiredRelicEffectParams : RelicEffectParams
{
	public RelicModifiedRules relicModifiedRules;

	public RuleModifyingRelicAcquiredRelicEffectParams(RelicEffectParams relicParams)
		: base(relicParams)
	{
	}
}
