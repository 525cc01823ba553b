/*
 * When this relic is acquired, the configured upgrade is applied to a configured number of random
 * deck cards of one card type. The count, type and upgrade are read once at initialization.
 */
using UnityEngine;

public sealed class RelicEffectRandomUpgrade : RelicEffectBase, IRelicAcquireRelicEffect
{
    private int _cardCount;
    private CardType _cardType;
    private CardUpgradeData _upgradeData;
    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        // The int, card type and upgrade parameters are read here and passed unchanged to the save
        // manager in OnRelicAcquired.
        _cardCount = relicEffectData.GetParamInt();
        _cardType = relicEffectData.GetParamCardType();
        _upgradeData = relicEffectData.GetParamCardUpgradeData();
    }

    public void OnRelicAcquired(RelicEffectParams relicEffectParams)
    {
        // Nothing happens without a save manager. The random picks are made with RngId.Battle.
        if (relicEffectParams.saveManager != null)
        {
            relicEffectParams.saveManager.AddUpgradeToRandomCards(_cardCount, _upgradeData, _cardType, RngId.Battle);
        }
    }
}
