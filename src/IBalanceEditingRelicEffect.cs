/// <summary>
/// Relic effect describing one rule change as a rule type, a condition and a float value.
/// </summary>
public interface IBalanceEditingRelicEffect : IRelicEffect
{
	MutableRules.Type Type { get; }

	MutableRules.Condition Condition { get; }

	float Value { get; }
}
