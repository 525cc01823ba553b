/// <summary>
/// Shared relic parameters plus the drawn card's CardState and the CardStatistics used to look up
/// its cost.
/// </summary>
public sealed class CardDrawnRelicEffectParams : RelicEffectParams
{
	public CardState cardState;

	public CardStatistics cardStatistics;

	public CardDrawnRelicEffectParams(RelicEffectParams relicParams)
		: base(relicParams)
	{
	}
}
