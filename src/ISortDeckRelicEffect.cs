/*
 * Relic effect that returns a sorted CardState list from deck-sorting parameters.
 */
using System.Collections.Generic;

public interface ISortDeckRelicEffect : IRelicEffect
{
    List<CardState> SortDeck(DeckSortingRelicEffectParams relicEffectParams);
}
