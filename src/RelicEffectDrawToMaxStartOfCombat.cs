/*
 * At the post-opening-draw point, tops up the hand by drawing the difference between the card
 * manager's maximum hand size and its starting hand size.
 */
using System.Collections;

public sealed class RelicEffectDrawToMaxStartOfCombat : RelicEffectBase, IPostOpeningDrawRelicEffect, IRelicEffect
{
    private int numberCardsToDraw;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
    }

    public bool TestEffect(RelicEffectParams relicEffectParams)
    {
        return true;
    }

    public IEnumerator ApplyEffect(RelicEffectParams relicEffectParams)
    {
        NotifyRoomRelicTriggered(relicEffectParams);

        int cardsInHand = relicEffectParams.cardManager.GetStartingHandSize();
        // With a maximum hand size of 10 and a starting hand size of 5, this draws 5; when the
        // difference is zero or negative, nothing is drawn.
        int cardsToDraw = relicEffectParams.cardManager.GetMaxHandSize() - cardsInHand;
        if (cardsToDraw > 0)
        {
            relicEffectParams.cardManager.DrawCards(cardsToDraw, null, CardType.Invalid);
        }
        yield break;
    }
}
