/// <summary>
/// Shared relic parameters plus the card and the CardTraitData added to it.
/// </summary>
public sealed class OnCardTraitAddedRelicEffectParams : RelicEffectParams
{
	public CardState cardState;

	public CardTraitData cardTraitData;

	public OnCardTraitAddedRelicEffectParams(RelicEffectParams relicParams)
		: base(relicParams)
	{
	}
}
