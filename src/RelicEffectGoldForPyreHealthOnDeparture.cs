/*
 * When leaving a destination, pays gold for pyre health above a threshold: three gold per point
 * over, rounded to the nearest multiple of five. TestEffect accepts every departure.
 */
using UnityEngine;
using LansaLix;

public sealed class RelicEffectGoldForPyreHealthOnDeparture : RelicEffectBase, IDepartDestinationRelicEffect
{
    int goldAbovePyreHealth = 0;

    public override void Initialize(RelicState relicState, RelicData srcRelicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, srcRelicData, relicEffectData);
        this.goldAbovePyreHealth = relicEffectData.GetParamInt();
    }

    public bool TestEffect(RelicEffectParams relicEffectParams)
    {
		return true;
    }

    public void ApplyEffect(RelicEffectParams relicEffectParams)
    {
        int hp = relicEffectParams.saveManager.GetTowerHP();
        int amountOverThreshold = hp - goldAbovePyreHealth;
        // Example: HP 27 with a threshold of 20 gives 7 * 3 = 21, and 21 / 5 = 4.2 rounds to 4, so
        // 20 gold is paid. At or below the threshold, nothing is paid.
        int gold = amountOverThreshold * 3;
        if (gold > 0)
        {
            gold = (int)(System.Math.Round(gold / 5d)) * 5;
            relicEffectParams.saveManager.AdjustGold(gold, false);
        }
        // The relic is reported as triggered even when no gold was paid.
        this.NotifyRelicTriggered(relicEffectParams.relicManager);
    }
}
