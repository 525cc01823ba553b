/*
 * Draws paramInt cards whenever a card is purged, optionally only for purged cards of one type.
 * Initialize copies both values once.
 */
using System.Collections;

public sealed class RelicEffectDrawOnCardPurged : RelicEffectBase, IOnPurgeRelicEffect, IRelicEffect
{
    private int numCards;
    
    private CardType filterCardType;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        this.numCards = relicEffectData.GetParamInt();
        this.filterCardType = relicEffectData.GetParamCardType();
    }

    public IEnumerator OnCardPurged(CardPurgedRelicEffectParams relicEffectParams)
    {
        // A filter of CardType.Invalid matches every purge; any other filter must equal the purged
        // card's type. outRelicTriggered is set only when a draw happens.
        if (this.filterCardType == CardType.Invalid || relicEffectParams.purgedCardState.GetCardType() == this.filterCardType)
        {
            relicEffectParams.cardManager.DrawCards(this.numCards, null, CardType.Invalid);
            relicEffectParams.outRelicTriggered = true;
        }
        yield break;
    }
}
