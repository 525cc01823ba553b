/*
 * Gives each target a temporary stat boost equal to the caster's unbuffed attack and max HP. The
 * boost is applied to the unit, and outside preview mode it is also added to the card that spawned
 * the unit, so the card's text and hand view show it.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class CardEffectAddStatsFromSelf : CardEffectBase {
    public override System.Collections.IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams) {
        foreach (CharacterState target in cardEffectParams.targets) {
            // A fresh upgrade is built for each target, because that object is later handed to the
            // target's own spawner card.
            CardUpgradeState upgradeState = new CardUpgradeState();
            upgradeState.Setup();
            upgradeState.SetAttackDamage(cardEffectParams.selfTarget.GetUnbuffedAttackDamage());
            upgradeState.SetAdditionalHP(cardEffectParams.selfTarget.GetMaxHP());
            yield return target.ApplyCardUpgrade(upgradeState, false);
            if (!cardEffectParams.saveManager.PreviewMode) {
                ApplyCardUpgradeToTarget(target, upgradeState, cardEffectParams.cardManager);
            }
        }
    }

    /// <summary>
    /// Returns without doing anything for a unit with no spawner card. Otherwise it adds the
    /// upgrade to the card's temporary modifiers, rewrites the card's text and refreshes its hand
    /// view, and the enhance effect plays only if the card is currently in hand.
    /// </summary>
    public static void ApplyCardUpgradeToTarget(CharacterState target, CardUpgradeState cardUpgradeState, CardManager cardManager) {
        CardState spawnerCard = target.GetSpawnerCard();
        if (spawnerCard == null) {
            return;
        }
        spawnerCard.GetTemporaryCardStateModifiers().AddUpgrade(cardUpgradeState, null);
        spawnerCard.UpdateCardBodyText(null);
        cardManager.RefreshCardInHand(spawnerCard, false);

        cardManager.GetCardInHand(spawnerCard)?.ShowEnhanceFX();
    }
}
