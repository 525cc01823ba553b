/*
 * Grants energy when a card is purged, optionally only for one card type. There is no separate
 * test method, so OnCardPurged filters the card itself and reports success through
 * outRelicTriggered instead of notifying the relic manager directly.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;

public sealed class RelicEffectEnergyOnCardPurged : RelicEffectBase, IOnPurgeRelicEffect
{
    int energyGain = 0;
    CardType filterCardType;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        this.energyGain = relicEffectData.GetParamInt();
        this.filterCardType = relicEffectData.GetParamCardType();
    }

    public IEnumerator OnCardPurged(CardPurgedRelicEffectParams relicEffectParams)
    {
        // CardType.Invalid means "any type": with it, every purged card grants energy.
        if (filterCardType == CardType.Invalid || relicEffectParams.purgedCardState.GetCardType() == filterCardType)
        {
            relicEffectParams.playerManager.AddEnergy(energyGain);
            relicEffectParams.outRelicTriggered = true;
        }
        yield break;
    }
}
