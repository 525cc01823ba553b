/*
 * Freezes one random card in hand. TestEffect and ApplyEffect each take GetHand(true) and strip
 * candidates with FilterCards. The test passes only if a candidate remains, and apply picks one of
 * the remaining cards with the battle RNG and adds a temporary freeze trait to it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class CardEffectFreezeRandomCard : CardEffectBase, ICardEffectStatuslessTooltip
{
    public override bool CanPlayAfterBossDead => false;
    public override bool CanApplyInPreviewMode => false;

    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        List<CardState> unfrozenCards = cardEffectParams.cardManager.GetHand(true);
        FilterCards(unfrozenCards);
        return unfrozenCards.Count > 0;
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {

        List<CardState> unfrozenCards = cardEffectParams.cardManager.GetHand(true);
        FilterCards(unfrozenCards);
        // Assumes TestEffect left at least one candidate, since an empty list has no valid index.
        int randomCardIndex = RandomManager.Range(0, unfrozenCards.Count, RngId.Battle);
        CardState card = unfrozenCards[randomCardIndex];

        CardTraitData freezeTraitData = new CardTraitData();
        freezeTraitData.Setup("CardTraitFreeze");
        cardEffectParams.cardManager.AddTemporaryTraitToCard(card, freezeTraitData, true);

        yield break;
    }

    public string GetTooltipBaseKey(CardEffectState cardEffectState)
    {
        return "CardEffectFreezeCard";
    }

    /// <summary>
    /// Removes cards in place that are already frozen or whose type is Blight or Junk. The loop
    /// walks backward so RemoveAt does not shift entries not yet checked. A null or empty list is
    /// returned unchanged.
    /// </summary>
    public static void FilterCards(List<CardState> listOfCards)
    {
        if (listOfCards == null || listOfCards.Count == 0)
        {
            return;
        }

        for (int i = listOfCards.Count - 1; i >= 0; --i)
        {
            bool filterOut = false;
            filterOut = listOfCards[i].HasTrait(typeof(CardTraitFreeze));
            CardType cardType = listOfCards[i].GetCardType();
            if (cardType == CardType.Blight || cardType == CardType.Junk)
            {
                filterOut = true;
            }
            if (filterOut)
            {
                listOfCards.RemoveAt(i);
            }
        }
    }
}
