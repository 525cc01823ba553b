/*
 * Draws up to a set number of cards of the target card type, from the draw pile first and then the
 * discard pile, leaving out the card being played. GetNumCardTargets estimates the same pool from
 * battle statistics by adding the counts of that type in the draw and discard piles.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public sealed class CardEffectDrawType : CardEffectBase, ICardTargetingCardEffect
{
    private List<CardState> toProcessCards = new List<CardState>();

    public override bool CanPlayAfterBossDead
    {
        get { return false; }
    }

    public override bool CanApplyInPreviewMode
    {
        get { return false; }
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        this.toProcessCards.Clear();
        // Draw pile cards come before discard pile cards, so matches there are drawn first.
        this.toProcessCards.AddRange(cardEffectParams.cardManager.GetDrawPile(false));
        this.toProcessCards.AddRange(cardEffectParams.cardManager.GetDiscardPile(false));

        int drawCount = 0;
        int maxDrawCount = cardEffectState.GetIntInRange();
        // The loop stops after maxDrawCount matches, so a max of zero or less draws nothing.
        for (int index = 0; index < this.toProcessCards.Count && drawCount < maxDrawCount; ++index)
        {
            CardState candidateCard = this.toProcessCards[index];
            if (candidateCard != cardEffectParams.playedCard && candidateCard.GetCardType() == cardEffectState.GetTargetCardType())
            {
                cardEffectParams.cardManager.DrawSpecificCard(candidateCard, 0f, HandUI.DrawSource.Deck, cardEffectState.GetParentCardState(), 1, 1);
                ++drawCount;
            }
        }

        yield break;
    }

    public int GetNumCardTargets(CardState cardState, CardEffectState cardEffectState, CardStatistics cardStatistics)
    {
        CardStatistics.StatValueData statValueData = new CardStatistics.StatValueData
        {
            cardState = cardState,
            trackedValue = CardStatistics.TrackedValueType.TypeInDrawPile,
            entryDuration = CardStatistics.EntryDuration.ThisBattle,
            cardTypeTarget = cardStatistics.ConvertCardTypeToCardTargetType(cardEffectState.GetTargetCardType())
        };
        int drawCount = cardStatistics.GetStatValue(statValueData);

        // The same query is reused with only the tracked pile changed.
        statValueData.trackedValue = CardStatistics.TrackedValueType.TypeInDiscardPile;
        int discardCount = cardStatistics.GetStatValue(statValueData);

        return drawCount + discardCount;
    }
}
