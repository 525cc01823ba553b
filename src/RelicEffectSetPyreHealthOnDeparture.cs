/// <summary>
/// On departing a destination, pyre health is set to a configured value by adjusting it by the
/// difference from its current value. A configured value of 0 makes TestEffect turn the effect off.
/// </summary>
public sealed class RelicEffectSetPyreHealthOnDeparture : RelicEffectBase, IDepartDestinationRelicEffect
{
    private int pyreHealth;

    public override void Initialize(RelicState relicState, RelicData srcRelicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, srcRelicData, relicEffectData);
        pyreHealth = relicEffectData.GetParamInt();
    }
    
    public bool TestEffect(RelicEffectParams relicEffectParams)
    {
        return pyreHealth != 0;
    }

    public void ApplyEffect(RelicEffectParams relicEffectParams)
    {
        // The tower HP is cast to int, dropping any fraction before the difference is taken.
        int currentPyreHealth = (int)relicEffectParams.saveManager.GetTowerHP();
        // For example, a target of 30 with current health 45 adjusts by -15, and a target of 30
        // with current health 20 adjusts by +10.
        int difference = pyreHealth - currentPyreHealth;

        relicEffectParams.saveManager.AdjustTowerHP(difference);
        NotifyRelicTriggered(relicEffectParams.relicManager);
    }
}
