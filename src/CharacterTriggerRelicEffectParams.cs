/// <summary>
/// Character relic parameters plus the character trigger kind and an accompanying integer,
/// paramInt.
/// </summary>
public sealed class CharacterTriggerRelicEffectParams : CharacterRelicEffectParams
{
	public CharacterTriggerData.Trigger trigger;

	public int paramInt;

	public CharacterTriggerRelicEffectParams(RelicEffectParams relicParams)
		: base(relicParams)
	{
	}
}
