/*
 * Raises tower damage by one point per fixed amount of gold held, with the gold read from the save
 * manager each time damage is computed.
 */
using UnityEngine;

public sealed class RelicEffectTowerDamageDealtGoldScaling : RelicEffectBase, ITowerDamageDealtModifiedRelicEffect
{
    RelicEffectData _relicEffectData;

    public int ApplyModifiedDamageDealt(int previousDamage, RelicEffectParams relicEffectParams, bool notifyTriggered,
        CharacterState targetCharacter = null)
    {
        // The result never drops below zero; e.g. 250 gold with a parameter of 50 adds 5, so 10
        // damage becomes 15.
        int newDamage = Mathf.Max(0, previousDamage + GetDamageIncreaseAmount(relicEffectParams));

        // Notifies only when asked to and when the damage actually changed.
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

    private int GetDamageIncreaseAmount(RelicEffectParams relicEffectParams)
    {
        return Mathf.FloorToInt(relicEffectParams.saveManager.GetGold() / _relicEffectData.GetParamInt());
    }
}
