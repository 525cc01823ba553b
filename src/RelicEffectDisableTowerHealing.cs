/// <summary>
/// On acquisition, sets the passed relicModifiedRules so that tower healing is disabled.
/// </summary>
public sealed class RelicEffectDisableTowerHealing : RelicEffectBase, IRuleModifyingRelicAcquiredRelicEffect, IRelicEffect
{
    public void OnRelicAcquired(RuleModifyingRelicAcquiredRelicEffectParams relicParams)
    {
        relicParams.relicModifiedRules.SetTowerHealingDisabled(true);
    }
}
