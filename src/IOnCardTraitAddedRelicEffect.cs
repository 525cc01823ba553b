/// <summary>
/// Relic effect called when a trait is added to a card.
/// </summary>
public interface IOnCardTraitAddedRelicEffect : IRelicEffect
{
	void OnCardTraitAdded(OnCardTraitAddedRelicEffectParams relicEffectParams);
}
