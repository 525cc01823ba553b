/*
 * Discards a random selection of hand cards, never the played card. Setup stores the parent card,
 * which is reported as the triggering card on each discard. ApplyEffect removes random cards from
 * its list until discardAmount remain, then discards those remaining cards one after another with
 * growing delays.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class CardEffectRandomDiscard : CardEffectBase
{
    private CardState sourceCardState;

    public override bool CanPlayAfterBossDead => false;
    public override bool CanApplyInPreviewMode => false;

    public override void Setup(CardEffectState cardEffectState)
    {
        base.Setup(cardEffectState);
        sourceCardState = cardEffectState.GetParentCardState();
    }

    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        // Test to see if player has any cards in hand to discard.
        int numCardsInHand = cardEffectParams.cardManager.GetNumCardsInHand();
        // Fails on an empty hand, or when the only card in hand is the one being played; && binds
        // before ||.
        if (numCardsInHand == 0 || numCardsInHand == 1 && cardEffectParams.cardManager.GetHand()[0] == cardEffectParams.playedCard)
        {
            return false;
        }

        return true;
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        List<CardState> hand = cardEffectParams.cardManager.GetHand(true);
        if (cardEffectParams.playedCard != null)
        {
            hand.Remove(cardEffectParams.playedCard);
        }
        int discardAmount = cardEffectState.GetIntInRange();
        // Removing hand.Count minus discardAmount random cards leaves exactly discardAmount to
        // discard. For example, 5 other cards and a discard of 2 removes 3 and discards 2. If the
        // amount is at least the hand size, every card is discarded.
        int totalDiscards = Mathf.Max(0, hand.Count - discardAmount);
        // remove random cards
        for (int i = 0; i < totalDiscards; ++i)
        {
            int randomCardIndex = RandomManager.Range(0, hand.Count, RngId.Battle);
            hand.RemoveAt(randomCardIndex);
        }

        float effectDelay = cardEffectParams.allGameData.GetBalanceData().GetAnimationTimingData().cardEffectDiscardAnimationDelay;
        // One params object is reused, so every field is reassigned for each card.
        CardManager.DiscardCardParams discardCardParams = new CardManager.DiscardCardParams();
        foreach (CardState card in hand)
        {
            discardCardParams.effectDelay = effectDelay;
            discardCardParams.discardCard = card;
            discardCardParams.triggeredByCard = true;
            discardCardParams.triggeredCard = sourceCardState;
            discardCardParams.wasPlayed = false;
            yield return cardEffectParams.cardManager.DiscardCard(discardCardParams);

            // The delay grows by the base value per card, giving d, 2d, 3d, so discards are
            // staggered.
            effectDelay += cardEffectParams.allGameData.GetBalanceData().GetAnimationTimingData().cardEffectDiscardAnimationDelay;
        }
    }
}
