/// <summary>
/// Card locations. None is 6, not 0, so a default value means DeckPile.
/// </summary>
public enum CardPile
{
	DeckPile = 0,
	DiscardPile = 1,
	ExhaustedPile = 2,
	HandPile = 3,
	KeepInStandBy = 4,
	DeckPileTop = 5,
	None = 6,
	DeckPileRandom = 7,
	EatenPile = 8
}
