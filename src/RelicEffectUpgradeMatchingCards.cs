/// <summary>
/// When the relic is acquired, adds the configured card upgrade to matching cards through the save
/// manager, passing the card pool read in Initialize; nothing happens when the save manager is
/// null.
/// </summary>
public class RelicEffectUpgradeMatchingCards : RelicEffectBase, IRelicAcquireRelicEffect
{
    CardUpgradeData _upgradeData;
    CardPool _cardPool;
    
    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        
        _upgradeData = relicEffectData.GetParamCardUpgradeData();
        _cardPool = relicEffectData.GetParamCardPool();
    }

    public void OnRelicAcquired(RelicEffectParams relicEffectParams)
    {
        if (relicEffectParams.saveManager != null)
        {
            relicEffectParams.saveManager.AddUpgradeToMatchingCards(_upgradeData, _cardPool);
        }
    }
}
