/*
 * At end of turn, before the hand is discarded, gives the CardTraitFreeze trait to up to a set
 * number of random cards in hand. TestEffect and ApplyEffect both rebuild the eligible list from
 * the hand with CardEffectFreezeRandomCard.FilterCards, so the test sees the same pool that the
 * apply step draws from.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LansaLix;

public sealed class RelicEffectFreezeRandomCards : RelicEffectBase, IEndTurnPreHandDiscardRelicEffect
{
    int numCards;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        numCards = relicEffectData.GetParamInt();
    }

    public bool TestEffect(EndTurnPreHandDiscardRelicEffectParams relicEffectParams)
    {
        List<CardState> cards = relicEffectParams.cardManager.GetHand(true);
        CardEffectFreezeRandomCard.FilterCards(cards);
        // When no cards are eligible, or the configured count is zero, the effect is skipped.
        int count = Mathf.Min(numCards, cards.Count);
        return count > 0;
    }

    public IEnumerator ApplyEffect(EndTurnPreHandDiscardRelicEffectParams relicEffectParams)
    {
        List<CardState> cards = relicEffectParams.cardManager.GetHand(true);
        CardEffectFreezeRandomCard.FilterCards(cards);
        // Shuffling with the battle RNG and taking the first cards picks a random subset: with
        // numCards 2 and 5 eligible cards, 2 are frozen; with only 1 eligible, just 1 is.
        cards.Shuffle(RngId.Battle);
        int numCardsCalced = Mathf.Min(numCards, cards.Count);
        for (int i = 0; i < numCardsCalced; i++)
        {
            CardState card = cards[i];
            // Each card gets its own trait data object.
            CardTraitData freeze = new CardTraitData();
            freeze.Setup("CardTraitFreeze");
            relicEffectParams.cardManager.AddTemporaryTraitToCard(card, freeze, true, false);
        }
        yield break;
    }
}
