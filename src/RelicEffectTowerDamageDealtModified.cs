/*
 * Adds the effect's integer parameter to tower damage, with the result floored at zero.
 */
using UnityEngine;

public sealed class RelicEffectTowerDamageDealtModified : RelicEffectBase, ITowerDamageDealtModifiedRelicEffect
{
    RelicEffectData _relicEffectData;

    public int ApplyModifiedDamageDealt(int previousDamage, RelicEffectParams relicEffectParams, bool notifyTriggered,
        CharacterState targetCharacter = null)
    {
        // A negative parameter can lower damage, but the result stops at 0; e.g. 3 damage with -5
        // gives 0, which still counts as a change and notifies.
        int newDamage = Mathf.Max(0, previousDamage + _relicEffectData.GetParamInt());

        if (notifyTriggered && newDamage != previousDamage)
        {
            NotifyRelicTriggered(relicEffectParams.relicManager, targetCharacter);
        }

        return newDamage;
    }

    public override void Initialize(RelicState relicState, RelicData srcRelicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, srcRelicData, relicEffectData);

        _relicEffectData = relicEffectData;
    }
}
