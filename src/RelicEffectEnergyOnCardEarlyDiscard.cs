/*
 * Grants a fixed amount of energy when a card is discarded as the result of another card's effect.
 * Initialize reads the amount once, TestOnCardDiscarded checks the discard's triggeredByCard flag,
 * and OnCardDiscarded notifies the relic manager before adding the energy.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;

public sealed class RelicEffectEnergyOnCardEarlyDiscard : RelicEffectBase, IOnDiscardRelicEffect
{
    int energy = 0;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        this.energy = relicEffectData.GetParamInt();
    }

    public bool TestOnCardDiscarded(CardDiscardedRelicEffectParams relicEffectParams)
    {
		// Discards not caused by a card, such as ones made by the game itself, return false here
		// and grant nothing.
		return relicEffectParams.discardCardParams.triggeredByCard;
    }

    public IEnumerator OnCardDiscarded(CardDiscardedRelicEffectParams relicEffectParams)
    {
        NotifyRelicTriggered(relicEffectParams.relicManager);
        relicEffectParams.playerManager.AddEnergy(energy);
		yield break;
    }
}
