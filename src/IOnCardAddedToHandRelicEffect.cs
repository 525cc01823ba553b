/// <summary>
/// Relic effect called when a card is added to hand, returning a bool.
/// </summary>
public interface IOnCardAddedToHandRelicEffect : IRelicEffect
{
	bool OnCardAdded(CardAddedToHandRelicEffectParams relicEffectParams);
}
