/*
 * At each end of battle, the save manager's battle count for this relic is compared with a
 * threshold read at initialization, and the relic is removed once the count reaches it.
 */
using UnityEngine;

public sealed class RelicEffectRemoveSelf : RelicEffectBase, IEndOfBattleRelicEffect
{
    private int battleCount;

    public override bool ContainsMetaCondition => true;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        battleCount = relicEffectData.GetParamInt();
    }

    public void ApplyEffect(RelicEffectParams relicEffectParams)
    {
        // The check is >=, so with a threshold of 3 the relic is removed at the end of the battle
        // where the count reads 3 or more.
        if (relicEffectParams.saveManager.GetRelicBattleCount(_srcRelicState) >= battleCount)
        {
            relicEffectParams.saveManager.RemoveRelic(_srcRelicState);
        }
    }
}
