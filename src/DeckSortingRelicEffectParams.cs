/*
 * Deck-sorting relic parameters: the sorted list of CardState and the deck screen mode in use.
 */
using System.Collections.Generic;

public sealed class DeckSortingRelicEffectParams : RelicEffectParams
{
	public List<CardState> sortedDeck;

	public DeckScreen.Mode deckScreenMode;

	public DeckSortingRelicEffectParams(RelicEffectParams relicParams)
		: base(relicParams)
	{
	}
}
