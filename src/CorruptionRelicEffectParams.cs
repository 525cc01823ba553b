/// <summary>
/// Shared relic parameters plus the index of the room a corruption effect concerns.
/// </summary>
public sealed class CorruptionRelicEffectParams : RelicEffectParams
{
	public int roomIndex;

	public CorruptionRelicEffectParams(RelicEffectParams relicParams)
		: base(relicParams)
	{
	}
}
