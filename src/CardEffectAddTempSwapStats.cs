/*
 * Swaps each target's attack and health through a temporary upgrade, then heals the target to its
 * new max. For a healer, the heal amount stands in for attack. Outside preview, when the spawner
 * card matches the unit or names none, the upgrade is animated and added to that card's temporary
 * modifiers.
 */
using System.Collections.Generic;

public sealed class CardEffectAddTempSwapStats : CardEffectBase {
    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams) {
        return (cardEffectParams.targets.Count > 0);
    }
    
    public override System.Collections.IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams) {
        foreach (CharacterState target in cardEffectParams.targets) {
            int attackDamage = target.GetAttackDamage();
            int unbuffedDamage = target.GetUnbuffedAttackDamage();
            CardEffectState healEffect = target.GetHealerEffect();
            if (healEffect != null) {
                // A healer's heal amount replaces its attack as the value that becomes the new max
                // HP.
                attackDamage = healEffect.GetParamInt();
            }
            int maxHp = target.GetMaxHP();
            int currentHp = target.GetHP();
            // The attack delta is measured from unbuffed attack to current HP, and the damage buff
            // is cancelled separately. Example: unbuffed 3, buff 2, HP 8 gives +5 with a buff
            // change of -2.
            int attackDelta = currentHp - unbuffedDamage;
            // The max HP delta moves max HP onto the old attack. Example: attack 5 and max 10
            // gives -5.
            int maxHpDelta = attackDamage - maxHp;

            var upgradeState = new CardUpgradeState();
            upgradeState.Setup();
            upgradeState.SetAttackDamage(attackDelta);
            upgradeState.SetAttackDamageBuff(-target.GetDamageBuff());
            upgradeState.SetAdditionalHP(maxHpDelta);
            yield return target.ApplyCardUpgrade(upgradeState, false);
            // After the upgrade, the target is healed by the gap between its max HP and current
            // HP, so it ends at full health.
            yield return target.ApplyHeal(target.GetMaxHP() - target.GetHP(), false);
            CardState spawnerCard = target.GetSpawnerCard();
            bool animateUpgrade = false;
            if (spawnerCard != null) {
                if (target.GetSourceCharacterData() == spawnerCard.GetSpawnCharacterData() || spawnerCard.GetSpawnCharacterData() == null) {
                    animateUpgrade = true;
                }
            }
            if (spawnerCard != null && cardEffectParams.saveManager.PreviewMode == false && animateUpgrade) {
                var cardUpgradeAnimationInfo = new CardAnimator.CardUpgradeAnimationInfo(spawnerCard, upgradeState);
                CardAnimator.DoAddRecentCardUpgrade.Dispatch(cardUpgradeAnimationInfo);
                spawnerCard.GetTemporaryCardStateModifiers().AddUpgrade(upgradeState, null);
            }
        }
    }
}
