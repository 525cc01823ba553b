/// <summary>
/// Shared relic parameters plus the purged card and an outRelicTriggered flag that starts false.
/// </summary>
public sealed class CardPurgedRelicEffectParams : RelicEffectParams
{
	public CardState purgedCardState;

	public bool outRelicTriggered;

	public CardPurgedRelicEffectParams(RelicEffectParams relicParams)
		: base(relicParams)
	{
	}
}
