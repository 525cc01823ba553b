using System.Collections;
using UnityEngine;

public sealed class CardEffectDraw : CardEffectBase
{
    /// <summary>
    /// An int range value of -1 means fill the hand to its limit rather than draw a fixed count.
    /// </summary>
    private const int DRAW_TO_MAX_STARTING_HAND = -1;

    public override bool CanPlayAfterBossDead
    {
        get { return false; }
    }

    public override bool CanApplyInPreviewMode
    {
        get { return false; }
    }

    public override bool IsTriggerStackable
    {
        get { return true; }
    }

    private bool CanDrawToMaxStartingHandCards(CardEffectParams cardEffectParams, DrawMode drawMode, out int numCardsToDraw)
    {
        // Ignore the played card when determining how many cards we can draw to max starting hand: when the played card is played, it first moves from hand to pile and then gets drawn back into hand after it's played. If it's the only card in hand, we will redraw it, even though we're trying to add/refill cards
        int numCardsInHandIgnoringThisCard = cardEffectParams.cardManager.GetNumCardsInHand() - 1;

        int maxHandSize = cardEffectParams.cardManager.GetMaxHandSize();
        int startingHandSize = cardEffectParams.cardManager.GetStartingHandSize();
        // For example, with a target size of 10 and 4 cards in hand including this one, 3 others remain,
        // so 7 are drawn. The result is never negative.
        numCardsToDraw = Mathf.Max((drawMode == DrawMode.StartingHand ? startingHandSize : maxHandSize) - numCardsInHandIgnoringThisCard, 0);

        return numCardsToDraw > 0;
    }

    private DrawMode GetDrawMode(int cards)
    {
        return cards == DRAW_TO_MAX_STARTING_HAND ? DrawMode.StartingHand : DrawMode.MaxHand;
    }

    /// <summary>
    /// The test passes only when the hand has room, even for fixed draw counts.
    /// </summary>
    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        DrawMode drawMode = GetDrawMode(cardEffectState.GetIntInRange());

        int unused;
        return CanDrawToMaxStartingHandCards(cardEffectParams, drawMode, out unused);
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        int cards = cardEffectState.GetIntInRange();
        if (cards == DRAW_TO_MAX_STARTING_HAND)
        {
            DrawMode drawMode = GetDrawMode(cards);
            CanDrawToMaxStartingHandCards(cardEffectParams, drawMode, out cards);
        }
        else
        {
            // Each extra fire adds another GetIntInRange value. For example, a fireCount of 3 sums
            // three values.
            for (int index = 1; index < cardEffectParams.fireCount; ++index)
            {
                cards += cardEffectState.GetIntInRange();
            }
        }

        cardEffectParams.cardManager.DrawCards(cards, cardEffectParams.playedCard, CardType.Invalid);
        yield break;
    }

    private enum DrawMode : byte
    {
        StartingHand,
        MaxHand
    }
}
