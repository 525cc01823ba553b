/*
 * Grants energy each time a card of one configured type is played. Initialize reads the energy
 * amount and the card type, TestCardPlayed compares the played card's type, and OnCardPlayed
 * notifies before adding the energy.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;

public sealed class RelicEffectEnergyOnCardPlay : RelicEffectBase, ICardPlayedRelicEffect
{
    int energy = 0;
    CardType cardType;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        this.energy = relicEffectData.GetParamInt();
        this.cardType = relicEffectData.GetParamCardType();
    }

    public bool TestCardPlayed(CardPlayedRelicEffectParams relicEffectParams)
    {
		// This is an exact comparison with no wildcard value, so only cards of the configured type
		// pass.
		return relicEffectParams.cardState.GetCardType() == cardType;
    }

    public IEnumerator OnCardPlayed(CardPlayedRelicEffectParams relicEffectParams)
    {
        NotifyRelicTriggered(relicEffectParams.relicManager);
        relicEffectParams.playerManager.AddEnergy(energy);
		yield break;
    }
}
