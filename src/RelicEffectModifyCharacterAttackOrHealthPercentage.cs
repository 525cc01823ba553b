/*
 * Scales either the attack or the max HP of each added character that passes the subtype check,
 * rounding up. There is no team filter. The bool parameter picks health over attack, and the int
 * parameter is the percent change. lastBuffValue records the gain for the activated description.
 */
using System.Collections;
using UnityEngine;

public sealed class RelicEffectModifyCharacterAttackOrHealthPercentage : RelicEffectBase
{
    private enum AttackOrHealth { Attack, Health }

    private AttackOrHealth isAttackOrHealthBuff;
    private float percentModification;
    private SubtypeData characterSubtype;
    /// <summary>
    /// Holds the difference applied to the most recent character, shared across all characters.
    /// </summary>
    private int lastBuffValue;


    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        isAttackOrHealthBuff = relicEffectData.GetParamBool() ? AttackOrHealth.Health : AttackOrHealth.Attack;
        // Converts the percent into a factor: 25 gives 1.25, and -50 gives 0.5.
        percentModification = 1f + relicEffectData.GetParamInt() / 100f;
        characterSubtype = relicEffectData.GetParamCharacterSubtype();
    }

    public override IEnumerator OnCharacterAdded(CharacterState character, CardState fromCard, RelicManager relicManager, SaveManager saveManager, PlayerManager playerManager, RoomManager roomManager, CombatManager combatManager, CardManager cardManager)
    {
        // Only the subtype check gates the effect, so characters on any team can qualify.
        if (!character.GetCharacterManager().DoesCharacterPassSubtypeCheck(character, characterSubtype))
        {
            yield break;
        }

        switch (isAttackOrHealthBuff)
        {
            case AttackOrHealth.Attack:
                int previousDamage = character.GetAttackDamage();
                // For example, attack 5 at 1.25 is 6.25, which rounds up to 7, so lastBuffValue
                // becomes 2.
                int newDamage = Mathf.CeilToInt(previousDamage * percentModification);
                character.SetAttackDamage(newDamage);
                lastBuffValue = newDamage - previousDamage;
                
                NotifyRelicTriggered(relicManager, character);
                break;
            case AttackOrHealth.Health:
                int previousHealth = character.GetMaxHP();
                // For example, max HP 10 at 1.25 is 12.5, which rounds up to 13, so lastBuffValue
                // becomes 3.
                int newHealth = Mathf.CeilToInt(previousHealth * percentModification);
                character.SetHealth(newHealth, newHealth);
                lastBuffValue = newHealth - previousHealth;
                NotifyRelicTriggered(relicManager, character);
                break;
        }
    }

    public override string GetActivatedDescription()
    {
        string cardEffectKey = null;
        switch (isAttackOrHealthBuff)
        {
            case AttackOrHealth.Attack:
                cardEffectKey = "CardUpgrade_AttackDamage";
                break;
            case AttackOrHealth.Health:
                cardEffectKey = "CardEffectBuffMaxHealth_Activated";
                break;
        }

        if (string.IsNullOrEmpty(cardEffectKey))
        {
            return base.GetActivatedDescription();
        }
        
        // The localized text is formatted with the gain from the last character, not with the
        // percent.
        return string.Format(cardEffectKey.Localize(), lastBuffValue);
    }
}
