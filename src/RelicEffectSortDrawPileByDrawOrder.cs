/*
 * When the deck screen shows the draw pile, the displayed cards are reordered by their draw-pile
 * position and then reversed. In other modes, the given order is returned unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed class RelicEffectSortDrawPileByDrawOrder : RelicEffectBase, ISortDeckRelicEffect
{
    public List<CardState> SortDeck(DeckSortingRelicEffectParams relicEffectParams)
    {
        if (relicEffectParams.deckScreenMode == DeckScreen.Mode.DrawPile)
        {
            List<CardState> drawPile = relicEffectParams.cardManager.GetDrawPile();
            List<CardState> sortedDeck = relicEffectParams.sortedDeck;
            
            // Indexes are found by reference equality. A card missing from the pile gets -1, which
            // sorts first and so ends up last after the reverse. For example, pile [X, Y, Z]
            // displays as Z, Y, X.
            return sortedDeck.OrderBy(cardState => FindIndex(cardState, drawPile)).Reverse().ToList();
        }

        return relicEffectParams.sortedDeck;
    }

    private int FindIndex(CardState cardState, List<CardState> drawPile)
    {
        for (int i = 0; i < drawPile.Count; i++)
        {
            if (drawPile[i] == cardState)
            {
                return i;
            }
        }
        
        return -1;
    }
}
