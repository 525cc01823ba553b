/// <summary>
/// Relic effect called when a card is drawn, returning a bool.
/// </summary>
public interface ICardDrawnRelicEffect : IRelicEffect
{
	bool OnCardDrawn(CardDrawnRelicEffectParams relicEffectParams);
}
