/// <summary>
/// Character relic parameters plus the status id being tested; RelicEffectPreventStatusEffectDecay
/// compares it with its configured statuses.
/// </summary>
public sealed class GetShouldRemoveRelicEffectParams : CharacterRelicEffectParams
{
	public string statusId;

	public GetShouldRemoveRelicEffectParams(RelicEffectParams relicParams)
		: base(relicParams)
	{
	}
}
