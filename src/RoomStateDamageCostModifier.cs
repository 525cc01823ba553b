/*
 * Cost modifier that applies modifiedCost to cards judged to deal damage. It checks three sources
 * in turn: the card's own effect states, OnCast trigger effects added by its upgrades, and OnSpawn
 * regen status effects on the character it spawns. Any hit sets the flag; otherwise the card gets
 * 0.
 */
using LansaLix;

public class RoomStateDamageCostModifier : RoomStateCostModifierBase
{
    public override int GetModifiedCost(CardState cardState, CardStatistics cardStatistics, MonsterManager monsterManager)
    {
        bool isDamageCard = false;
        foreach (CardEffectState cardEffect in cardState.GetEffectStates())
        {
            // Exact type comparison, so an effect whose type only derives from CardEffectDamage
            // does not count here.
            if (cardEffect.GetCardEffect().GetType() == typeof(CardEffectDamage))
            {
                isDamageCard = true;
                break;
            }
        }

        // Cards without state modifiers skip the upgrade scan.
        if (cardState.GetCardStateModifiers() != null)
        {
            foreach (CardUpgradeState cardUpgrade in cardState.GetCardStateModifiers().GetCardUpgrades())
            {
                foreach (CardTriggerEffectData cardTriggerEffectData in cardUpgrade.GetCardTriggerUpgrades())
                {
                    if (cardTriggerEffectData.GetTrigger() == CardTriggerType.OnCast)
                    {
                        foreach (CardEffectData cardEffectData in cardTriggerEffectData.GetCardEffects())
                        {
                            // Compared against Type.ToString(), which includes any namespace,
                            // rather than the short nameof form used further down.
                            if (cardEffectData.GetEffectStateName() == typeof(CardEffectDamage).ToString())
                            {
                                isDamageCard = true;
                                // The break leaves only the innermost loop; the outer loops keep
                                // scanning, but the flag can no longer be unset.
                                break;
                            }
                        }
                    }
                }
            }
        }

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
                                // A spawned unit that gains regen on spawn also makes the card
                                // count here.
                                if (statusEffect.statusId == "regen")
                                {
                                    isDamageCard = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        return isDamageCard ? modifiedCost : 0;
    }


}
