/// <summary>
/// Returns the configured integer parameter as a modifier for other code to read, with no behaviour
/// of its own.
/// </summary>
public class RelicEffectModifyCardPlayedCostStat : RelicEffectBase, IRelicEffect
{
	public int GetModifier()
	{
		return SourceRelicEffectData.GetParamInt();
	}
}
