/*
 * Cost modifier that returns modifiedCost as soon as one of three checks finds healing: an effect
 * state whose type is or derives from CardEffectHeal, a CardEffectHeal in any of the card's
 * triggers, or a spawned character that adds regen on spawn. Otherwise it returns 0.
 */
using LansaLix;
using System.Reflection;

public class RoomStateHealCostModifier : RoomStateCostModifierBase
{
    public override int GetModifiedCost(CardState cardState, CardStatistics cardStatistics, MonsterManager monsterManager)
    {
        foreach (CardEffectState cardEffect in cardState.GetEffectStates())
        {
            if (typeof(CardEffectHeal).IsAssignableFrom(cardEffect.GetCardEffect().GetType()))
            {
                return modifiedCost;
            }
        }
        
        // Every trigger type counts here, and the effect name is matched against the short nameof
        // form.
        foreach (CardTriggerEffectData cardTrigger in cardState.GetCardTriggers())
        {
            foreach(CardEffectData cardEffect in cardTrigger.GetCardEffects())
            {
                if(cardEffect.GetEffectStateName() == nameof(CardEffectHeal))
                {
                    return modifiedCost;
                }
            }
        }

        // Same spawn check as the damage cost modifier: OnSpawn effects that add a "regen" status.
        CharacterData spawnCharacterData = cardState.GetSpawnCharacterData();
        if (spawnCharacterData != null)
        {
            foreach (CharacterTriggerData characterTrigger in spawnCharacterData.GetTriggers())
            {
                if (characterTrigger.GetTrigger() == CharacterTriggerData.Trigger.OnSpawn)
                {
                    foreach (CardEffectData cardEffect in characterTrigger.GetEffects())
                    {
                        if (cardEffect.GetEffectStateName() == nameof(CardEffectAddStatusEffect))
                        {
                            foreach (StatusEffectStackData statusEffect in cardEffect.GetParamStatusEffects())
                            {
                                if (statusEffect.statusId == "regen")
                                {
                                    return modifiedCost;
                                }
                            }
                        }
                    }
                }
            }
        }

        return 0;
    }
}
